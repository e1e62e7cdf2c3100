-- Photos: create, update, delete and their other changes; a photo's comments, ratings, metadata
-- and marked members; the views queue, statistics and the admin counts.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Photo_CategoryItemCount $$
-- Counts the photos of a member's photo category again.
CREATE PROCEDURE spb_Photo_CategoryItemCount(IN v_CategoryID INT)
BEGIN
    UPDATE spb_PhotoUserCategories SET ItemCount = (SELECT COUNT(*) FROM spb_Photos WHERE UserCategoryID = v_CategoryID),
        MostRecentUpdateDate = NOW(3)
    WHERE CategoryID = v_CategoryID;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_CreateUpdate $$
-- @Action 0 creates the photo and returns its @ThreadID, 1 updates it (a NULL @Body keeps the body).
CREATE PROCEDURE spb_Photo_CreateUpdate(IN `@Action` INT, IN `@UpdateSectionStatistics` BOOLEAN, INOUT `@ThreadID` INT,
    IN `@OwnerUserID` INT, IN `@UserCategoryID` INT, IN `@SiteCategoryID` INT, IN `@Author` VARCHAR(256),
    IN `@PrivacyStatus` INT, IN `@AuditingStatus` INT, IN `@IsLocked` BOOLEAN, IN `@IsEssential` BOOLEAN,
    IN `@SpecialOrder` INT, IN `@StickyDate` DATETIME(3), IN `@Subject` VARCHAR(512), IN `@Body` LONGTEXT,
    IN `@ContentType` VARCHAR(64), IN `@ContentSize` INT, IN `@Height` INT, IN `@Width` INT, IN `@FileName` VARCHAR(512),
    IN `@UserHostAddress` VARCHAR(64), IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    DECLARE v_OldCategoryID INT DEFAULT 0;
    IF `@Action` = 0 THEN
        INSERT INTO spb_Photos (OwnerUserID, UserCategoryID, SiteCategoryID, Author, PrivacyStatus, AuditingStatus, IsLocked,
            IsEssential, SpecialOrder, StickyDate, Subject, Body, ContentType, ContentSize, Height, Width, FileName,
            UserHostAddress, PropertyNames, PropertyValues)
        VALUES (`@OwnerUserID`, `@UserCategoryID`, `@SiteCategoryID`, IFNULL(`@Author`, ''), `@PrivacyStatus`, `@AuditingStatus`,
            `@IsLocked`, `@IsEssential`, `@SpecialOrder`, `@StickyDate`, IFNULL(`@Subject`, ''), `@Body`, IFNULL(`@ContentType`, ''),
            `@ContentSize`, `@Height`, `@Width`, IFNULL(`@FileName`, ''), IFNULL(`@UserHostAddress`, ''), `@PropertyNames`, `@PropertyValues`);
        SET `@ThreadID` = LAST_INSERT_ID();
    ELSE
        SET v_OldCategoryID = (SELECT UserCategoryID FROM spb_Photos WHERE ThreadID = `@ThreadID`);
        UPDATE spb_Photos SET OwnerUserID = `@OwnerUserID`, UserCategoryID = `@UserCategoryID`, SiteCategoryID = `@SiteCategoryID`,
            Author = IFNULL(`@Author`, ''), PrivacyStatus = `@PrivacyStatus`, AuditingStatus = `@AuditingStatus`, IsLocked = `@IsLocked`,
            IsEssential = `@IsEssential`, SpecialOrder = `@SpecialOrder`, StickyDate = `@StickyDate`, Subject = IFNULL(`@Subject`, ''),
            Body = IFNULL(`@Body`, Body), ContentType = IFNULL(`@ContentType`, ''), ContentSize = `@ContentSize`, Height = `@Height`,
            Width = `@Width`, FileName = IFNULL(`@FileName`, ''), UserHostAddress = IFNULL(`@UserHostAddress`, ''),
            PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE ThreadID = `@ThreadID`;
        CALL spb_Photo_CategoryItemCount(v_OldCategoryID);
    END IF;
    CALL spb_Photo_CategoryItemCount(`@UserCategoryID`);
    IF `@UpdateSectionStatistics` THEN
        CALL spb_PhotoSection_ResetStatistics(`@OwnerUserID`);
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_Photos_DeleteWhere $$
-- Deletes the photos of v_OwnerUserID, or the photo v_ThreadID (the other one NULL), with everything
-- that hangs on them.
CREATE PROCEDURE spb_Photos_DeleteWhere(IN v_OwnerUserID INT, IN v_ThreadID INT)
BEGIN
    CREATE OR REPLACE TEMPORARY TABLE spb_DeletedPhotos SELECT ThreadID, UserCategoryID FROM spb_Photos
    WHERE OwnerUserID = v_OwnerUserID OR ThreadID = v_ThreadID;
    DELETE FROM spb_PhotoComments WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedPhotos);
    DELETE FROM spb_PhotoRatings WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedPhotos);
    DELETE FROM spb_PhotoMetaData WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedPhotos);
    DELETE FROM spb_TagUsersInPhotos WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedPhotos);
    DELETE FROM spb_PhotosInUserTags WHERE ItemID IN (SELECT ThreadID FROM spb_DeletedPhotos);
    DELETE FROM spb_Photos WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedPhotos);
    UPDATE spb_PhotoUserCategories C SET C.ItemCount = (SELECT COUNT(*) FROM spb_Photos P WHERE P.UserCategoryID = C.CategoryID)
    WHERE C.CategoryID IN (SELECT UserCategoryID FROM spb_DeletedPhotos);
    DROP TEMPORARY TABLE spb_DeletedPhotos;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_Delete $$
