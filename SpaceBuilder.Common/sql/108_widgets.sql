-- The widget instances that owners place in the zones of their pages, as ThemeDataProvider
-- (SqlThemeDataProvider) reads and writes them. The zones and the pages they belong to are
-- declared in the themes' files (~/Themes/*/Theme.config), so the procedures that work on a whole
-- page take its zones' IDs as a comma-separated list (@ZoneIDs). Each instance keeps its own copy
-- of its widget's XML. The instances of owner 0 on a page are the page's defaults, which members
-- get when their page is initialized or restored.

CREATE TABLE IF NOT EXISTS spb_WidgetInstances (
    InstanceID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OwnerID INT NOT NULL,
    WidgetID VARCHAR(64) NOT NULL,
    ZoneID INT NOT NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    WidgetXml TEXT NOT NULL,
    KEY IX_spb_WidgetInstances_OwnerID_ZoneID (OwnerID, ZoneID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_WidgetInstance_Insert $$
-- Puts the instance at @DisplayOrder in its zone, moving the owner's instances from there on down.
CREATE PROCEDURE spb_WidgetInstance_Insert(OUT `@InstanceID` INT, IN `@OwnerID` INT, IN `@WidgetID` VARCHAR(64),
    IN `@ZoneID` INT, IN `@DisplayOrder` INT, IN `@WidgetXml` TEXT)
BEGIN
    UPDATE spb_WidgetInstances SET DisplayOrder = DisplayOrder + 1
    WHERE OwnerID = `@OwnerID` AND ZoneID = `@ZoneID` AND DisplayOrder >= `@DisplayOrder`;
    INSERT INTO spb_WidgetInstances (OwnerID, WidgetID, ZoneID, DisplayOrder, WidgetXml)
    VALUES (`@OwnerID`, `@WidgetID`, `@ZoneID`, `@DisplayOrder`, `@WidgetXml`);
    SET `@InstanceID` = LAST_INSERT_ID();
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstance_Update $$
CREATE PROCEDURE spb_WidgetInstance_Update(IN `@InstanceID` INT, IN `@DisplayOrder` INT, IN `@WidgetXml` TEXT)
BEGIN
    UPDATE spb_WidgetInstances SET DisplayOrder = `@DisplayOrder`, WidgetXml = `@WidgetXml` WHERE InstanceID = `@InstanceID`;
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstance_Delete $$
CREATE PROCEDURE spb_WidgetInstance_Delete(IN `@InstanceID` INT)
BEGIN
    DELETE FROM spb_WidgetInstances WHERE InstanceID = `@InstanceID`;
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstance_Get $$
CREATE PROCEDURE spb_WidgetInstance_Get(IN `@InstanceID` INT)
BEGIN
    SELECT * FROM spb_WidgetInstances WHERE InstanceID = `@InstanceID`;
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstances_GetByZoneID $$
CREATE PROCEDURE spb_WidgetInstances_GetByZoneID(IN `@OwnerID` INT, IN `@ZoneID` INT)
BEGIN
    SELECT * FROM spb_WidgetInstances WHERE OwnerID = `@OwnerID` AND ZoneID = `@ZoneID` ORDER BY DisplayOrder, InstanceID;
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstance_Move $$
-- Moves the instance into @ToZoneID, at the place of @ToBeforeInstanceID (which moves down with
-- the instances after it), or to the top of the zone when that instance is not in the zone.
CREATE PROCEDURE spb_WidgetInstance_Move(IN `@InstanceID` INT, IN `@ToZoneID` INT, IN `@ToBeforeInstanceID` INT)
BEGIN
    DECLARE instanceOwnerID INT;
    DECLARE toDisplayOrder INT;
    SET instanceOwnerID = (SELECT OwnerID FROM spb_WidgetInstances WHERE InstanceID = `@InstanceID`);
    SET toDisplayOrder = IFNULL((SELECT DisplayOrder FROM spb_WidgetInstances
        WHERE InstanceID = `@ToBeforeInstanceID` AND OwnerID = instanceOwnerID AND ZoneID = `@ToZoneID`),
        (SELECT IFNULL(MIN(DisplayOrder), 1) FROM spb_WidgetInstances WHERE OwnerID = instanceOwnerID AND ZoneID = `@ToZoneID`));
    UPDATE spb_WidgetInstances SET DisplayOrder = DisplayOrder + 1
    WHERE OwnerID = instanceOwnerID AND ZoneID = `@ToZoneID` AND DisplayOrder >= toDisplayOrder AND InstanceID <> `@InstanceID`;
    UPDATE spb_WidgetInstances SET ZoneID = `@ToZoneID`, DisplayOrder = toDisplayOrder WHERE InstanceID = `@InstanceID`;
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstances_Initialize $$
-- Gives the owner the defaults of the page's zones, unless he has instances there already.
CREATE PROCEDURE spb_WidgetInstances_Initialize(IN `@OwnerID` INT, IN `@ZoneIDs` VARCHAR(1024))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM spb_WidgetInstances WHERE OwnerID = `@OwnerID` AND FIND_IN_SET(ZoneID, `@ZoneIDs`)) THEN
        INSERT INTO spb_WidgetInstances (OwnerID, WidgetID, ZoneID, DisplayOrder, WidgetXml)
        SELECT `@OwnerID`, WidgetID, ZoneID, DisplayOrder, WidgetXml FROM spb_WidgetInstances
        WHERE OwnerID = 0 AND FIND_IN_SET(ZoneID, `@ZoneIDs`)
        ORDER BY InstanceID;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstances_Restore $$
-- Replaces the owner's instances in the page's zones with the defaults.
CREATE PROCEDURE spb_WidgetInstances_Restore(IN `@OwnerID` INT, IN `@ZoneIDs` VARCHAR(1024))
BEGIN
    DELETE FROM spb_WidgetInstances WHERE OwnerID = `@OwnerID` AND FIND_IN_SET(ZoneID, `@ZoneIDs`);
    CALL spb_WidgetInstances_Initialize(`@OwnerID`, `@ZoneIDs`);
END $$

DROP PROCEDURE IF EXISTS spb_WidgetInstances_GetUsedWidgetIDs $$
-- Each widget the owner uses in the page's zones, with the number of its instances there.
CREATE PROCEDURE spb_WidgetInstances_GetUsedWidgetIDs(IN `@OwnerID` INT, IN `@ZoneIDs` VARCHAR(1024))
BEGIN
    SELECT WidgetID, COUNT(*) AS InstanceCount FROM spb_WidgetInstances
    WHERE OwnerID = `@OwnerID` AND FIND_IN_SET(ZoneID, `@ZoneIDs`)
    GROUP BY WidgetID;
END $$

DELIMITER ;
