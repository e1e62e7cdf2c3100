-- Members' points, as Points (PointDataProvider, SqlPointDataProvider) reads and writes them.
-- spb_UserPointItemRoles: the points rule of each action (the item keys that parts hand out);
-- parts ship the rows of their own keys. spb_UserPointRecords: each change of a member's points.

CREATE TABLE IF NOT EXISTS spb_UserPointItemRoles (
    ItemKey VARCHAR(64) NOT NULL PRIMARY KEY,
    ItemName VARCHAR(256) NOT NULL DEFAULT '',
    Points INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_UserPointRecords (
    RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    ItemName VARCHAR(256) NOT NULL DEFAULT '',
    Description VARCHAR(512) NOT NULL DEFAULT '',
    Points INT NOT NULL DEFAULT 0,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    KEY IX_spb_UserPointRecords_UserID (UserID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_UserPointItemRoles_GetAll $$
CREATE PROCEDURE spb_UserPointItemRoles_GetAll()
BEGIN
    SELECT ItemKey, ItemName, Points FROM spb_UserPointItemRoles;
END $$

DROP PROCEDURE IF EXISTS spb_UserPointRecord_Create $$
CREATE PROCEDURE spb_UserPointRecord_Create(IN `@UserID` INT, IN `@ItemName` VARCHAR(256), IN `@Description` VARCHAR(512), IN `@Points` INT)
BEGIN
    INSERT INTO spb_UserPointRecords (UserID, ItemName, Description, Points)
    VALUES (`@UserID`, IFNULL(`@ItemName`, ''), IFNULL(`@Description`, ''), `@Points`);
END $$

DELIMITER ;