CREATE PROCEDURE spb_Photo_Delete(IN `@ThreadID` INT)
BEGIN
    DECLARE v_OwnerUserID INT DEFAULT (SELECT OwnerUserID FROM spb_Photos WHERE ThreadID = `@ThreadID`);
    CALL spb_Photos_DeleteWhere(NULL, `@ThreadID`);
    CALL spb_PhotoSection_ResetStatistics(v_OwnerUserID);
END $$

DROP PROCEDURE IF EXISTS spb_Photo_UpdateAuditingStatus $$
CREATE PROCEDURE spb_Photo_UpdateAuditingStatus(IN `@ThreadID` INT, IN `@AuditingStatus` INT)
BEGIN
    UPDATE spb_Photos SET AuditingStatus = `@AuditingStatus` WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_UpdatePrivacyStatus $$
CREATE PROCEDURE spb_Photo_UpdatePrivacyStatus(IN `@ThreadID` INT, IN `@PrivacyStatus` INT)
BEGIN
    UPDATE spb_Photos SET PrivacyStatus = `@PrivacyStatus` WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_UpdateSiteCategory $$
CREATE PROCEDURE spb_Photo_UpdateSiteCategory(IN `@ThreadID` INT, IN `@SiteCategoryID` INT)
BEGIN
    UPDATE spb_Photos SET SiteCategoryID = `@SiteCategoryID` WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_UpdateUserCategory $$
CREATE PROCEDURE spb_Photo_UpdateUserCategory(IN `@ThreadID` INT, IN `@UserCategoryID` INT)
BEGIN
    DECLARE v_OldCategoryID INT DEFAULT (SELECT UserCategoryID FROM spb_Photos WHERE ThreadID = `@ThreadID`);
    UPDATE spb_Photos SET UserCategoryID = `@UserCategoryID` WHERE ThreadID = `@ThreadID`;
    CALL spb_Photo_CategoryItemCount(v_OldCategoryID);
    CALL spb_Photo_CategoryItemCount(`@UserCategoryID`);
END $$

DROP PROCEDURE IF EXISTS spb_Photo_SetSticky $$
-- A @SpecialOrder above 0 puts the photo on top of its lists from now on; 0 takes it off.
CREATE PROCEDURE spb_Photo_SetSticky(IN `@ThreadID` INT, IN `@SpecialOrder` INT)
BEGIN
    UPDATE spb_Photos SET SpecialOrder = `@SpecialOrder`, StickyDate = IF(`@SpecialOrder` > 0, NOW(3), StickyDate)
    WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_SetEssential $$
CREATE PROCEDURE spb_Photo_SetEssential(IN `@ThreadID` INT, IN `@IsEssential` BOOLEAN)
BEGIN
    UPDATE spb_Photos SET IsEssential = `@IsEssential` WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_Get $$
-- The photo, with the owner's photos before (PrevThreadID) and after it (NextThreadID), 0 at either end.
CREATE PROCEDURE spb_Photo_Get(IN `@ThreadID` INT)
BEGIN
    SELECT P.*,
        IFNULL((SELECT MAX(ThreadID) FROM spb_Photos WHERE OwnerUserID = P.OwnerUserID AND ThreadID < P.ThreadID), 0) AS PrevThreadID,
        IFNULL((SELECT MIN(ThreadID) FROM spb_Photos WHERE OwnerUserID = P.OwnerUserID AND ThreadID > P.ThreadID), 0) AS NextThreadID
    FROM spb_Photos P WHERE P.ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoIDs_GetByOwnerID $$
