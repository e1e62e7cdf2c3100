-- Privacy, as PrivacyDataProvider (SqlPrivacyDataProvider) reads and writes it.
-- spb_PrivacyItems: the pieces of a member's information whose visibility he sets
-- (PrivacyItemKeys and its extensions), with their names and descriptions per language.
-- PrivacyDegree: 1 everyone, 2 friends only, 3 the owner only. The site's defaults are in
-- spb_PrivacyItemSettingsInGlobal, a member's own in spb_PrivacyItemSettingsInUser.
-- A member may set for a special user (spb_SpecialPrivacyUsers) which items that user may see
-- (spb_SpecialPrivacyItemSettings), and may stop users from seeing anything (spb_StopedUsers).

CREATE TABLE IF NOT EXISTS spb_PrivacyItems (
    ItemID INT NOT NULL PRIMARY KEY,
    ItemKey VARCHAR(64) NOT NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    UNIQUE KEY IX_spb_PrivacyItems_ItemKey (ItemKey)
);

CREATE TABLE IF NOT EXISTS spb_PrivacyItemRes (
    ItemID INT NOT NULL,
    LanguageCode VARCHAR(16) NOT NULL,
    ItemName VARCHAR(128) NOT NULL,
    Description VARCHAR(512) NOT NULL DEFAULT '',
    PRIMARY KEY (ItemID, LanguageCode)
);

CREATE TABLE IF NOT EXISTS spb_PrivacyItemSettingsInGlobal (
    ItemKey VARCHAR(64) NOT NULL PRIMARY KEY,
    PrivacyDegree INT NOT NULL
);

CREATE TABLE IF NOT EXISTS spb_PrivacyItemSettingsInUser (
    UserID INT NOT NULL,
    ItemKey VARCHAR(64) NOT NULL,
    PrivacyDegree INT NOT NULL,
    PRIMARY KEY (UserID, ItemKey)
);

CREATE TABLE IF NOT EXISTS spb_SpecialPrivacyUsers (
    UserID INT NOT NULL,
    ToUserID INT NOT NULL,
    ToUserDisplayName VARCHAR(64) NOT NULL DEFAULT '',
    PRIMARY KEY (UserID, ToUserID)
);

CREATE TABLE IF NOT EXISTS spb_SpecialPrivacyItemSettings (
    UserID INT NOT NULL,
    ToUserID INT NOT NULL,
    ItemKey VARCHAR(64) NOT NULL,
    IsAllowed BOOLEAN NOT NULL,
    PRIMARY KEY (UserID, ToUserID, ItemKey)
);

CREATE TABLE IF NOT EXISTS spb_StopedUsers (
    UserID INT NOT NULL,
    ToUserID INT NOT NULL,
    PRIMARY KEY (UserID, ToUserID)
);

INSERT IGNORE INTO spb_PrivacyItems (ItemID, ItemKey, DisplayOrder) VALUES
    (1, 'UserProfile_Email', 1), (2, 'UserProfile_Mobile', 2), (3, 'UserProfile_Msn', 3), (4, 'UserProfile_YahooIM', 4),
    (5, 'UserProfile_QQ', 5), (6, 'UserProfile_Skype', 6), (7, 'UserProfile_PersonalContactInfo', 7),
    (8, 'UserProfile_BusinessContactInfo', 8), (9, 'Application_Photo', 9);

