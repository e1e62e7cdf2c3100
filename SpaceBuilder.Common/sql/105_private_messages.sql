-- Private messages, as PrivateMessageProvider (SqlPrivateMessageProvider) reads and writes them.
-- spb_PrivateMessages: the threads; spb_PrivateMessagePosts: their posts, the thread's own first
-- (its PostID) and then the replies. A user's inbox and outbox hold one row per thread, pointing at
-- the thread's most recent post for that user.

CREATE TABLE IF NOT EXISTS spb_PrivateMessages (
    ThreadID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PostID INT NOT NULL DEFAULT 0,
    SenderUserID INT NOT NULL,
    Sender VARCHAR(64) NOT NULL DEFAULT '',
    ReceiverUserID INT NOT NULL,
    Receiver VARCHAR(64) NOT NULL DEFAULT '',
    RelativeItemID INT NOT NULL DEFAULT 0,
    RelativeItemName VARCHAR(256) NOT NULL DEFAULT '',
    MessageType INT NOT NULL DEFAULT 0,
    IsLocked BOOLEAN NOT NULL DEFAULT 0,
    ReplyCount INT NOT NULL DEFAULT 0,
    PostDate DATETIME(3) NOT NULL,
    LastRepliedDate DATETIME(3) NULL,
    Subject VARCHAR(256) NOT NULL DEFAULT '',
    Body TEXT NULL,
    UserHostAddress VARCHAR(64) NOT NULL DEFAULT '',
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL
);

CREATE TABLE IF NOT EXISTS spb_PrivateMessagePosts (
    PostID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ThreadID INT NOT NULL,
    UserID INT NOT NULL,
    Subject VARCHAR(256) NOT NULL DEFAULT '',
    Body TEXT NULL,
    PostDate DATETIME(3) NOT NULL,
    KEY IX_spb_PrivateMessagePosts_ThreadID (ThreadID)
);

CREATE TABLE IF NOT EXISTS spb_PrivateMessageInbox (
    UserID INT NOT NULL,
    ThreadID INT NOT NULL,
    IsRead BOOLEAN NOT NULL DEFAULT 0,
    MostRecentPostID INT NOT NULL,
    PRIMARY KEY (UserID, ThreadID)
);

