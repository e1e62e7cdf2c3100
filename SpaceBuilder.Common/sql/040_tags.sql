-- Tags, as ApplicationTagDataProvider (SqlApplicationTagDataProvider) and UserTagDataProvider
-- (SqlUserTagDataProvider) read and write them. Each kind of tagged item has tables of its own,
-- which the part that owns the items creates; the procedures get their names as parameters.
--
-- Application tags, for prefix p and keyword k:
--   p_kTags (TagName VARCHAR(64) PRIMARY KEY, UserID INT, Author VARCHAR(64), OwnerID INT,
--            ItemCount INT DEFAULT 0, LastModified DATETIME(3))
--   p_ItemsInkTags (ItemID INT, TagName VARCHAR(64), PRIMARY KEY (ItemID, TagName))
-- Members' tags and the site's tags they add up to, for prefix p and key k:
--   p_kUserTags (UserID INT, TagName VARCHAR(64), DateCreated DATETIME(3), PRIMARY KEY (UserID, TagName))
--   p_kSiteTags (TagName VARCHAR(64) PRIMARY KEY, ItemCount INT DEFAULT 0, UserCount INT DEFAULT 0,
--                LastModified DATETIME(3))
--   p_ksInUserTags (ItemID INT, TagName VARCHAR(64), PRIMARY KEY (ItemID, TagName))
-- A tag's ItemCount is the number of items that carry it, a site tag's UserCount the number of
-- members who have it among their tags.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_ApplicationTag_CreateUpdateDelete $$
-- @Action 0 creates the tag unless it exists and returns 1 when it did; 2 deletes the tag and
-- takes it off its items.
CREATE PROCEDURE spb_ApplicationTag_CreateUpdateDelete(IN `@TagsTableName` VARCHAR(64), IN `@ItemInTagsTableName` VARCHAR(64),
    IN `@Action` INT, IN `@TagName` VARCHAR(64), IN `@UserID` INT, IN `@Author` VARCHAR(64), IN `@OwnerID` INT)
BEGIN
    IF `@Action` = 0 THEN
        EXECUTE IMMEDIATE CONCAT('INSERT IGNORE INTO `', `@TagsTableName`,
            '` (TagName, UserID, Author, OwnerID, ItemCount, LastModified) VALUES (?, ?, ?, ?, 0, NOW(3))')
            USING `@TagName`, IFNULL(`@UserID`, 0), IFNULL(`@Author`, ''), IFNULL(`@OwnerID`, 0);
        SELECT ROW_COUNT();
    ELSEIF `@Action` = 2 THEN
        EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@ItemInTagsTableName`, '` WHERE TagName = ?') USING `@TagName`;
        EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@TagsTableName`, '` WHERE TagName = ?') USING `@TagName`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_ApplicationTag_GetByTagName $$
CREATE PROCEDURE spb_ApplicationTag_GetByTagName(IN `@TagsTableName` VARCHAR(64), IN `@TagName` VARCHAR(64))
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT * FROM `', `@TagsTableName`, '` WHERE TagName = ?') USING `@TagName`;
END $$