INSERT IGNORE INTO spb_PrivacyItemRes (ItemID, LanguageCode, ItemName, Description) VALUES
    (1, 'zh-CN', '电子邮件', '谁可以看到我的电子邮件'), (1, 'en-US', 'E-mail', 'Who may see my e-mail address'),
    (2, 'zh-CN', '手机', '谁可以看到我的手机号码'), (2, 'en-US', 'Mobile', 'Who may see my mobile number'),
    (3, 'zh-CN', 'MSN', '谁可以看到我的MSN'), (3, 'en-US', 'MSN', 'Who may see my MSN address'),
    (4, 'zh-CN', '雅虎通', '谁可以看到我的雅虎通'), (4, 'en-US', 'Yahoo IM', 'Who may see my Yahoo IM'),
    (5, 'zh-CN', 'QQ', '谁可以看到我的QQ'), (5, 'en-US', 'QQ', 'Who may see my QQ number'),
    (6, 'zh-CN', 'Skype', '谁可以看到我的Skype'), (6, 'en-US', 'Skype', 'Who may see my Skype name'),
    (7, 'zh-CN', '个人联系信息', '谁可以看到我的电话、传真和地址'), (7, 'en-US', 'Personal contact', 'Who may see my home phone, fax and address'),
    (8, 'zh-CN', '工作联系信息', '谁可以看到我的职位和公司信息'), (8, 'en-US', 'Business contact', 'Who may see my title and company details'),
    (9, 'zh-CN', '相册', '谁可以看到我的相册'), (9, 'en-US', 'Photos', 'Who may see my photos');

INSERT IGNORE INTO spb_PrivacyItemSettingsInGlobal (ItemKey, PrivacyDegree) VALUES
    ('UserProfile_Email', 2), ('UserProfile_Mobile', 2), ('UserProfile_Msn', 2), ('UserProfile_YahooIM', 2),
    ('UserProfile_QQ', 2), ('UserProfile_Skype', 2), ('UserProfile_PersonalContactInfo', 2),
    ('UserProfile_BusinessContactInfo', 1), ('Application_Photo', 1);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_PrivacyItems_GetAll $$
CREATE PROCEDURE spb_PrivacyItems_GetAll()
BEGIN
    SELECT * FROM spb_PrivacyItems ORDER BY DisplayOrder, ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_PrivacyItemRes_Get $$
