-- The share application, as ShareDataProvider (SqlShareDataProvider) reads and writes it.
-- spb_ShareThreads: one row per shared URL (told apart by URLSalt), with its counters; the Day and
--   Stage counters cover today and the last 7 days and are recomputed by spb_Task_Share_Statistics.
-- spb_UserShareThreads: a member's own share of a ShareThread (his body, privacy, extended
--   attributes such as a password); spb_UserShareThreadsInUserTags: the member's tags of it.
-- spb_ShareComments: comments on a ShareThread, and on a member's share of it when UserThreadID > 0.
-- spb_ShareThreadViews: the views of each ShareThread per day, for the Day and Stage hit counts.
-- Statuses are stored as their numbers: AuditingStatus 20 waiting, 30 again, 40 approved;
-- PrivacyStatus 0 private, 10 password, 20 friends, 30 public.

CREATE TABLE IF NOT EXISTS spb_ShareThreads (
    ThreadID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    URL VARCHAR(512) NOT NULL DEFAULT '',
    URLSalt VARCHAR(16) NOT NULL DEFAULT '',
    UserID INT NOT NULL DEFAULT 0,
    Author VARCHAR(64) NOT NULL DEFAULT '',
    Subject VARCHAR(256) NOT NULL DEFAULT '',
    Body LONGTEXT NULL,
    ThumbnailUrl VARCHAR(512) NOT NULL DEFAULT '',
    SiteCategoryID INT NOT NULL DEFAULT 0,
    ApplicationID INT NOT NULL DEFAULT 0,
    AuditingStatus INT NOT NULL DEFAULT 40,
    PrivacyStatus INT NOT NULL DEFAULT 30,
    HitTimes INT NOT NULL DEFAULT 0,
    DayHitTimes INT NOT NULL DEFAULT 0,
    StageHitTimes INT NOT NULL DEFAULT 0,
    CommentCount INT NOT NULL DEFAULT 0,
    BackerCount INT NOT NULL DEFAULT 0,
    DissenterCount INT NOT NULL DEFAULT 0,
    UserCount INT NOT NULL DEFAULT 0,
    DayUserCount INT NOT NULL DEFAULT 0,
    StageUserCount INT NOT NULL DEFAULT 0,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    MediaType INT NOT NULL DEFAULT 0,
    PropertyNames LONGTEXT NULL,
    PropertyValues LONGTEXT NULL,
    KEY IX_spb_ShareThreads_URLSalt (URLSalt),
    KEY IX_spb_ShareThreads_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS spb_UserShareThreads (
    UserThreadID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ThreadID INT NOT NULL,
    UserID INT NOT NULL,
    Author VARCHAR(64) NOT NULL DEFAULT '',
    Body VARCHAR(512) NOT NULL DEFAULT '',
    PrivacyStatus INT NOT NULL DEFAULT 30,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    UserHostAddress VARCHAR(64) NOT NULL DEFAULT '',
    CommentCount INT NOT NULL DEFAULT 0,
    PropertyNames LONGTEXT NULL,
    PropertyValues LONGTEXT NULL,
    KEY IX_spb_UserShareThreads_ThreadID (ThreadID),
    KEY IX_spb_UserShareThreads_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS spb_UserShareThreadsInUserTags (
    ItemID INT NOT NULL,
    TagName VARCHAR(64) NOT NULL,
    PRIMARY KEY (ItemID, TagName)
);

CREATE TABLE IF NOT EXISTS spb_ShareComments (
    CommentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ParentID INT NOT NULL DEFAULT 0,
    ThreadID INT NOT NULL,
    UserThreadID INT NOT NULL DEFAULT 0,
    OwnerUserID INT NOT NULL DEFAULT 0,
    UserID INT NOT NULL DEFAULT 0,
    Author VARCHAR(64) NOT NULL DEFAULT '',
    Body VARCHAR(2000) NOT NULL DEFAULT '',
    AuditingStatus INT NOT NULL DEFAULT 40,
    UserHostAddress VARCHAR(64) NOT NULL DEFAULT '',
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    PropertyNames LONGTEXT NULL,
    PropertyValues LONGTEXT NULL,
    KEY IX_spb_ShareComments_ThreadID (ThreadID),
    KEY IX_spb_ShareComments_OwnerUserID (OwnerUserID)
);

CREATE TABLE IF NOT EXISTS spb_ShareThreadViews (
    ThreadID INT NOT NULL,
    ViewDate DATE NOT NULL,
    ViewCount INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ThreadID, ViewDate)
);

-- The points rules of the share actions (see SpaceBuilder.Common's spb_UserPointItemRoles).
INSERT IGNORE INTO spb_UserPointItemRoles (ItemKey, ItemName, Points) VALUES
    ('CreateShareThread', '首次发布分享', 2),
    ('DeleteShareThread', '删除首次发布的分享', -2),
    ('CreateUserShareThread', '分享', 1),
    ('DeleteUserShareThread', '删除分享', -1),
    ('CreateShareComment', '发表分享评论', 1),
    ('DeleteShareComment', '删除分享评论', -1);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_ShareThread_CreateUpdate $$
-- Create stores a new site share and returns its ID in @ThreadID; Update rewrites the share
-- @ThreadID (its counters other than Backer and Dissenter stay). Returns 1 (Success) when a row was
-- written, 0 (UnknownFailure) otherwise.
CREATE PROCEDURE spb_ShareThread_CreateUpdate(
    IN `@Action` INT, INOUT `@ThreadID` INT, IN `@UserID` INT, IN `@URL` VARCHAR(512), IN `@URLSalt` VARCHAR(16),
    IN `@Subject` VARCHAR(256), IN `@Body` LONGTEXT, IN `@Author` VARCHAR(64), IN `@ThumbnailUrl` VARCHAR(512),
    IN `@SiteCategoryID` INT, IN `@ApplicationID` INT, IN `@AuditingStatus` INT, IN `@PrivacyStatus` INT,
    IN `@BackerCount` INT, IN `@DissenterCount` INT, IN `@MediaType` INT,
    IN `@PropertyNames` LONGTEXT, IN `@PropertyValues` LONGTEXT)
BEGIN
    DECLARE status INT DEFAULT 0;
    IF `@Action` = 0 THEN
        INSERT INTO spb_ShareThreads (URL, URLSalt, UserID, Author, Subject, Body, ThumbnailUrl, SiteCategoryID,
            ApplicationID, AuditingStatus, PrivacyStatus, BackerCount, DissenterCount, MediaType, PropertyNames, PropertyValues)
        VALUES (IFNULL(`@URL`, ''), IFNULL(`@URLSalt`, ''), `@UserID`, IFNULL(`@Author`, ''), IFNULL(`@Subject`, ''), `@Body`,
            IFNULL(`@ThumbnailUrl`, ''), `@SiteCategoryID`, `@ApplicationID`, `@AuditingStatus`, `@PrivacyStatus`,
            `@BackerCount`, `@DissenterCount`, `@MediaType`, `@PropertyNames`, `@PropertyValues`);
        SET `@ThreadID` = LAST_INSERT_ID();
        SET status = 1;
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_ShareThreads SET URL = IFNULL(`@URL`, ''), URLSalt = IFNULL(`@URLSalt`, ''), UserID = `@UserID`,
            Author = IFNULL(`@Author`, ''), Subject = IFNULL(`@Subject`, ''), Body = `@Body`, ThumbnailUrl = IFNULL(`@ThumbnailUrl`, ''),
            SiteCategoryID = `@SiteCategoryID`, ApplicationID = `@ApplicationID`, AuditingStatus = `@AuditingStatus`,
            PrivacyStatus = `@PrivacyStatus`, BackerCount = `@BackerCount`, DissenterCount = `@DissenterCount`,
            MediaType = `@MediaType`, PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE ThreadID = `@ThreadID`;
        SET status = IF(EXISTS (SELECT 1 FROM spb_ShareThreads WHERE ThreadID = `@ThreadID`), 1, 0);
    END IF;
    SELECT status;
END $$

DROP PROCEDURE IF EXISTS spb_ShareThread_Get $$
CREATE PROCEDURE spb_ShareThread_Get(IN `@ThreadID` INT)
BEGIN
    SELECT * FROM spb_ShareThreads WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_ShareThread_Delete $$
-- Deletes the site share with the members' shares of it, their tags, the comments and the views.
CREATE PROCEDURE spb_ShareThread_Delete(IN `@ThreadID` INT)
BEGIN
    DELETE I FROM spb_UserShareThreadsInUserTags I JOIN spb_UserShareThreads U ON U.UserThreadID = I.ItemID WHERE U.ThreadID = `@ThreadID`;
    DELETE FROM spb_UserShareThreads WHERE ThreadID = `@ThreadID`;
    DELETE FROM spb_ShareComments WHERE ThreadID = `@ThreadID`;
    DELETE FROM spb_ShareThreadViews WHERE ThreadID = `@ThreadID`;
    DELETE FROM spb_ShareThreads WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_ShareThread_UpdateAuditingStatus $$
CREATE PROCEDURE spb_ShareThread_UpdateAuditingStatus(IN `@ThreadID` INT, IN `@AuditingStatus` INT)
BEGIN
    UPDATE spb_ShareThreads SET AuditingStatus = `@AuditingStatus` WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_ShareThread_UrlSaltIsExist $$
-- 1 and the share's ID in @ThreadID when a share of this URL salt exists, else 0 and NULL.
CREATE PROCEDURE spb_ShareThread_UrlSaltIsExist(OUT `@ThreadID` INT, IN `@URLSalt` VARCHAR(16))
BEGIN
    SET `@ThreadID` = (SELECT MIN(ThreadID) FROM spb_ShareThreads WHERE URLSalt = `@URLSalt`);
    SELECT `@ThreadID` IS NOT NULL;
END $$

DROP PROCEDURE IF EXISTS spb_UserShareThread_CreateUpdateDelete $$
-- Create stores a member's share of @ThreadID (its ID in @UserThreadID) and counts it on the site
-- share; Update rewrites the member's body, privacy, address and attributes; Delete removes the
-- member's share with its tags and comments and takes them off the site share's counts.
CREATE PROCEDURE spb_UserShareThread_CreateUpdateDelete(
    INOUT `@UserThreadID` INT, IN `@UserID` INT, IN `@ThreadID` INT, IN `@Author` VARCHAR(64), IN `@Body` VARCHAR(512),
    IN `@PrivacyStatus` INT, IN `@UserHostAddress` VARCHAR(64), IN `@Action` INT,
    IN `@PropertyNames` LONGTEXT, IN `@PropertyValues` LONGTEXT)
BEGIN
    DECLARE comments INT DEFAULT 0;
    IF `@Action` = 0 THEN
        INSERT INTO spb_UserShareThreads (ThreadID, UserID, Author, Body, PrivacyStatus, UserHostAddress, PropertyNames, PropertyValues)
        VALUES (`@ThreadID`, `@UserID`, IFNULL(`@Author`, ''), IFNULL(`@Body`, ''), `@PrivacyStatus`, IFNULL(`@UserHostAddress`, ''),
            `@PropertyNames`, `@PropertyValues`);
        SET `@UserThreadID` = LAST_INSERT_ID();
        UPDATE spb_ShareThreads SET UserCount = UserCount + 1, DayUserCount = DayUserCount + 1, StageUserCount = StageUserCount + 1
        WHERE ThreadID = `@ThreadID`;
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_UserShareThreads SET Author = IFNULL(`@Author`, ''), Body = IFNULL(`@Body`, ''), PrivacyStatus = `@PrivacyStatus`,
            UserHostAddress = IFNULL(`@UserHostAddress`, ''), PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE UserThreadID = `@UserThreadID`;
    ELSEIF `@Action` = 2 AND EXISTS (SELECT 1 FROM spb_UserShareThreads WHERE UserThreadID = `@UserThreadID`) THEN
        SET comments = (SELECT COUNT(*) FROM spb_ShareComments WHERE UserThreadID = `@UserThreadID`);
        DELETE FROM spb_ShareComments WHERE UserThreadID = `@UserThreadID`;
        DELETE FROM spb_UserShareThreadsInUserTags WHERE ItemID = `@UserThreadID`;
        DELETE FROM spb_UserShareThreads WHERE UserThreadID = `@UserThreadID`;
        UPDATE spb_ShareThreads SET UserCount = GREATEST(UserCount - 1, 0), CommentCount = GREATEST(CommentCount - comments, 0)
        WHERE ThreadID = `@ThreadID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserShareThread_Get $$
-- The member's share, with the IDs of his shares just before and after it (0 for none).
CREATE PROCEDURE spb_UserShareThread_Get(IN `@UserThreadID` INT)
BEGIN
    SELECT U.*,
        IFNULL((SELECT MAX(P.UserThreadID) FROM spb_UserShareThreads P WHERE P.UserID = U.UserID AND P.UserThreadID < U.UserThreadID), 0) AS PrevUserThreadID,
        IFNULL((SELECT MIN(N.UserThreadID) FROM spb_UserShareThreads N WHERE N.UserID = U.UserID AND N.UserThreadID > U.UserThreadID), 0) AS NextUserThreadID
    FROM spb_UserShareThreads U WHERE U.UserThreadID = `@UserThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserShareThreads_GetByThreadID $$
CREATE PROCEDURE spb_UserShareThreads_GetByThreadID(IN `@ThreadID` INT)
BEGIN
    SELECT UserThreadID FROM spb_UserShareThreads WHERE ThreadID = `@ThreadID` ORDER BY UserThreadID;
END $$

DROP PROCEDURE IF EXISTS spb_UserShareThreads_GetByUserID $$
CREATE PROCEDURE spb_UserShareThreads_GetByUserID(IN `@UserID` INT)
BEGIN
    SELECT ThreadID, UserThreadID FROM spb_UserShareThreads WHERE UserID = `@UserID` ORDER BY UserThreadID;
END $$

DROP PROCEDURE IF EXISTS spb_ShareComment_Create $$
-- Stores a comment (its ID in @CommentID) and counts it on the site share and the member's share.
CREATE PROCEDURE spb_ShareComment_Create(
    OUT `@CommentID` INT, IN `@ParentID` INT, IN `@ThreadID` INT, IN `@UserThreadID` INT, IN `@OwnerUserID` INT,
    IN `@UserID` INT, IN `@Author` VARCHAR(64), IN `@Body` VARCHAR(2000), IN `@AuditingStatus` INT,
    IN `@UserHostAddress` VARCHAR(64), IN `@PropertyNames` LONGTEXT, IN `@PropertyValues` LONGTEXT)
BEGIN
    INSERT INTO spb_ShareComments (ParentID, ThreadID, UserThreadID, OwnerUserID, UserID, Author, Body, AuditingStatus,
        UserHostAddress, PropertyNames, PropertyValues)
    VALUES (IFNULL(`@ParentID`, 0), `@ThreadID`, IFNULL(`@UserThreadID`, 0), `@OwnerUserID`, `@UserID`, IFNULL(`@Author`, ''),
        IFNULL(`@Body`, ''), `@AuditingStatus`, IFNULL(`@UserHostAddress`, ''), `@PropertyNames`, `@PropertyValues`);
    SET `@CommentID` = LAST_INSERT_ID();
    UPDATE spb_ShareThreads SET CommentCount = CommentCount + 1 WHERE ThreadID = `@ThreadID`;
    UPDATE spb_UserShareThreads SET CommentCount = CommentCount + 1 WHERE UserThreadID = `@UserThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_ShareComment_Get $$
CREATE PROCEDURE spb_ShareComment_Get(IN `@CommentID` INT)
BEGIN
    SELECT * FROM spb_ShareComments WHERE CommentID = `@CommentID`;
END $$

DROP PROCEDURE IF EXISTS spb_ShareComment_Delete $$
-- Deletes a comment and takes it off the counts of the site share and of the member's share
-- (@UserThreadID may be NULL).
CREATE PROCEDURE spb_ShareComment_Delete(IN `@CommentID` INT, IN `@ThreadID` INT, IN `@UserThreadID` INT)
BEGIN
    DELETE FROM spb_ShareComments WHERE CommentID = `@CommentID`;
    IF ROW_COUNT() > 0 THEN
        UPDATE spb_ShareThreads SET CommentCount = GREATEST(CommentCount - 1, 0) WHERE ThreadID = `@ThreadID`;
        UPDATE spb_UserShareThreads SET CommentCount = GREATEST(CommentCount - 1, 0) WHERE UserThreadID = `@UserThreadID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_ShareComment_UpdateAuditingStatus $$
CREATE PROCEDURE spb_ShareComment_UpdateAuditingStatus(IN `@CommentID` INT, IN `@AuditingStatus` INT)
BEGIN
    UPDATE spb_ShareComments SET AuditingStatus = `@AuditingStatus` WHERE CommentID = `@CommentID`;
END $$

DROP PROCEDURE IF EXISTS spb_ShareThreadView_Add $$
-- Adds views of a site share: to its totals and to today's count.
CREATE PROCEDURE spb_ShareThreadView_Add(IN `@ItemID` INT, IN `@WebViewCount` INT)
BEGIN
    UPDATE spb_ShareThreads SET HitTimes = HitTimes + `@WebViewCount`, DayHitTimes = DayHitTimes + `@WebViewCount`,
        StageHitTimes = StageHitTimes + `@WebViewCount`
    WHERE ThreadID = `@ItemID`;
    INSERT INTO spb_ShareThreadViews (ThreadID, ViewDate, ViewCount) VALUES (`@ItemID`, CURDATE(), `@WebViewCount`)
    ON DUPLICATE KEY UPDATE ViewCount = ViewCount + `@WebViewCount`;
END $$

DROP PROCEDURE IF EXISTS spb_Share_DeleteUserAndReassignContent $$
-- Deletes a member's comments and shares (with their tags and the comments on them), and gives the
-- site shares he first published to the member named @ReassignUserName.
CREATE PROCEDURE spb_Share_DeleteUserAndReassignContent(IN `@UserID` INT, IN `@ReassignUserName` VARCHAR(64))
BEGIN
    DECLARE reassignUserID INT;
    SET reassignUserID = (SELECT UserID FROM spb_Users WHERE UserName = `@ReassignUserName`);
    DELETE FROM spb_ShareComments WHERE UserID = `@UserID`
        OR UserThreadID IN (SELECT UserThreadID FROM spb_UserShareThreads WHERE UserID = `@UserID`);
    DELETE I FROM spb_UserShareThreadsInUserTags I JOIN spb_UserShareThreads U ON U.UserThreadID = I.ItemID WHERE U.UserID = `@UserID`;
    DELETE FROM spb_UserShareThreads WHERE UserID = `@UserID`;
    UPDATE spb_ShareThreads SET UserID = IFNULL(reassignUserID, 0), Author = IFNULL(`@ReassignUserName`, '')
    WHERE UserID = `@UserID`;
    UPDATE spb_ShareThreads T SET
        UserCount = (SELECT COUNT(*) FROM spb_UserShareThreads U WHERE U.ThreadID = T.ThreadID),
        CommentCount = (SELECT COUNT(*) FROM spb_ShareComments C WHERE C.ThreadID = T.ThreadID);
    UPDATE spb_UserShareThreads U SET CommentCount = (SELECT COUNT(*) FROM spb_ShareComments C WHERE C.UserThreadID = U.UserThreadID);
END $$

DROP PROCEDURE IF EXISTS spb_Task_Share_Statistics $$
-- Recomputes the counters of every site share: its members' shares (all, today's and the last 7
-- days'), its comments, and its views today and in the last 7 days.
CREATE PROCEDURE spb_Task_Share_Statistics()
BEGIN
    UPDATE spb_ShareThreads T SET
        UserCount = (SELECT COUNT(*) FROM spb_UserShareThreads U WHERE U.ThreadID = T.ThreadID),
        DayUserCount = (SELECT COUNT(*) FROM spb_UserShareThreads U WHERE U.ThreadID = T.ThreadID AND U.DateCreated >= CURDATE()),
        StageUserCount = (SELECT COUNT(*) FROM spb_UserShareThreads U WHERE U.ThreadID = T.ThreadID AND U.DateCreated >= CURDATE() - INTERVAL 6 DAY),
        CommentCount = (SELECT COUNT(*) FROM spb_ShareComments C WHERE C.ThreadID = T.ThreadID),
        DayHitTimes = IFNULL((SELECT SUM(V.ViewCount) FROM spb_ShareThreadViews V WHERE V.ThreadID = T.ThreadID AND V.ViewDate = CURDATE()), 0),
        StageHitTimes = IFNULL((SELECT SUM(V.ViewCount) FROM spb_ShareThreadViews V WHERE V.ThreadID = T.ThreadID AND V.ViewDate >= CURDATE() - INTERVAL 6 DAY), 0);
    DELETE FROM spb_ShareThreadViews WHERE ViewDate < CURDATE() - INTERVAL 6 DAY;
END $$

DROP PROCEDURE IF EXISTS spb_ShareManageableCounts_Get $$
-- The site shares waiting for a first audit and for another, and the comments waiting for one.
CREATE PROCEDURE spb_ShareManageableCounts_Get(OUT `@PendingThreadCount` INT, OUT `@AgainThreadCount` INT, OUT `@PendingCommentCount` INT)
BEGIN
    SET `@PendingThreadCount` = (SELECT COUNT(*) FROM spb_ShareThreads WHERE AuditingStatus = 20);
    SET `@AgainThreadCount` = (SELECT COUNT(*) FROM spb_ShareThreads WHERE AuditingStatus = 30);
    SET `@PendingCommentCount` = (SELECT COUNT(*) FROM spb_ShareComments WHERE AuditingStatus = 20);
END $$

DELIMITER ;
