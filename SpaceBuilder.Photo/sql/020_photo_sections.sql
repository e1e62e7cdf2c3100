-- Albums (one per member) and their statistics.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_PhotoSection_CreateUpdateDelete $$
-- @Action 0 creates the member's album, 1 updates it, 2 deletes it with all its photos.
CREATE PROCEDURE spb_PhotoSection_CreateUpdateDelete(IN `@Action` INT, IN `@OwnerUserID` INT,
    IN `@SectionName` VARCHAR(512), IN `@Description` VARCHAR(2000), IN `@IsActive` BOOLEAN, IN `@EnableSearch` BOOLEAN,
    IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_PhotoSections (OwnerUserID, SectionName, Description, IsActive, EnableSearch, PropertyNames, PropertyValues)
        VALUES (`@OwnerUserID`, IFNULL(`@SectionName`, ''), IFNULL(`@Description`, ''), `@IsActive`, `@EnableSearch`, `@PropertyNames`, `@PropertyValues`);
        CALL spb_PhotoSection_ResetStatistics(`@OwnerUserID`);
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_PhotoSections SET SectionName = IFNULL(`@SectionName`, ''), Description = IFNULL(`@Description`, ''),
            IsActive = `@IsActive`, EnableSearch = `@EnableSearch`, PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE OwnerUserID = `@OwnerUserID`;
    ELSEIF `@Action` = 2 THEN
        CALL spb_Photos_DeleteWhere(`@OwnerUserID`, NULL);
        DELETE FROM spb_PhotoSections WHERE OwnerUserID = `@OwnerUserID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoSection_Get $$
CREATE PROCEDURE spb_PhotoSection_Get(IN `@OwnerUserID` VARCHAR(256))
BEGIN
    SELECT * FROM spb_PhotoSections WHERE OwnerUserID = CAST(`@OwnerUserID` AS INT);
END $$

DROP PROCEDURE IF EXISTS spb_PhotoSections_GetSectionIDOfFriends $$
-- The albums with photos of the member's friends, the most recently added to first.
CREATE PROCEDURE spb_PhotoSections_GetSectionIDOfFriends(IN `@UserID` INT)
BEGIN
    SELECT S.OwnerUserID FROM spb_PhotoSections S
        JOIN spb_Friends F ON F.FriendUserID = S.OwnerUserID AND F.UserID = `@UserID`
    WHERE S.IsActive = 1 AND S.PhotoCount > 0
    ORDER BY S.MostRecentPostDate DESC, S.OwnerUserID DESC;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoSection_ResetStatistics $$
-- Works out the album's counts and its most recent photo again from its photos and comments.
CREATE PROCEDURE spb_PhotoSection_ResetStatistics(IN `@OwnerUserID` INT)
BEGIN
    UPDATE spb_PhotoSections S
        LEFT JOIN (SELECT ThreadID, PostDate, Subject, Body FROM spb_Photos WHERE OwnerUserID = `@OwnerUserID`
                   ORDER BY ThreadID DESC LIMIT 1) R ON 1 = 1
    SET S.PhotoCount = (SELECT COUNT(*) FROM spb_Photos WHERE OwnerUserID = `@OwnerUserID`),
        S.CommentCount = (SELECT COUNT(*) FROM spb_PhotoComments WHERE OwnerUserID = `@OwnerUserID`),
        S.MostRecentThreadID = R.ThreadID, S.MostRecentPostDate = R.PostDate,
        S.MostRecentThreadSubject = R.Subject, S.MostRecentThreadSummary = LEFT(R.Body, 200)
    WHERE S.OwnerUserID = `@OwnerUserID`;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoSectionView_Add $$
-- Queues the album's views until spb_Task_Photo_Statistics adds them up.
CREATE PROCEDURE spb_PhotoSectionView_Add(IN `@ItemID` INT, IN `@WebViewCount` INT)
BEGIN
    INSERT INTO spb_PhotoSectionViews (ItemID, WebViewCount) VALUES (`@ItemID`, IFNULL(`@WebViewCount`, 0));
END $$

DELIMITER ;
