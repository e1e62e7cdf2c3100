-- The members' guestbooks, as UserGuestbookDataProvider (SqlUserGuestbookDataProvider) reads and
-- writes them. A guestbook's ID is its member's UserID; PostCount and MostRecentPostDate follow
-- its posts.

CREATE TABLE IF NOT EXISTS spb_UserGuestbooks (
    GuestbookID INT NOT NULL PRIMARY KEY,
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    MostRecentPostDate DATETIME(3) NOT NULL,
    EnableAnonymousPosting BOOLEAN NOT NULL DEFAULT 0,
    PostCount INT NOT NULL DEFAULT 0,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL
);

CREATE TABLE IF NOT EXISTS spb_UserGuestbookPosts (
    PostID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ParentID INT NOT NULL DEFAULT 0,
    ParentUserID INT NOT NULL DEFAULT 0,
    IsPrivate BOOLEAN NOT NULL DEFAULT 0,
    GuestbookID INT NOT NULL,
    UserID INT NOT NULL DEFAULT 0,
    Author VARCHAR(256) NOT NULL DEFAULT '',
    Subject VARCHAR(512) NOT NULL DEFAULT '',
    Body TEXT NULL,
    IsApproved BOOLEAN NOT NULL DEFAULT 1,
    AuditingStatus INT NOT NULL,
    UserHostAddress VARCHAR(64) NULL,
    PostDate DATETIME(3) NOT NULL,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_UserGuestbookPosts_GuestbookID (GuestbookID),
    KEY IX_spb_UserGuestbookPosts_UserID (UserID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_UserGuestbook_CreateUpdateDelete $$
-- @Action 0 creates, 1 updates, 2 deletes the guestbook @GuestbookID.
CREATE PROCEDURE spb_UserGuestbook_CreateUpdateDelete(IN `@Action` INT, IN `@GuestbookID` INT, IN `@IsActive` BOOLEAN,
    IN `@MostRecentPostDate` DATETIME(3), IN `@EnableAnonymousPosting` BOOLEAN, IN `@PostCount` INT,
    IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_UserGuestbooks (GuestbookID, IsActive, MostRecentPostDate, EnableAnonymousPosting, PostCount, PropertyNames, PropertyValues)
        VALUES (`@GuestbookID`, `@IsActive`, `@MostRecentPostDate`, `@EnableAnonymousPosting`, `@PostCount`, `@PropertyNames`, `@PropertyValues`);
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_UserGuestbooks SET IsActive = `@IsActive`, MostRecentPostDate = `@MostRecentPostDate`,
            EnableAnonymousPosting = `@EnableAnonymousPosting`, PostCount = `@PostCount`,
            PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE GuestbookID = `@GuestbookID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_UserGuestbooks WHERE GuestbookID = `@GuestbookID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserGuestbook_Get $$
CREATE PROCEDURE spb_UserGuestbook_Get(IN `@GuestbookID` INT)
BEGIN
    SELECT * FROM spb_UserGuestbooks WHERE GuestbookID = `@GuestbookID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserGuestbookPost_CreateUpdateDelete $$
-- @Action 0 creates a post and returns its @PostID, 2 deletes the post @PostID; either keeps its
-- guestbook's PostCount (a first post stores its guestbook), and a new post its MostRecentPostDate.
CREATE PROCEDURE spb_UserGuestbookPost_CreateUpdateDelete(IN `@Action` INT, INOUT `@PostID` INT, IN `@ParentID` INT,
    IN `@ParentUserID` INT, IN `@IsPrivate` BOOLEAN, IN `@GuestbookID` INT, IN `@UserID` INT, IN `@Author` VARCHAR(256),
    IN `@Subject` VARCHAR(512), IN `@Body` TEXT, IN `@IsApproved` BOOLEAN, IN `@AuditingStatus` INT,
    IN `@UserHostAddress` VARCHAR(64), IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    DECLARE guestbook INT;
    DECLARE deleted INT;
    IF `@Action` = 0 THEN
        INSERT INTO spb_UserGuestbookPosts (ParentID, ParentUserID, IsPrivate, GuestbookID, UserID, Author, Subject, Body,
            IsApproved, AuditingStatus, UserHostAddress, PostDate, PropertyNames, PropertyValues)
        VALUES (`@ParentID`, `@ParentUserID`, `@IsPrivate`, `@GuestbookID`, `@UserID`, IFNULL(`@Author`, ''), IFNULL(`@Subject`, ''),
            `@Body`, `@IsApproved`, `@AuditingStatus`, `@UserHostAddress`, NOW(3), `@PropertyNames`, `@PropertyValues`);
        SET `@PostID` = LAST_INSERT_ID();
        INSERT INTO spb_UserGuestbooks (GuestbookID, MostRecentPostDate, PostCount) VALUES (`@GuestbookID`, NOW(3), 1)
        ON DUPLICATE KEY UPDATE PostCount = PostCount + 1, MostRecentPostDate = NOW(3);
    ELSEIF `@Action` = 2 THEN
        SET guestbook = (SELECT GuestbookID FROM spb_UserGuestbookPosts WHERE PostID = `@PostID`);
        DELETE FROM spb_UserGuestbookPosts WHERE PostID = `@PostID`;
        SET deleted = ROW_COUNT();
        UPDATE spb_UserGuestbooks SET PostCount = GREATEST(PostCount - deleted, 0) WHERE GuestbookID = guestbook;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserGuestbookPost_UpdateApprovalStatus $$
CREATE PROCEDURE spb_UserGuestbookPost_UpdateApprovalStatus(IN `@PostID` INT, IN `@IsApproved` BOOLEAN)
BEGIN
    UPDATE spb_UserGuestbookPosts SET IsApproved = `@IsApproved` WHERE PostID = `@PostID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserGuestbookPost_UpdateAuditingStatus $$
CREATE PROCEDURE spb_UserGuestbookPost_UpdateAuditingStatus(IN `@PostID` INT, IN `@AuditingStatus` INT)
BEGIN
    UPDATE spb_UserGuestbookPosts SET AuditingStatus = `@AuditingStatus` WHERE PostID = `@PostID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserGuestbookPost_Get $$
CREATE PROCEDURE spb_UserGuestbookPost_Get(IN `@PostID` INT)
BEGIN
    SELECT * FROM spb_UserGuestbookPosts WHERE PostID = `@PostID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserGuestbookPosts_BatchDelete $$
-- Deletes the posts of every guestbook written @beforeDays days ago or earlier and recounts the
-- guestbooks' posts; returns how many were deleted.
CREATE PROCEDURE spb_UserGuestbookPosts_BatchDelete(IN `@beforeDays` INT)
BEGIN
    DECLARE deleted INT;
    DELETE FROM spb_UserGuestbookPosts WHERE PostDate <= NOW(3) - INTERVAL `@beforeDays` DAY;
    SET deleted = ROW_COUNT();
    UPDATE spb_UserGuestbooks g SET PostCount = (SELECT COUNT(*) FROM spb_UserGuestbookPosts p WHERE p.GuestbookID = g.GuestbookID);
    SELECT deleted;
END $$

DELIMITER ;