CREATE TABLE IF NOT EXISTS spb_PrivateMessageOutbox (
    UserID INT NOT NULL,
    ThreadID INT NOT NULL,
    MostRecentPostID INT NOT NULL,
    PRIMARY KEY (UserID, ThreadID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_PrivateMessage_Create $$
-- The thread with its first post, in the receiver's inbox (unread) and the sender's outbox.
CREATE PROCEDURE spb_PrivateMessage_Create(OUT `@ThreadID` INT, OUT `@PostID` INT, IN `@SenderUserID` INT,
    IN `@Sender` VARCHAR(64), IN `@ReceiverUserID` INT, IN `@Receiver` VARCHAR(64), IN `@RelativeItemID` INT,
    IN `@RelativeItemName` VARCHAR(256), IN `@MessageType` INT, IN `@IsLocked` BOOLEAN, IN `@PostDate` DATETIME(3),
    IN `@Subject` VARCHAR(256), IN `@Body` TEXT, IN `@UserHostAddress` VARCHAR(64), IN `@PropertyNames` TEXT,
    IN `@PropertyValues` TEXT)
BEGIN
    INSERT INTO spb_PrivateMessages (SenderUserID, Sender, ReceiverUserID, Receiver, RelativeItemID, RelativeItemName,
        MessageType, IsLocked, PostDate, Subject, Body, UserHostAddress, PropertyNames, PropertyValues)
    VALUES (`@SenderUserID`, IFNULL(`@Sender`, ''), `@ReceiverUserID`, IFNULL(`@Receiver`, ''), `@RelativeItemID`,
        IFNULL(`@RelativeItemName`, ''), `@MessageType`, `@IsLocked`, `@PostDate`, IFNULL(`@Subject`, ''), `@Body`,
        IFNULL(`@UserHostAddress`, ''), `@PropertyNames`, `@PropertyValues`);
    SET `@ThreadID` = LAST_INSERT_ID();
    INSERT INTO spb_PrivateMessagePosts (ThreadID, UserID, Subject, Body, PostDate)
    VALUES (`@ThreadID`, `@SenderUserID`, IFNULL(`@Subject`, ''), `@Body`, `@PostDate`);
    SET `@PostID` = LAST_INSERT_ID();
    UPDATE spb_PrivateMessages SET PostID = `@PostID` WHERE ThreadID = `@ThreadID`;
    INSERT INTO spb_PrivateMessageInbox (UserID, ThreadID, IsRead, MostRecentPostID) VALUES (`@ReceiverUserID`, `@ThreadID`, 0, `@PostID`);
    INSERT INTO spb_PrivateMessageOutbox (UserID, ThreadID, MostRecentPostID) VALUES (`@SenderUserID`, `@ThreadID`, `@PostID`);
END $$

DROP PROCEDURE IF EXISTS spb_PrivateMessagePost_Create $$
-- A reply: it becomes the thread's most recent post in the other party's inbox (unread again, and
-- back in the inbox if it was deleted from it) and in the replier's outbox.
CREATE PROCEDURE spb_PrivateMessagePost_Create(OUT `@PostID` INT, IN `@ThreadID` INT, IN `@UserID` INT,
    IN `@Subject` VARCHAR(256), IN `@Body` TEXT, IN `@PostDate` DATETIME(3))
BEGIN
    DECLARE otherUserID INT;
    SET otherUserID = (SELECT IF(SenderUserID = `@UserID`, ReceiverUserID, SenderUserID) FROM spb_PrivateMessages WHERE ThreadID = `@ThreadID`);
    INSERT INTO spb_PrivateMessagePosts (ThreadID, UserID, Subject, Body, PostDate)
    VALUES (`@ThreadID`, `@UserID`, IFNULL(`@Subject`, ''), `@Body`, `@PostDate`);
    SET `@PostID` = LAST_INSERT_ID();
    UPDATE spb_PrivateMessages SET ReplyCount = ReplyCount + 1, LastRepliedDate = `@PostDate` WHERE ThreadID = `@ThreadID`;
    INSERT INTO spb_PrivateMessageInbox (UserID, ThreadID, IsRead, MostRecentPostID) VALUES (otherUserID, `@ThreadID`, 0, `@PostID`)
        ON DUPLICATE KEY UPDATE IsRead = 0, MostRecentPostID = `@PostID`;
    INSERT INTO spb_PrivateMessageOutbox (UserID, ThreadID, MostRecentPostID) VALUES (`@UserID`, `@ThreadID`, `@PostID`)
        ON DUPLICATE KEY UPDATE MostRecentPostID = `@PostID`;
END $$

DROP PROCEDURE IF EXISTS spb_PrivateMessage_Get $$
-- The thread, then its replies in the order they were written.
CREATE PROCEDURE spb_PrivateMessage_Get(IN `@ThreadID` INT)
BEGIN
    SELECT * FROM spb_PrivateMessages WHERE ThreadID = `@ThreadID`;
    SELECT p.* FROM spb_PrivateMessagePosts p JOIN spb_PrivateMessages t ON t.ThreadID = p.ThreadID
    WHERE p.ThreadID = `@ThreadID` AND p.PostID <> t.PostID ORDER BY p.PostID;
END $$

DROP PROCEDURE IF EXISTS spb_PrivateMessages_BatchDelete $$
-- Deletes the threads with no post in the last @beforeDays days, with their posts and box rows;
-- returns how many threads went.
CREATE PROCEDURE spb_PrivateMessages_BatchDelete(IN `@beforeDays` INT)
BEGIN
    CREATE TEMPORARY TABLE spb_DeletedThreads (ThreadID INT PRIMARY KEY)
        SELECT ThreadID FROM spb_PrivateMessages
        WHERE IFNULL(LastRepliedDate, PostDate) < NOW(3) - INTERVAL `@beforeDays` DAY;
    DELETE FROM spb_PrivateMessageInbox WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedThreads);
    DELETE FROM spb_PrivateMessageOutbox WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedThreads);
    DELETE FROM spb_PrivateMessagePosts WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedThreads);
    DELETE FROM spb_PrivateMessages WHERE ThreadID IN (SELECT ThreadID FROM spb_DeletedThreads);
    SELECT COUNT(*) FROM spb_DeletedThreads;
    DROP TEMPORARY TABLE spb_DeletedThreads;
END $$

DROP PROCEDURE IF EXISTS spb_PrivateMessageInbox_GetNoReadCount $$
CREATE PROCEDURE spb_PrivateMessageInbox_GetNoReadCount(IN `@UserID` INT)
BEGIN
    SELECT COUNT(*) FROM spb_PrivateMessageInbox WHERE UserID = `@UserID` AND IsRead = 0;
END $$

DROP PROCEDURE IF EXISTS spb_PrivateMessageInbox_SetReadFlag $$
CREATE PROCEDURE spb_PrivateMessageInbox_SetReadFlag(IN `@UserID` INT, IN `@ThreadID` INT, IN `@IsRead` BOOLEAN)
BEGIN
    UPDATE spb_PrivateMessageInbox SET IsRead = `@IsRead` WHERE UserID = `@UserID` AND ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_PrivateMessageBox_Delete $$
-- @BoxType 1 inbox, 2 outbox.
CREATE PROCEDURE spb_PrivateMessageBox_Delete(IN `@UserID` INT, IN `@ThreadID` INT, IN `@BoxType` INT)
BEGIN
    IF `@BoxType` = 1 THEN
        DELETE FROM spb_PrivateMessageInbox WHERE UserID = `@UserID` AND ThreadID = `@ThreadID`;
    ELSEIF `@BoxType` = 2 THEN
        DELETE FROM spb_PrivateMessageOutbox WHERE UserID = `@UserID` AND ThreadID = `@ThreadID`;
    END IF;
END $$

DELIMITER ;
