-- Activities, as ActivityDataProvider (SqlActivityDataProvider) reads and writes them.
-- spb_ActivityItems: the activity types, with the site-wide (global) settings of each.
-- spb_ActivityItemSettingsInUser, spb_UserActivitySettings: a member's own settings, which
-- override the global ones item by item, and the members and clubs whose activities he ignores.
-- spb_UserActivities: the members' own feeds. spb_FriendActivities: activities sent to friends,
-- delivered through spb_FriendActivityInbox (one row per receiver).

CREATE TABLE IF NOT EXISTS spb_ActivityItems (
    ItemID INT NOT NULL PRIMARY KEY,
    ItemKey VARCHAR(64) NOT NULL,
    ApplicationID INT NOT NULL,
    IsAllowReceiving BOOLEAN NOT NULL DEFAULT 1,
    IsAllowSending BOOLEAN NOT NULL DEFAULT 1,
    UNIQUE KEY IX_spb_ActivityItems_ItemKey (ItemKey)
);

CREATE TABLE IF NOT EXISTS spb_ActivityItemNameRes (
    ItemID INT NOT NULL,
    LanguageCode VARCHAR(20) NOT NULL,
    ItemName VARCHAR(128) NOT NULL,
    PRIMARY KEY (ItemID, LanguageCode)
);

CREATE TABLE IF NOT EXISTS spb_ActivityItemSettingsInUser (
    UserID INT NOT NULL,
    ItemID INT NOT NULL,
    IsAllowReceiving BOOLEAN NOT NULL,
    IsAllowSending BOOLEAN NOT NULL,
    PRIMARY KEY (UserID, ItemID)
);

