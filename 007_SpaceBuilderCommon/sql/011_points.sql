-- Points records, as PointDataProvider (SqlPointDataProvider) writes them.
-- spb_SystemTradePointRecords: each change of the points the site itself holds from trades with
-- users (positive: the site receives them); the site's balance is their sum.
-- spb_UserPointItemRoles: the points each action (a UserPointItemKeys key) earns or costs; an
-- action without a row gives none. spb_UserPointRecords: each change of a member's points; his
-- points are their sum.

CREATE TABLE IF NOT EXISTS spb_SystemTradePointRecords (
    RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TradePoints INT NOT NULL,
    ItemName VARCHAR(256) NOT NULL DEFAULT '',
    Description VARCHAR(512) NOT NULL DEFAULT '',
    DateCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS spb_UserPointItemRoles (
    ItemKey VARCHAR(64) NOT NULL PRIMARY KEY,
    ItemName VARCHAR(256) NOT NULL DEFAULT '',
    Points INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_UserPointRecords (
    RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    ItemKey VARCHAR(64) NOT NULL DEFAULT '',
    PointItemName VARCHAR(256) NOT NULL DEFAULT '',
    Description VARCHAR(512) NOT NULL DEFAULT '',
    Points INT NOT NULL DEFAULT 0,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    KEY IX_spb_UserPointRecords_UserID (UserID)
);

-- The photo application's actions.
INSERT IGNORE INTO spb_UserPointItemRoles (ItemKey, ItemName, Points) VALUES
    ('RatePhotoThread', 'PointItem_RatePhotoThread', 1),
    ('RecommendedPhotoThread', 'PointItem_RecommendedPhotoThread', 10);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_SystemTradePointRecord_Create $$
CREATE PROCEDURE spb_SystemTradePointRecord_Create(IN `@TradePoints` INT, IN `@ItemName` VARCHAR(256), IN `@Description` VARCHAR(512))
BEGIN
    INSERT INTO spb_SystemTradePointRecords (TradePoints, ItemName, Description)
    VALUES (`@TradePoints`, IFNULL(`@ItemName`, ''), IFNULL(`@Description`, ''));
END $$

DROP PROCEDURE IF EXISTS spb_UserPointItemRole_Get $$
CREATE PROCEDURE spb_UserPointItemRole_Get(IN `@ItemKey` VARCHAR(64))
BEGIN
    SELECT ItemKey, ItemName, Points FROM spb_UserPointItemRoles WHERE ItemKey = `@ItemKey`;
END $$

DROP PROCEDURE IF EXISTS spb_UserPointRecord_Create $$
CREATE PROCEDURE spb_UserPointRecord_Create(IN `@UserID` INT, IN `@ItemKey` VARCHAR(64), IN `@PointItemName` VARCHAR(256),
    IN `@Description` VARCHAR(512), IN `@Points` INT, OUT `@RecordID` INT)
BEGIN
    INSERT INTO spb_UserPointRecords (UserID, ItemKey, PointItemName, Description, Points)
    VALUES (`@UserID`, IFNULL(`@ItemKey`, ''), IFNULL(`@PointItemName`, ''), IFNULL(`@Description`, ''), `@Points`);
    SET `@RecordID` = LAST_INSERT_ID();
END $$

DELIMITER ;
