-- Advertisements, advertising positions and the links between them, as AdvertisingDataProvider
-- (SqlAdvertisingDataProvider) reads and writes them. An advertisement of OwnerID 0 is the site's
-- own (a system advertisement); others belong to the owner of the space they are shown in.

CREATE TABLE IF NOT EXISTS spb_Advertisings (
    AdvertisingID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PresentAreaID INT NOT NULL,
    OwnerID INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_AdvertisingPositions (
    PositionCode VARCHAR(64) NOT NULL PRIMARY KEY,
    PresentAreaID INT NOT NULL,
    Width INT NOT NULL DEFAULT 100,
    Height INT NOT NULL DEFAULT 100,
    Description VARCHAR(512) NOT NULL DEFAULT '',
    Maximum INT NOT NULL DEFAULT 5,
    AllowSystem BOOLEAN NOT NULL DEFAULT 1,
    ImageUrl VARCHAR(256) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS spb_AdvertisingsInPositions (
    AdvertisingID INT NOT NULL,
    PositionCode VARCHAR(64) NOT NULL,
    PRIMARY KEY (AdvertisingID, PositionCode),
    KEY IX_spb_AdvertisingsInPositions_PositionCode (PositionCode)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Advertising_CreateUpdateDelete $$
-- @Action 0 create (sets @AdvertisingID), 1 update, 2 delete (with its links to positions).
CREATE PROCEDURE spb_Advertising_CreateUpdateDelete(IN `@Action` INT, INOUT `@AdvertisingID` INT,
    IN `@PresentAreaID` INT, IN `@OwnerID` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_Advertisings (PresentAreaID, OwnerID) VALUES (`@PresentAreaID`, `@OwnerID`);
        SET `@AdvertisingID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_Advertisings SET PresentAreaID = `@PresentAreaID`, OwnerID = `@OwnerID` WHERE AdvertisingID = `@AdvertisingID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_AdvertisingsInPositions WHERE AdvertisingID = `@AdvertisingID`;
        DELETE FROM spb_Advertisings WHERE AdvertisingID = `@AdvertisingID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_Advertising_Get $$
CREATE PROCEDURE spb_Advertising_Get(IN `@AdvertisingID` INT)
BEGIN
    SELECT * FROM spb_Advertisings WHERE AdvertisingID = `@AdvertisingID`;
END $$

DROP PROCEDURE IF EXISTS spb_Advertisings_GetByPositionCode $$
-- The advertisements of a position, oldest first: of @OwnerID (any owner when NULL), the system
-- ones (OwnerID 0) included only when @IncludeSystem is set.
CREATE PROCEDURE spb_Advertisings_GetByPositionCode(IN `@PositionCode` VARCHAR(64), IN `@OwnerID` INT, IN `@IncludeSystem` BOOLEAN)
BEGIN
    SELECT a.AdvertisingID FROM spb_Advertisings a
        JOIN spb_AdvertisingsInPositions l ON l.AdvertisingID = a.AdvertisingID
    WHERE l.PositionCode = `@PositionCode`
      AND (a.OwnerID <> 0 AND (`@OwnerID` IS NULL OR a.OwnerID = `@OwnerID`) OR a.OwnerID = 0 AND `@IncludeSystem`)
    ORDER BY a.AdvertisingID;
END $$

DROP PROCEDURE IF EXISTS spb_AdvertisingPositions_GetByAdvertisingID $$
CREATE PROCEDURE spb_AdvertisingPositions_GetByAdvertisingID(IN `@AdvertisingID` INT)
BEGIN
    SELECT p.*, (SELECT COUNT(*) FROM spb_AdvertisingsInPositions u WHERE u.PositionCode = p.PositionCode) AS UseredAdvertisings
    FROM spb_AdvertisingPositions p JOIN spb_AdvertisingsInPositions l ON l.PositionCode = p.PositionCode
    WHERE l.AdvertisingID = `@AdvertisingID`
    ORDER BY p.PositionCode;
END $$

DROP PROCEDURE IF EXISTS spb_AdvertisingsInPositions_Delete $$
CREATE PROCEDURE spb_AdvertisingsInPositions_Delete(IN `@AdvertisingID` INT)
BEGIN
    DELETE FROM spb_AdvertisingsInPositions WHERE AdvertisingID = `@AdvertisingID`;
END $$

DROP PROCEDURE IF EXISTS spb_AdvertisingsInPositions_Create $$
CREATE PROCEDURE spb_AdvertisingsInPositions_Create(IN `@AdvertisingID` INT, IN `@PositionCode` VARCHAR(64))
BEGIN
    INSERT IGNORE INTO spb_AdvertisingsInPositions (AdvertisingID, PositionCode) VALUES (`@AdvertisingID`, `@PositionCode`);
END $$

DROP PROCEDURE IF EXISTS spb_AdvertisingPosition_CreateUpdateDelete $$
-- @Action 0 create, 1 update, 2 delete (with its links to advertisements).
CREATE PROCEDURE spb_AdvertisingPosition_CreateUpdateDelete(IN `@Action` INT, IN `@PositionCode` VARCHAR(64),
    IN `@PresentAreaID` INT, IN `@Width` INT, IN `@Height` INT, IN `@Description` VARCHAR(512), IN `@Maximum` INT,
    IN `@AllowSystem` BOOLEAN, IN `@ImageUrl` VARCHAR(256))
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_AdvertisingPositions (PositionCode, PresentAreaID, Width, Height, Description, Maximum, AllowSystem, ImageUrl)
        VALUES (`@PositionCode`, `@PresentAreaID`, `@Width`, `@Height`, IFNULL(`@Description`, ''), `@Maximum`, `@AllowSystem`, IFNULL(`@ImageUrl`, ''));
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_AdvertisingPositions SET PresentAreaID = `@PresentAreaID`, Width = `@Width`, Height = `@Height`,
            Description = IFNULL(`@Description`, ''), Maximum = `@Maximum`, AllowSystem = `@AllowSystem`, ImageUrl = IFNULL(`@ImageUrl`, '')
        WHERE PositionCode = `@PositionCode`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_AdvertisingsInPositions WHERE PositionCode = `@PositionCode`;
        DELETE FROM spb_AdvertisingPositions WHERE PositionCode = `@PositionCode`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_AdvertisingPosition_Get $$
-- UseredAdvertisings: how many advertisements the position holds.
CREATE PROCEDURE spb_AdvertisingPosition_Get(IN `@PositionCode` VARCHAR(64))
BEGIN
    SELECT p.*, (SELECT COUNT(*) FROM spb_AdvertisingsInPositions u WHERE u.PositionCode = p.PositionCode) AS UseredAdvertisings
    FROM spb_AdvertisingPositions p WHERE p.PositionCode = `@PositionCode`;
END $$

DROP PROCEDURE IF EXISTS spb_AdvertisingPositions_GetCodes $$
-- A NULL @PresentAreaID or @AllowSystem does not filter.
CREATE PROCEDURE spb_AdvertisingPositions_GetCodes(IN `@PresentAreaID` INT, IN `@AllowSystem` BOOLEAN)
BEGIN
    SELECT PositionCode FROM spb_AdvertisingPositions
    WHERE (`@PresentAreaID` IS NULL OR PresentAreaID = `@PresentAreaID`) AND (`@AllowSystem` IS NULL OR AllowSystem = `@AllowSystem`)
    ORDER BY PositionCode;
END $$

DELIMITER ;
