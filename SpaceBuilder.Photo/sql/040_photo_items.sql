-- What hangs on a photo: its comments, ratings, metadata and the members marked in it.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Photo_CommentCount $$
-- Counts the photo's comments again; with a new comment, it was replied to now.
CREATE PROCEDURE spb_Photo_CommentCount(IN v_ThreadID INT, IN v_Replied BOOLEAN)
BEGIN
    UPDATE spb_Photos SET CommentCount = (SELECT COUNT(*) FROM spb_PhotoComments WHERE ThreadID = v_ThreadID),
        LastRepliedDate = IF(v_Replied, NOW(3), LastRepliedDate)
    WHERE ThreadID = v_ThreadID;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoComment_CreateUpdate $$
-- @Action 0 creates the comment and returns its @PostID, 1 updates its body and statuses.
CREATE PROCEDURE spb_PhotoComment_CreateUpdate(IN `@Action` INT, IN `@UpdateSectionStatistics` BOOLEAN, INOUT `@PostID` INT,
    IN `@ThreadID` INT, IN `@ParentID` INT, IN `@OwnerUserID` INT, IN `@UserID` INT, IN `@Author` VARCHAR(64), IN `@Body` LONGTEXT,
    IN `@AuditingStatus` INT, IN `@UserHostAddress` VARCHAR(64), IN `@IsApproved` BOOLEAN, IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_PhotoComments (ParentID, ThreadID, OwnerUserID, UserID, Author, Body, IsApproved, AuditingStatus,
            UserHostAddress, PropertyNames, PropertyValues)
        VALUES (`@ParentID`, `@ThreadID`, `@OwnerUserID`, `@UserID`, IFNULL(`@Author`, ''), `@Body`, `@IsApproved`, `@AuditingStatus`,
            IFNULL(`@UserHostAddress`, ''), `@PropertyNames`, `@PropertyValues`);
        SET `@PostID` = LAST_INSERT_ID();
        CALL spb_Photo_CommentCount(`@ThreadID`, 1);
    ELSE
        UPDATE spb_PhotoComments SET Body = `@Body`, IsApproved = `@IsApproved`, AuditingStatus = `@AuditingStatus`,
            PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE PostID = `@PostID`;
    END IF;
    IF `@UpdateSectionStatistics` THEN
        CALL spb_PhotoSection_ResetStatistics(`@OwnerUserID`);
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoComment_Delete $$
CREATE PROCEDURE spb_PhotoComment_Delete(IN `@PostID` INT)
BEGIN
    DECLARE v_ThreadID INT;
    DECLARE v_OwnerUserID INT;
    SELECT ThreadID, OwnerUserID INTO v_ThreadID, v_OwnerUserID FROM spb_PhotoComments WHERE PostID = `@PostID`;
    DELETE FROM spb_PhotoComments WHERE PostID = `@PostID`;
    CALL spb_Photo_CommentCount(v_ThreadID, 0);
    CALL spb_PhotoSection_ResetStatistics(v_OwnerUserID);
END $$

DROP PROCEDURE IF EXISTS spb_PhotoComment_Approve $$
CREATE PROCEDURE spb_PhotoComment_Approve(IN `@PostID` INT, IN `@IsApproved` BOOLEAN)
BEGIN
    UPDATE spb_PhotoComments SET IsApproved = `@IsApproved` WHERE PostID = `@PostID`;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoComment_UpdateAuditingStatus $$
CREATE PROCEDURE spb_PhotoComment_UpdateAuditingStatus(IN `@PostID` INT, IN `@AuditingStatus` INT)
BEGIN
    UPDATE spb_PhotoComments SET AuditingStatus = `@AuditingStatus` WHERE PostID = `@PostID`;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoComment_Get $$
CREATE PROCEDURE spb_PhotoComment_Get(IN `@PostID` INT)
BEGIN
    SELECT * FROM spb_PhotoComments WHERE PostID = `@PostID`;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoRating_Rate $$
-- A member's rating of a photo (a later one replaces his earlier); RatingSum and TotalRatings add up
-- the photo's ratings.
CREATE PROCEDURE spb_PhotoRating_Rate(IN `@Author` VARCHAR(64), IN `@ThreadID` INT, IN `@Rate` INT, IN `@UserID` INT)
BEGIN
    INSERT INTO spb_PhotoRatings (ThreadID, UserID, Rate, Author) VALUES (`@ThreadID`, `@UserID`, `@Rate`, IFNULL(`@Author`, ''))
    ON DUPLICATE KEY UPDATE Rate = `@Rate`, Author = IFNULL(`@Author`, '');
    UPDATE spb_Photos SET RatingSum = (SELECT SUM(Rate) FROM spb_PhotoRatings WHERE ThreadID = `@ThreadID`),
        TotalRatings = (SELECT COUNT(*) FROM spb_PhotoRatings WHERE ThreadID = `@ThreadID`)
    WHERE ThreadID = `@ThreadID`;
END $$

DROP FUNCTION IF EXISTS spb_PhotoMetaData_Attribute $$
-- Attribute v_Name of entry v_I, its character references turned back into characters
-- (ExtractValue keeps them as they are written).
CREATE FUNCTION spb_PhotoMetaData_Attribute(v_Xml LONGTEXT, v_I INT, v_Name VARCHAR(16)) RETURNS TEXT DETERMINISTIC
BEGIN
    RETURN REPLACE(REPLACE(REPLACE(REPLACE(REPLACE(ExtractValue(v_Xml, CONCAT('/entries/entry[', v_I, ']/@', v_Name)),
        '&lt;', '<'), '&gt;', '>'), '&quot;', '"'), '&apos;', ''''), '&amp;', '&');
END $$

DROP PROCEDURE IF EXISTS spb_PhotoMetaData_Update $$
-- Replaces the photo's metadata with the entries of @MetadataList:
-- <entries><entry key="Directory:tag" type=".." value=".."/>...</entries>; NULL leaves none.
CREATE PROCEDURE spb_PhotoMetaData_Update(IN `@ThreadID` INT, IN `@MetadataList` LONGTEXT)
BEGIN
    DECLARE v_I INT DEFAULT 1;
    DECLARE v_N INT DEFAULT IFNULL(ExtractValue(`@MetadataList`, 'count(/entries/entry)'), 0);
    DELETE FROM spb_PhotoMetaData WHERE ThreadID = `@ThreadID`;
    WHILE v_I <= v_N DO
        REPLACE INTO spb_PhotoMetaData (ThreadID, MetaKey, MetaType, MetaValue) VALUES (`@ThreadID`,
            spb_PhotoMetaData_Attribute(`@MetadataList`, v_I, 'key'), spb_PhotoMetaData_Attribute(`@MetadataList`, v_I, 'type'),
            spb_PhotoMetaData_Attribute(`@MetadataList`, v_I, 'value'));
        SET v_I = v_I + 1;
    END WHILE;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoMetaData_Get $$
CREATE PROCEDURE spb_PhotoMetaData_Get(IN `@ThreadID` INT)
BEGIN
    SELECT MetaKey, MetaType, MetaValue FROM spb_PhotoMetaData WHERE ThreadID = `@ThreadID` ORDER BY MetaKey;
END $$

DROP PROCEDURE IF EXISTS spb_TagUserInPhoto_CreateUpdateDelete $$
-- @Action 0 marks the member in the photo and returns the mark's @ID, 1 updates the mark, 2 deletes it.
CREATE PROCEDURE spb_TagUserInPhoto_CreateUpdateDelete(IN `@Action` INT, INOUT `@ID` INT, IN `@DisplayName` VARCHAR(256),
    IN `@UserID` INT, IN `@ThreadID` INT, IN `@OperatorUserID` INT, IN `@AreaX` INT, IN `@AreaY` INT, IN `@AreaWidth` INT, IN `@AreaHeight` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_TagUsersInPhotos (UserID, DisplayName, ThreadID, OperatorUserID, AreaX, AreaY, AreaWidth, AreaHeight)
        VALUES (`@UserID`, IFNULL(`@DisplayName`, ''), `@ThreadID`, `@OperatorUserID`, `@AreaX`, `@AreaY`, `@AreaWidth`, `@AreaHeight`);
        SET `@ID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_TagUsersInPhotos SET UserID = `@UserID`, DisplayName = IFNULL(`@DisplayName`, ''), ThreadID = `@ThreadID`,
            OperatorUserID = `@OperatorUserID`, AreaX = `@AreaX`, AreaY = `@AreaY`, AreaWidth = `@AreaWidth`, AreaHeight = `@AreaHeight`
        WHERE ID = `@ID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_TagUsersInPhotos WHERE ID = `@ID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_TagUserInPhoto_GetByThreadID $$
CREATE PROCEDURE spb_TagUserInPhoto_GetByThreadID(IN `@ThreadID` INT)
BEGIN
    SELECT * FROM spb_TagUsersInPhotos WHERE ThreadID = `@ThreadID` ORDER BY ID;
END $$

DELIMITER ;
