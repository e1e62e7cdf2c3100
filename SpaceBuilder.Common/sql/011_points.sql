-- The site's own points records, as PointDataProvider (SqlPointDataProvider) writes them.
-- spb_SystemTradePointRecords: each change of the points the site itself holds from trades with
-- users (positive: the site receives them); the site's balance is their sum.

CREATE TABLE IF NOT EXISTS spb_SystemTradePointRecords (
    RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    TradePoints INT NOT NULL,
    ItemName VARCHAR(256) NOT NULL DEFAULT '',
    Description VARCHAR(512) NOT NULL DEFAULT '',
    DateCreated DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_SystemTradePointRecord_Create $$
CREATE PROCEDURE spb_SystemTradePointRecord_Create(IN `@TradePoints` INT, IN `@ItemName` VARCHAR(256), IN `@Description` VARCHAR(512))
BEGIN
    INSERT INTO spb_SystemTradePointRecords (TradePoints, ItemName, Description)
    VALUES (`@TradePoints`, IFNULL(`@ItemName`, ''), IFNULL(`@Description`, ''));
END $$

DELIMITER ;