CREATE PROCEDURE spb_PrivacyItemRes_Get(IN `@ItemID` INT)
BEGIN
    SELECT LanguageCode, ItemName, Description FROM spb_PrivacyItemRes WHERE ItemID = `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_PrivacyItemSettingssInGlobal_GetAll $$
CREATE PROCEDURE spb_PrivacyItemSettingssInGlobal_GetAll()
BEGIN
    SELECT ItemKey, PrivacyDegree FROM spb_PrivacyItemSettingsInGlobal;
END $$

DROP PROCEDURE IF EXISTS spb_PrivacyItemSettingsInGlobal_Update $$
CREATE PROCEDURE spb_PrivacyItemSettingsInGlobal_Update(IN `@ItemKey` VARCHAR(64), IN `@PrivacyDegree` INT)
BEGIN
    INSERT INTO spb_PrivacyItemSettingsInGlobal (ItemKey, PrivacyDegree) VALUES (`@ItemKey`, `@PrivacyDegree`)
        ON DUPLICATE KEY UPDATE PrivacyDegree = `@PrivacyDegree`;
END $$

DROP PROCEDURE IF EXISTS spb_PrivacyItemSettingssInUser_Get $$
CREATE PROCEDURE spb_PrivacyItemSettingssInUser_Get(IN `@UserID` INT)
BEGIN
    SELECT ItemKey, PrivacyDegree FROM spb_PrivacyItemSettingsInUser WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_PrivacyItemSettingssInUser_Delete $$
CREATE PROCEDURE spb_PrivacyItemSettingssInUser_Delete(IN `@UserID` INT)
BEGIN
    DELETE FROM spb_PrivacyItemSettingsInUser WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_PrivacyItemSettingsInUser_Create $$
CREATE PROCEDURE spb_PrivacyItemSettingsInUser_Create(IN `@UserID` INT, IN `@ItemKey` VARCHAR(64), IN `@PrivacyDegree` INT)
BEGIN
    INSERT INTO spb_PrivacyItemSettingsInUser (UserID, ItemKey, PrivacyDegree) VALUES (`@UserID`, `@ItemKey`, `@PrivacyDegree`)
        ON DUPLICATE KEY UPDATE PrivacyDegree = `@PrivacyDegree`;
END $$

DROP PROCEDURE IF EXISTS spb_SpecialPrivacyItemSettingss_Get $$
CREATE PROCEDURE spb_SpecialPrivacyItemSettingss_Get(IN `@UserID` INT, IN `@ToUserID` INT)
BEGIN
    SELECT ItemKey, IsAllowed FROM spb_SpecialPrivacyItemSettings WHERE UserID = `@UserID` AND ToUserID = `@ToUserID`;
END $$

DROP PROCEDURE IF EXISTS spb_SpecialPrivacyUser_Update $$
CREATE PROCEDURE spb_SpecialPrivacyUser_Update(IN `@UserID` INT, IN `@ToUserID` INT, IN `@ToUserDisplayName` VARCHAR(64))
BEGIN
    INSERT INTO spb_SpecialPrivacyUsers (UserID, ToUserID, ToUserDisplayName) VALUES (`@UserID`, `@ToUserID`, IFNULL(`@ToUserDisplayName`, ''))
        ON DUPLICATE KEY UPDATE ToUserDisplayName = IFNULL(`@ToUserDisplayName`, '');
END $$

DROP PROCEDURE IF EXISTS spb_SpecialPrivacyItemSettings_Update $$
CREATE PROCEDURE spb_SpecialPrivacyItemSettings_Update(IN `@UserID` INT, IN `@ToUserID` INT, IN `@ItemKey` VARCHAR(64), IN `@IsAllowed` BOOLEAN)
BEGIN
    INSERT INTO spb_SpecialPrivacyItemSettings (UserID, ToUserID, ItemKey, IsAllowed) VALUES (`@UserID`, `@ToUserID`, `@ItemKey`, `@IsAllowed`)
        ON DUPLICATE KEY UPDATE IsAllowed = `@IsAllowed`;
END $$

DROP PROCEDURE IF EXISTS spb_SpecialPrivacyUsers_Get $$
CREATE PROCEDURE spb_SpecialPrivacyUsers_Get(IN `@UserID` INT)
BEGIN
    SELECT UserID, ToUserID, ToUserDisplayName FROM spb_SpecialPrivacyUsers WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_SpecialPrivacyUser_Delete $$
-- The special user with the settings kept for him.
CREATE PROCEDURE spb_SpecialPrivacyUser_Delete(IN `@UserID` INT, IN `@ToUserID` INT)
BEGIN
    DELETE FROM spb_SpecialPrivacyItemSettings WHERE UserID = `@UserID` AND ToUserID = `@ToUserID`;
    DELETE FROM spb_SpecialPrivacyUsers WHERE UserID = `@UserID` AND ToUserID = `@ToUserID`;
END $$

DROP PROCEDURE IF EXISTS spb_StopedUser_Create $$
CREATE PROCEDURE spb_StopedUser_Create(IN `@UserID` INT, IN `@ToUserID` INT)
BEGIN
    INSERT IGNORE INTO spb_StopedUsers (UserID, ToUserID) VALUES (`@UserID`, `@ToUserID`);
END $$

DROP PROCEDURE IF EXISTS spb_StopedUser_Delete $$
CREATE PROCEDURE spb_StopedUser_Delete(IN `@UserID` INT, IN `@ToUserID` INT)
BEGIN
    DELETE FROM spb_StopedUsers WHERE UserID = `@UserID` AND ToUserID = `@ToUserID`;
END $$

DROP PROCEDURE IF EXISTS spb_StopedUsers_Get $$
CREATE PROCEDURE spb_StopedUsers_Get(IN `@UserID` INT)
BEGIN
    SELECT UserID, ToUserID FROM spb_StopedUsers WHERE UserID = `@UserID`;
END $$

DELIMITER ;
