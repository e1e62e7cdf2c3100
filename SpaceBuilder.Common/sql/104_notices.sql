-- Notices, as NoticeDataProvider (SqlNoticeDataProvider) reads and writes them.
-- spb_NoticeItems: the kinds of notices, each offered to one user type (1 person, 2 company); a key
-- may have an item of each type. spb_NoticeItemNameRes: their names per language.
-- The settings of a notice way (such as in-site or e-mail notices, named by its code) are the set
-- of items it sends: the site's in spb_NoticeItemSettingsInGlobal, a user's own in
-- spb_NoticeItemSettingsInUser (a user with none follows the site's).
-- spb_InstationNoticeRecords: the notices kept in the site for their receivers.

CREATE TABLE IF NOT EXISTS spb_NoticeItems (
    ItemID INT NOT NULL PRIMARY KEY,
    ItemKey VARCHAR(64) NOT NULL,
    UserType INT NOT NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    UNIQUE KEY IX_spb_NoticeItems_ItemKey_UserType (ItemKey, UserType)
);

CREATE TABLE IF NOT EXISTS spb_NoticeItemNameRes (
    ItemID INT NOT NULL,
    LanguageCode VARCHAR(16) NOT NULL,
    ItemName VARCHAR(128) NOT NULL,
    PRIMARY KEY (ItemID, LanguageCode)
);

CREATE TABLE IF NOT EXISTS spb_NoticeItemSettingsInGlobal (
    NoticeWayCode VARCHAR(32) NOT NULL,
    ItemID INT NOT NULL,
    PRIMARY KEY (NoticeWayCode, ItemID)
);

CREATE TABLE IF NOT EXISTS spb_NoticeItemSettingsInUser (
    UserID INT NOT NULL,
    NoticeWayCode VARCHAR(32) NOT NULL,
    ItemID INT NOT NULL,
    PRIMARY KEY (UserID, NoticeWayCode, ItemID)
);

CREATE TABLE IF NOT EXISTS spb_InstationNoticeRecords (
    RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    Receiver VARCHAR(64) NOT NULL DEFAULT '',
    ApplicationID INT NOT NULL DEFAULT 0,
    NoticeItemID INT NOT NULL DEFAULT 0,
    NoticeItemKey VARCHAR(64) NOT NULL DEFAULT '',
    LeadingActorUserID INT NOT NULL DEFAULT 0,
    LeadingActor VARCHAR(64) NOT NULL DEFAULT '',
    LeadingActorUrl VARCHAR(512) NOT NULL DEFAULT '',
    RelativeItemID INT NOT NULL DEFAULT 0,
    RelativeItemName VARCHAR(256) NOT NULL DEFAULT '',
    RelativeItemUrl VARCHAR(512) NOT NULL DEFAULT '',
    Subject TEXT NULL,
    IsReaded BOOLEAN NOT NULL DEFAULT 0,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    KEY IX_spb_InstationNoticeRecords_UserID (UserID, IsReaded)
);

-- The notice items the parts send (NoticeItemKeys and its extensions), for persons and companies.
INSERT IGNORE INTO spb_NoticeItems (ItemID, ItemKey, UserType, DisplayOrder) VALUES
    (1, 'NewPhotoComment', 1, 1), (2, 'NewTagUserInPhoto', 1, 2), (3, 'NewVoteComment', 1, 3),
    (101, 'NewPhotoComment', 2, 1), (102, 'NewTagUserInPhoto', 2, 2), (103, 'NewVoteComment', 2, 3);

INSERT IGNORE INTO spb_NoticeItemNameRes (ItemID, LanguageCode, ItemName) VALUES
    (1, 'zh-CN', '照片有新评论'), (1, 'en-US', 'New comment on a photo'),
    (2, 'zh-CN', '在照片中被圈出'), (2, 'en-US', 'Tagged in a photo'),
    (3, 'zh-CN', '投票有新评论'), (3, 'en-US', 'New comment on a vote'),
    (101, 'zh-CN', '照片有新评论'), (101, 'en-US', 'New comment on a photo'),
    (102, 'zh-CN', '在照片中被圈出'), (102, 'en-US', 'Tagged in a photo'),
    (103, 'zh-CN', '投票有新评论'), (103, 'en-US', 'New comment on a vote');

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_NoticeItems_Get $$
CREATE PROCEDURE spb_NoticeItems_Get(IN `@UserType` INT)
BEGIN
    SELECT * FROM spb_NoticeItems WHERE UserType = `@UserType` ORDER BY DisplayOrder, ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_NoticeItemNameRes_Get $$
CREATE PROCEDURE spb_NoticeItemNameRes_Get(IN `@ItemID` INT)
BEGIN
    SELECT LanguageCode, ItemName FROM spb_NoticeItemNameRes WHERE ItemID = `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_NoticeItemSettingssInGlobal_Get $$
-- The items of the user type that the notice way sends.
CREATE PROCEDURE spb_NoticeItemSettingssInGlobal_Get(IN `@NoticeWayCode` VARCHAR(32), IN `@UserType` INT)
BEGIN
    SELECT i.* FROM spb_NoticeItems i JOIN spb_NoticeItemSettingsInGlobal s ON s.ItemID = i.ItemID
    WHERE s.NoticeWayCode = `@NoticeWayCode` AND i.UserType = `@UserType`
    ORDER BY i.DisplayOrder, i.ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_NoticeItemSettingssInGlobal_Delete $$
CREATE PROCEDURE spb_NoticeItemSettingssInGlobal_Delete(IN `@NoticeWayCode` VARCHAR(32))
BEGIN
    DELETE FROM spb_NoticeItemSettingsInGlobal WHERE NoticeWayCode = `@NoticeWayCode`;
END $$

DROP PROCEDURE IF EXISTS spb_NoticeItemSettingsInGlobal_Create $$
CREATE PROCEDURE spb_NoticeItemSettingsInGlobal_Create(IN `@NoticeWayCode` VARCHAR(32), IN `@ItemID` INT)
BEGIN
    INSERT IGNORE INTO spb_NoticeItemSettingsInGlobal (NoticeWayCode, ItemID) VALUES (`@NoticeWayCode`, `@ItemID`);
END $$

DROP PROCEDURE IF EXISTS spb_NoticeItemSettingssInUser_Get $$
CREATE PROCEDURE spb_NoticeItemSettingssInUser_Get(IN `@NoticeWayCode` VARCHAR(32), IN `@UserID` INT)
BEGIN
    SELECT i.* FROM spb_NoticeItems i JOIN spb_NoticeItemSettingsInUser s ON s.ItemID = i.ItemID
    WHERE s.NoticeWayCode = `@NoticeWayCode` AND s.UserID = `@UserID`
    ORDER BY i.DisplayOrder, i.ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_NoticeItemSettingssInUser_Delete $$
CREATE PROCEDURE spb_NoticeItemSettingssInUser_Delete(IN `@NoticeWayCode` VARCHAR(32), IN `@UserID` INT)
BEGIN
    DELETE FROM spb_NoticeItemSettingsInUser WHERE NoticeWayCode = `@NoticeWayCode` AND UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_NoticeItemSettingsInUser_Create $$
CREATE PROCEDURE spb_NoticeItemSettingsInUser_Create(IN `@NoticeWayCode` VARCHAR(32), IN `@UserID` INT, IN `@ItemID` INT)
BEGIN
    INSERT IGNORE INTO spb_NoticeItemSettingsInUser (UserID, NoticeWayCode, ItemID) VALUES (`@UserID`, `@NoticeWayCode`, `@ItemID`);
END $$

DROP PROCEDURE IF EXISTS spb_InstationNoticeRecord_Create $$
CREATE PROCEDURE spb_InstationNoticeRecord_Create(OUT `@RecordID` INT, IN `@UserID` INT, IN `@Receiver` VARCHAR(64),
    IN `@ApplicationID` INT, IN `@NoticeItemID` INT, IN `@NoticeItemKey` VARCHAR(64), IN `@LeadingActorUserID` INT,
    IN `@LeadingActor` VARCHAR(64), IN `@LeadingActorUrl` VARCHAR(512), IN `@RelativeItemID` INT,
    IN `@RelativeItemName` VARCHAR(256), IN `@RelativeItemUrl` VARCHAR(512), IN `@Subject` TEXT, IN `@IsReaded` BOOLEAN)
BEGIN
    INSERT INTO spb_InstationNoticeRecords (UserID, Receiver, ApplicationID, NoticeItemID, NoticeItemKey, LeadingActorUserID,
        LeadingActor, LeadingActorUrl, RelativeItemID, RelativeItemName, RelativeItemUrl, Subject, IsReaded)
    VALUES (`@UserID`, IFNULL(`@Receiver`, ''), `@ApplicationID`, `@NoticeItemID`, IFNULL(`@NoticeItemKey`, ''), `@LeadingActorUserID`,
        IFNULL(`@LeadingActor`, ''), IFNULL(`@LeadingActorUrl`, ''), `@RelativeItemID`, IFNULL(`@RelativeItemName`, ''),
        IFNULL(`@RelativeItemUrl`, ''), `@Subject`, `@IsReaded`);
    SET `@RecordID` = LAST_INSERT_ID();
END $$

DROP PROCEDURE IF EXISTS spb_InstationNoticeRecord_SetIsRead $$
CREATE PROCEDURE spb_InstationNoticeRecord_SetIsRead(IN `@UserID` INT, IN `@RecordID` INT)
BEGIN
    UPDATE spb_InstationNoticeRecords SET IsReaded = 1 WHERE UserID = `@UserID` AND RecordID = `@RecordID`;
END $$

DROP PROCEDURE IF EXISTS spb_InstationNoticeRecords_GetNoReadCount $$
CREATE PROCEDURE spb_InstationNoticeRecords_GetNoReadCount(IN `@UserID` INT)
BEGIN
    SELECT COUNT(*) FROM spb_InstationNoticeRecords WHERE UserID = `@UserID` AND IsReaded = 0;
END $$

DROP PROCEDURE IF EXISTS spb_InstationNoticeRecords_DeleteDelayed $$
-- Notices are kept 30 days: older ones go, read or not.
CREATE PROCEDURE spb_InstationNoticeRecords_DeleteDelayed()
BEGIN
    DELETE FROM spb_InstationNoticeRecords WHERE DateCreated < NOW(3) - INTERVAL 30 DAY;
END $$

DELIMITER ;