DROP PROCEDURE IF EXISTS spb_ApplicationTags_GetByItemID $$
CREATE PROCEDURE spb_ApplicationTags_GetByItemID(IN `@ItemInTagsTableName` VARCHAR(64), IN `@ItemID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT TagName FROM `', `@ItemInTagsTableName`, '` WHERE ItemID = ? ORDER BY TagName') USING `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_ItemsInApplicationTags_GetByTagName $$
-- The newest @MaxRecords items that carry the tag.
CREATE PROCEDURE spb_ItemsInApplicationTags_GetByTagName(IN `@TagsTableName` VARCHAR(64), IN `@ItemInTagsTableName` VARCHAR(64),
    IN `@TagName` VARCHAR(64), IN `@MaxRecords` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT i.ItemID FROM `', `@ItemInTagsTableName`, '` i INNER JOIN `', `@TagsTableName`,
        '` t ON t.TagName = i.TagName WHERE i.TagName = ? ORDER BY i.ItemID DESC LIMIT ?') USING `@TagName`, `@MaxRecords`;
END $$

DROP PROCEDURE IF EXISTS spb_ItemsInApplicationTags_Delete $$
-- Takes every tag off the item.
CREATE PROCEDURE spb_ItemsInApplicationTags_Delete(IN `@ItemID` INT, IN `@TagsTableName` VARCHAR(64), IN `@ItemInTagsTableName` VARCHAR(64))
BEGIN
    EXECUTE IMMEDIATE CONCAT('UPDATE `', `@TagsTableName`, '` SET ItemCount = GREATEST(ItemCount - 1, 0) WHERE TagName IN (SELECT TagName FROM `',
        `@ItemInTagsTableName`, '` WHERE ItemID = ?)') USING `@ItemID`;
    EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@ItemInTagsTableName`, '` WHERE ItemID = ?') USING `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_ItemsInApplicationTags_Update $$
-- Puts the tag on the item; a tag not created yet is created without an author or owner.
CREATE PROCEDURE spb_ItemsInApplicationTags_Update(IN `@ItemID` INT, IN `@TagsTableName` VARCHAR(64), IN `@ItemInTagsTableName` VARCHAR(64),
    IN `@TagName` VARCHAR(64))
BEGIN
    EXECUTE IMMEDIATE CONCAT('INSERT IGNORE INTO `', `@ItemInTagsTableName`, '` (ItemID, TagName) VALUES (?, ?)') USING `@ItemID`, `@TagName`;
    IF ROW_COUNT() > 0 THEN
        EXECUTE IMMEDIATE CONCAT('INSERT INTO `', `@TagsTableName`,
            '` (TagName, UserID, Author, OwnerID, ItemCount, LastModified) VALUES (?, 0, '''', 0, 1, NOW(3)) ',
            'ON DUPLICATE KEY UPDATE ItemCount = ItemCount + 1, LastModified = NOW(3)') USING `@TagName`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserTag_CreateUpdateDelete $$
-- @Action 0 adds the tag to @UserID's tags unless he has it and returns 1 when it did, counting
-- him among the site tag's users; 2 takes the tag out of every member's tags.
CREATE PROCEDURE spb_UserTag_CreateUpdateDelete(IN `@UserTagsTableName` VARCHAR(64), IN `@SiteTagsTableName` VARCHAR(64),
    IN `@InUserTagsTableName` VARCHAR(64), IN `@Action` INT, IN `@UserID` INT, IN `@TagName` VARCHAR(64))
BEGIN
    DECLARE created INT;
    IF `@Action` = 0 THEN
        EXECUTE IMMEDIATE CONCAT('INSERT IGNORE INTO `', `@UserTagsTableName`, '` (UserID, TagName, DateCreated) VALUES (?, ?, NOW(3))')
            USING `@UserID`, `@TagName`;
        SET created = ROW_COUNT();
        IF created > 0 THEN
            EXECUTE IMMEDIATE CONCAT('INSERT INTO `', `@SiteTagsTableName`,
                '` (TagName, ItemCount, UserCount, LastModified) VALUES (?, 0, 1, NOW(3)) ',
                'ON DUPLICATE KEY UPDATE UserCount = UserCount + 1, LastModified = NOW(3)') USING `@TagName`;
        END IF;
        SELECT created;
    ELSEIF `@Action` = 2 THEN
        EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@UserTagsTableName`, '` WHERE TagName = ?') USING `@TagName`;
        EXECUTE IMMEDIATE CONCAT('UPDATE `', `@SiteTagsTableName`, '` SET UserCount = 0 WHERE TagName = ?') USING `@TagName`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserTags_GetByUserID $$
-- A member's tags in the order he added them (@SiteTagsTableName is not needed for that).
CREATE PROCEDURE spb_UserTags_GetByUserID(IN `@UserTagsTableName` VARCHAR(64), IN `@SiteTagsTableName` VARCHAR(64), IN `@UserID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT UserID, TagName, DateCreated FROM `', `@UserTagsTableName`,
        '` WHERE UserID = ? ORDER BY DateCreated, TagName') USING `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserTags_GetByItemID $$
CREATE PROCEDURE spb_UserTags_GetByItemID(IN `@InUserTagsTableName` VARCHAR(64), IN `@ItemID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT TagName FROM `', `@InUserTagsTableName`, '` WHERE ItemID = ? ORDER BY TagName') USING `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_ItemsInUserTag_Delete $$
-- Takes every tag off the item.
CREATE PROCEDURE spb_ItemsInUserTag_Delete(IN `@UserTagsTableName` VARCHAR(64), IN `@SiteTagsTableName` VARCHAR(64),
    IN `@InUserTagsTableName` VARCHAR(64), IN `@ItemID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('UPDATE `', `@SiteTagsTableName`, '` SET ItemCount = GREATEST(ItemCount - 1, 0) WHERE TagName IN (SELECT TagName FROM `',
        `@InUserTagsTableName`, '` WHERE ItemID = ?)') USING `@ItemID`;
    EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@InUserTagsTableName`, '` WHERE ItemID = ?') USING `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_ItemsInUserTag_Update $$
-- Puts the tag on the item and counts the item in the site tag.
CREATE PROCEDURE spb_ItemsInUserTag_Update(IN `@UserTagsTableName` VARCHAR(64), IN `@SiteTagsTableName` VARCHAR(64),
    IN `@InUserTagsTableName` VARCHAR(64), IN `@ItemID` INT, IN `@TagName` VARCHAR(64))
BEGIN
    EXECUTE IMMEDIATE CONCAT('INSERT IGNORE INTO `', `@InUserTagsTableName`, '` (ItemID, TagName) VALUES (?, ?)') USING `@ItemID`, `@TagName`;
    IF ROW_COUNT() > 0 THEN
        EXECUTE IMMEDIATE CONCAT('INSERT INTO `', `@SiteTagsTableName`,
            '` (TagName, ItemCount, UserCount, LastModified) VALUES (?, 1, 0, NOW(3)) ',
            'ON DUPLICATE KEY UPDATE ItemCount = ItemCount + 1, LastModified = NOW(3)') USING `@TagName`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_SiteTag_Delete $$
-- Deletes the site tag, the members' tags of that name and the tag on every item.
CREATE PROCEDURE spb_SiteTag_Delete(IN `@UserTagsTableName` VARCHAR(64), IN `@SiteTagsTableName` VARCHAR(64),
    IN `@InUserTagsTableName` VARCHAR(64), IN `@TagName` VARCHAR(64))
BEGIN
    EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@InUserTagsTableName`, '` WHERE TagName = ?') USING `@TagName`;
    EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@UserTagsTableName`, '` WHERE TagName = ?') USING `@TagName`;
    EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@SiteTagsTableName`, '` WHERE TagName = ?') USING `@TagName`;
END $$

DELIMITER ;