CREATE PROCEDURE spb_PhotoIDs_GetByOwnerID(IN `@OwnerUserID` INT)
BEGIN
    SELECT ThreadID FROM spb_Photos WHERE OwnerUserID = `@OwnerUserID` ORDER BY ThreadID DESC;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_UpdateSiteCategoryByCategoryID $$
CREATE PROCEDURE spb_Photo_UpdateSiteCategoryByCategoryID(IN `@fromSiteCategoryID` INT, IN `@toSiteCategoryID` INT)
BEGIN
    UPDATE spb_Photos SET SiteCategoryID = `@toSiteCategoryID` WHERE SiteCategoryID = `@fromSiteCategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_Photo_DeleteUserAndReassignContent $$
-- Deletes the member's album with its photos, and his comments; with @ReassignUserName (a member's
-- UserName) his photos and comments go to that member instead.
CREATE PROCEDURE spb_Photo_DeleteUserAndReassignContent(IN `@UserID` INT, IN `@ReassignUserName` VARCHAR(64))
BEGIN
    DECLARE v_ToUserID INT DEFAULT NULL;
    DECLARE v_ToAuthor VARCHAR(64);
    IF IFNULL(`@ReassignUserName`, '') = '' THEN
        CALL spb_Photos_DeleteWhere(`@UserID`, NULL);
        DELETE FROM spb_PhotoComments WHERE UserID = `@UserID`;
    ELSE
        SELECT UserID, COALESCE(NULLIF(CommonName, ''), NULLIF(Nickname, ''), UserName) INTO v_ToUserID, v_ToAuthor
        FROM spb_Users WHERE UserName = `@ReassignUserName`;
        UPDATE spb_Photos SET OwnerUserID = v_ToUserID, Author = v_ToAuthor WHERE OwnerUserID = `@UserID`;
        UPDATE spb_PhotoComments SET OwnerUserID = v_ToUserID WHERE OwnerUserID = `@UserID`;
        UPDATE spb_PhotoComments SET UserID = v_ToUserID, Author = v_ToAuthor WHERE UserID = `@UserID`;
        CALL spb_PhotoSection_ResetStatistics(v_ToUserID);
    END IF;
    DELETE FROM spb_PhotoSections WHERE OwnerUserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoView_Add $$
-- Queues the photo's views until spb_Task_Photo_Statistics adds them up.
CREATE PROCEDURE spb_PhotoView_Add(IN `@ItemID` INT, IN `@RssViewCount` INT, IN `@WebViewCount` INT)
BEGIN
    INSERT INTO spb_PhotoViews (ItemID, RssViewCount, WebViewCount) VALUES (`@ItemID`, IFNULL(`@RssViewCount`, 0), IFNULL(`@WebViewCount`, 0));
END $$

DROP PROCEDURE IF EXISTS spb_Task_Photo_Statistics $$
-- Adds the queued views to the photos and albums and empties the queues.
CREATE PROCEDURE spb_Task_Photo_Statistics()
BEGIN
    UPDATE spb_Photos P JOIN (SELECT ItemID, SUM(RssViewCount) AS Rss, SUM(WebViewCount) AS Web FROM spb_PhotoViews GROUP BY ItemID) V
        ON V.ItemID = P.ThreadID
    SET P.RssViewTimes = P.RssViewTimes + V.Rss, P.HitTimes = P.HitTimes + V.Web;
    DELETE FROM spb_PhotoViews;
    UPDATE spb_PhotoSections S JOIN (SELECT ItemID, SUM(WebViewCount) AS Web FROM spb_PhotoSectionViews GROUP BY ItemID) V
        ON V.ItemID = S.OwnerUserID
    SET S.HitTimes = S.HitTimes + V.Web, S.StageHitTimes = S.StageHitTimes + V.Web;
    DELETE FROM spb_PhotoSectionViews;
END $$

DROP PROCEDURE IF EXISTS spb_PhotoManageableCounts_Get $$
-- The photos and comments waiting for an audit (20), and the photos waiting for another (30).
CREATE PROCEDURE spb_PhotoManageableCounts_Get(OUT `@PendingThreadCount` INT, OUT `@AgainThreadCount` INT, OUT `@PendingCommentCount` INT)
BEGIN
    SET `@PendingThreadCount` = (SELECT COUNT(*) FROM spb_Photos WHERE AuditingStatus = 20);
    SET `@AgainThreadCount` = (SELECT COUNT(*) FROM spb_Photos WHERE AuditingStatus = 30);
    SET `@PendingCommentCount` = (SELECT COUNT(*) FROM spb_PhotoComments WHERE AuditingStatus = 20);
END $$

DELIMITER ;