CREATE TABLE IF NOT EXISTS spb_UserActivitySettings (
    UserID INT NOT NULL PRIMARY KEY,
    IgnoredFriendUsersForReceiveActivities VARCHAR(2000) NOT NULL DEFAULT '',
    IgnoredClubsForReceiveClubActivities VARCHAR(2000) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS spb_UserActivities (
    ActivityID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ApplicationID INT NOT NULL,
    ActivityItemID INT NOT NULL,
    LeadingActorUserID INT NOT NULL,
    LeadingActor VARCHAR(64) NOT NULL DEFAULT '',
    RelativeItemID INT NOT NULL DEFAULT 0,
    RelativeItemName VARCHAR(512) NOT NULL DEFAULT '',
    Subject VARCHAR(2000) NOT NULL DEFAULT '',
    Body TEXT NOT NULL,
    IsPublic BOOLEAN NOT NULL DEFAULT 1,
    DateCreated DATETIME(3) NOT NULL,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_UserActivities_LeadingActorUserID (LeadingActorUserID),
    KEY IX_spb_UserActivities_RelativeItemID (ApplicationID, RelativeItemID)
);

CREATE TABLE IF NOT EXISTS spb_FriendActivities (
    ActivityID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ApplicationID INT NOT NULL,
    ActivityItemID INT NOT NULL,
    LeadingActorUserID INT NOT NULL,
    LeadingActor VARCHAR(64) NOT NULL DEFAULT '',
    RelativeItemID INT NOT NULL DEFAULT 0,
    RelativeItemName VARCHAR(512) NOT NULL DEFAULT '',
    Subject VARCHAR(2000) NOT NULL DEFAULT '',
    Body TEXT NOT NULL,
    DateCreated DATETIME(3) NOT NULL,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_FriendActivities_Item (ApplicationID, ActivityItemID, LeadingActorUserID, RelativeItemID)
);

CREATE TABLE IF NOT EXISTS spb_FriendActivityInbox (
    UserID INT NOT NULL,
    ActivityID INT NOT NULL,
    ApplicationID INT NOT NULL,
    PRIMARY KEY (UserID, ActivityID),
    KEY IX_spb_FriendActivityInbox_ActivityID (ActivityID)
);

-- The activity types of the applications (their keys are the ActivityItemKeys extensions of the
-- parts): photo (112) and share (261). Every type may be sent and received unless a setting says
-- otherwise.
INSERT IGNORE INTO spb_ActivityItems (ItemID, ItemKey, ApplicationID) VALUES
    (1, 'NewPhoto', 112),
    (2, 'NewPhotoComment', 112),
    (3, 'NewTagUserInPhoto', 112),
    (4, 'NewUserShareThread', 261),
    (5, 'NewShareComment', 261);

INSERT IGNORE INTO spb_ActivityItemNameRes (ItemID, LanguageCode, ItemName) VALUES
    (1, 'zh-CN', '上传照片'),
    (2, 'zh-CN', '评论照片'),
    (3, 'zh-CN', '在照片中圈人'),
    (4, 'zh-CN', '分享内容'),
    (5, 'zh-CN', '评论分享');

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_ActivityItems_GetAll $$
CREATE PROCEDURE spb_ActivityItems_GetAll()
BEGIN
    SELECT ItemID, ItemKey, ApplicationID FROM spb_ActivityItems ORDER BY ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_ActivityItemNameRes_Get $$
CREATE PROCEDURE spb_ActivityItemNameRes_Get(IN `@ItemID` INT)
BEGIN
    SELECT LanguageCode, ItemName FROM spb_ActivityItemNameRes WHERE ItemID = `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_ActivityItemSettingssInGlobal_GetAll $$
CREATE PROCEDURE spb_ActivityItemSettingssInGlobal_GetAll()
BEGIN
    SELECT ItemID, ItemKey, IsAllowReceiving, IsAllowSending FROM spb_ActivityItems ORDER BY ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_ActivityItemSettingsInGlobal_Update $$
CREATE PROCEDURE spb_ActivityItemSettingsInGlobal_Update(IN `@ItemID` INT, IN `@IsAllowReceiving` BOOLEAN, IN `@IsAllowSending` BOOLEAN)
BEGIN
    UPDATE spb_ActivityItems SET IsAllowReceiving = `@IsAllowReceiving`, IsAllowSending = `@IsAllowSending`
    WHERE ItemID = `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_ActivityItemSettingssInUser_Get $$
-- The member's own settings only; items he never set are not returned.
CREATE PROCEDURE spb_ActivityItemSettingssInUser_Get(IN `@UserID` INT)
BEGIN
    SELECT s.ItemID, i.ItemKey, s.IsAllowReceiving, s.IsAllowSending
    FROM spb_ActivityItemSettingsInUser s INNER JOIN spb_ActivityItems i ON i.ItemID = s.ItemID
    WHERE s.UserID = `@UserID` ORDER BY s.ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_ActivityItemSettingsInUser_Update $$
CREATE PROCEDURE spb_ActivityItemSettingsInUser_Update(IN `@UserID` INT, IN `@ItemID` INT,
    IN `@IsAllowReceiving` BOOLEAN, IN `@IsAllowSending` BOOLEAN)
BEGIN
    INSERT INTO spb_ActivityItemSettingsInUser (UserID, ItemID, IsAllowReceiving, IsAllowSending)
    VALUES (`@UserID`, `@ItemID`, `@IsAllowReceiving`, `@IsAllowSending`)
    ON DUPLICATE KEY UPDATE IsAllowReceiving = `@IsAllowReceiving`, IsAllowSending = `@IsAllowSending`;
END $$

DROP PROCEDURE IF EXISTS spb_ActivitySettingssInUser_Get $$
CREATE PROCEDURE spb_ActivitySettingssInUser_Get(IN `@UserID` INT)
BEGIN
    SELECT IgnoredFriendUsersForReceiveActivities, IgnoredClubsForReceiveClubActivities
    FROM spb_UserActivitySettings WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserActivitySettings_Update $$
CREATE PROCEDURE spb_UserActivitySettings_Update(IN `@UserID` INT,
    IN `@IgnoredFriendUsersForReceiveActivities` VARCHAR(2000), IN `@IgnoredClubsForReceiveClubActivities` VARCHAR(2000))
BEGIN
    INSERT INTO spb_UserActivitySettings (UserID, IgnoredFriendUsersForReceiveActivities, IgnoredClubsForReceiveClubActivities)
    VALUES (`@UserID`, IFNULL(`@IgnoredFriendUsersForReceiveActivities`, ''), IFNULL(`@IgnoredClubsForReceiveClubActivities`, ''))
    ON DUPLICATE KEY UPDATE IgnoredFriendUsersForReceiveActivities = VALUES(IgnoredFriendUsersForReceiveActivities),
        IgnoredClubsForReceiveClubActivities = VALUES(IgnoredClubsForReceiveClubActivities);
END $$

DROP PROCEDURE IF EXISTS spb_UserActivity_CreateDelete $$
-- @Action 0 creates the activity and returns its @ActivityID; 2 deletes it, from @UserID's feed
-- only when @UserID is given.
CREATE PROCEDURE spb_UserActivity_CreateDelete(INOUT `@ActivityID` INT, IN `@Action` INT, IN `@UserID` INT,
    IN `@ApplicationID` INT, IN `@ActivityItemID` INT, IN `@LeadingActorUserID` INT, IN `@LeadingActor` VARCHAR(64),
    IN `@RelativeItemID` INT, IN `@RelativeItemName` VARCHAR(512), IN `@Subject` VARCHAR(2000), IN `@Body` TEXT,
    IN `@IsPublic` BOOLEAN, IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_UserActivities (ApplicationID, ActivityItemID, LeadingActorUserID, LeadingActor, RelativeItemID,
            RelativeItemName, Subject, Body, IsPublic, DateCreated, PropertyNames, PropertyValues)
        VALUES (`@ApplicationID`, `@ActivityItemID`, `@LeadingActorUserID`, IFNULL(`@LeadingActor`, ''), IFNULL(`@RelativeItemID`, 0),
            IFNULL(`@RelativeItemName`, ''), IFNULL(`@Subject`, ''), IFNULL(`@Body`, ''), IFNULL(`@IsPublic`, 1), NOW(3),
            `@PropertyNames`, `@PropertyValues`);
        SET `@ActivityID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_UserActivities
        WHERE ActivityID = `@ActivityID` AND (`@UserID` IS NULL OR LeadingActorUserID = `@UserID`);
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserActivity_Get $$
CREATE PROCEDURE spb_UserActivity_Get(IN `@ActivityID` INT)
BEGIN
    SELECT * FROM spb_UserActivities WHERE ActivityID = `@ActivityID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserActivities_BatchDelete $$
-- Deletes the activities created @beforeDays days ago or earlier, of @userID or, when it is not
-- positive, of every member; returns how many.
CREATE PROCEDURE spb_UserActivities_BatchDelete(IN `@userID` INT, IN `@beforeDays` INT)
BEGIN
    DELETE FROM spb_UserActivities
    WHERE DateCreated <= NOW(3) - INTERVAL `@beforeDays` DAY AND (`@userID` <= 0 OR LeadingActorUserID = `@userID`);
    SELECT ROW_COUNT();
END $$

DROP PROCEDURE IF EXISTS spb_UserActivities_Delete $$
-- Deletes the activities about one item of an application from the feeds and from the friend
-- activities; inbox rows that pointed at them no longer join to anything.
CREATE PROCEDURE spb_UserActivities_Delete(IN `@applicationID` INT, IN `@relativeItemID` INT)
BEGIN
    DELETE FROM spb_UserActivities WHERE ApplicationID = `@applicationID` AND RelativeItemID = `@relativeItemID`;
    DELETE FROM spb_FriendActivities WHERE ApplicationID = `@applicationID` AND RelativeItemID = `@relativeItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_FriendActivity_Create $$
-- Creates the activity (@IsCreated 1) unless the same actor already sent the same kind of
-- activity about the same item (@IsCreated 0, @ActivityID that activity), so that friends are
-- not told twice.
CREATE PROCEDURE spb_FriendActivity_Create(OUT `@ActivityID` INT, OUT `@IsCreated` BOOLEAN,
    IN `@ApplicationID` INT, IN `@ActivityItemID` INT, IN `@LeadingActorUserID` INT, IN `@LeadingActor` VARCHAR(64),
    IN `@RelativeItemID` INT, IN `@RelativeItemName` VARCHAR(512), IN `@Subject` VARCHAR(2000), IN `@Body` TEXT,
    IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    SET `@ActivityID` = (SELECT MAX(ActivityID) FROM spb_FriendActivities
        WHERE ApplicationID = `@ApplicationID` AND ActivityItemID = `@ActivityItemID`
            AND LeadingActorUserID = `@LeadingActorUserID` AND RelativeItemID = IFNULL(`@RelativeItemID`, 0));
    IF `@ActivityID` IS NULL THEN
        INSERT INTO spb_FriendActivities (ApplicationID, ActivityItemID, LeadingActorUserID, LeadingActor, RelativeItemID,
            RelativeItemName, Subject, Body, DateCreated, PropertyNames, PropertyValues)
        VALUES (`@ApplicationID`, `@ActivityItemID`, `@LeadingActorUserID`, IFNULL(`@LeadingActor`, ''), IFNULL(`@RelativeItemID`, 0),
            IFNULL(`@RelativeItemName`, ''), IFNULL(`@Subject`, ''), IFNULL(`@Body`, ''), NOW(3), `@PropertyNames`, `@PropertyValues`);
        SET `@ActivityID` = LAST_INSERT_ID();
        SET `@IsCreated` = 1;
    ELSE
        SET `@IsCreated` = 0;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_FriendActivityInbox_Create $$
CREATE PROCEDURE spb_FriendActivityInbox_Create(IN `@ActivityID` INT, IN `@ApplicationID` INT, IN `@UserID` INT)
BEGIN
    INSERT IGNORE INTO spb_FriendActivityInbox (UserID, ActivityID, ApplicationID) VALUES (`@UserID`, `@ActivityID`, `@ApplicationID`);
END $$

DROP PROCEDURE IF EXISTS spb_FriendActivityInbox_Delete $$
CREATE PROCEDURE spb_FriendActivityInbox_Delete(IN `@UserID` INT, IN `@ActivityID` INT)
BEGIN
    DELETE FROM spb_FriendActivityInbox WHERE UserID = `@UserID` AND ActivityID = `@ActivityID`;
END $$

DROP PROCEDURE IF EXISTS spb_FriendActivity_Get $$
CREATE PROCEDURE spb_FriendActivity_Get(IN `@ActivityID` INT)
BEGIN
    SELECT * FROM spb_FriendActivities WHERE ActivityID = `@ActivityID`;
END $$

DROP PROCEDURE IF EXISTS spb_FriendActivities_BatchDelete $$
-- Takes the activities created @beforeDays days ago or earlier out of @userID's inbox or, when it
-- is not positive, out of every inbox, and deletes those that no inbox holds any more; returns the
-- number of inbox rows taken out.
CREATE PROCEDURE spb_FriendActivities_BatchDelete(IN `@userID` INT, IN `@beforeDays` INT)
BEGIN
    DECLARE deleted INT;
    DELETE i FROM spb_FriendActivityInbox i INNER JOIN spb_FriendActivities f ON f.ActivityID = i.ActivityID
    WHERE f.DateCreated <= NOW(3) - INTERVAL `@beforeDays` DAY AND (`@userID` <= 0 OR i.UserID = `@userID`);
    SET deleted = ROW_COUNT();
    DELETE f FROM spb_FriendActivities f
    WHERE f.DateCreated <= NOW(3) - INTERVAL `@beforeDays` DAY
        AND NOT EXISTS (SELECT 1 FROM spb_FriendActivityInbox i WHERE i.ActivityID = f.ActivityID);
    SELECT deleted;
END $$

DROP PROCEDURE IF EXISTS spb_FriendActivitiesByUser_Delete $$
-- Takes what @leadingActorUserID sent out of @userID's inbox; returns how many.
CREATE PROCEDURE spb_FriendActivitiesByUser_Delete(IN `@userID` INT, IN `@leadingActorUserID` INT)
BEGIN
    DELETE i FROM spb_FriendActivityInbox i INNER JOIN spb_FriendActivities f ON f.ActivityID = i.ActivityID
    WHERE i.UserID = `@userID` AND f.LeadingActorUserID = `@leadingActorUserID`;
    SELECT ROW_COUNT();
END $$

DROP PROCEDURE IF EXISTS spb_FriendActivitiesByActivityItemID_Delete $$
-- Takes the activities of one type out of @userID's inbox; returns how many.
CREATE PROCEDURE spb_FriendActivitiesByActivityItemID_Delete(IN `@userID` INT, IN `@activityItemID` INT)
BEGIN
    DELETE i FROM spb_FriendActivityInbox i INNER JOIN spb_FriendActivities f ON f.ActivityID = i.ActivityID
    WHERE i.UserID = `@userID` AND f.ActivityItemID = `@activityItemID`;
    SELECT ROW_COUNT();
END $$

DELIMITER ;
