-- Areas, schools, job sorts and the areas of IP address ranges, as ServiceDataProvider
-- (SqlServiceDataProvider) keeps them.
-- spb_Areas: a tree of areas by code; a top area has ParentCode '' and Depth 0, an area below has
-- its parent's Depth + 1; ChildCount is the number of areas directly below. spb_AreaNameRes: an
-- area's name per language.
-- spb_Schools: the schools of each area. spb_JobSorts and spb_JobSortNameRes: the kinds of job by
-- key, with their names per language. spb_IPAreas: the area of each range of IP addresses (IPv4
-- addresses as numbers).

CREATE TABLE IF NOT EXISTS spb_Areas (
    AreaCode VARCHAR(16) NOT NULL PRIMARY KEY,
    ParentCode VARCHAR(16) NOT NULL DEFAULT '',
    Name VARCHAR(128) NOT NULL DEFAULT '',
    PostCode VARCHAR(16) NOT NULL DEFAULT '',
    DisplayOrder INT NOT NULL DEFAULT 0,
    Depth INT NOT NULL DEFAULT 0,
    ChildCount INT NOT NULL DEFAULT 0,
    KEY IX_spb_Areas_ParentCode (ParentCode)
);

CREATE TABLE IF NOT EXISTS spb_AreaNameRes (
    AreaCode VARCHAR(16) NOT NULL,
    LanguageCode VARCHAR(16) NOT NULL,
    Name VARCHAR(256) NOT NULL DEFAULT '',
    PRIMARY KEY (AreaCode, LanguageCode)
);

CREATE TABLE IF NOT EXISTS spb_Schools (
    SchoolID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    SchoolName VARCHAR(128) NOT NULL DEFAULT '',
    SchoolType INT NOT NULL DEFAULT 0,
    AreaCode VARCHAR(16) NOT NULL DEFAULT '',
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_spb_Schools_AreaCode (AreaCode)
);

CREATE TABLE IF NOT EXISTS spb_JobSorts (
    JobSortKey VARCHAR(32) NOT NULL PRIMARY KEY,
    Name VARCHAR(128) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS spb_JobSortNameRes (
    JobSortKey VARCHAR(32) NOT NULL,
    LanguageCode VARCHAR(16) NOT NULL,
    Name VARCHAR(256) NOT NULL DEFAULT '',
    PRIMARY KEY (JobSortKey, LanguageCode)
);

CREATE TABLE IF NOT EXISTS spb_IPAreas (
    StartIP BIGINT NOT NULL,
    EndIP BIGINT NOT NULL,
    AreaCode VARCHAR(16) NOT NULL,
    KEY IX_spb_IPAreas_StartIP (StartIP)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Area_CreateUpdate $$
-- @Action 0 creates the area below @ParentCode ('' for a top area), 1 updates it; a changed parent
-- moves it from the old parent's ChildCount to the new one's (UpdateDepth shifts the depths).
-- Returns the area as stored.
CREATE PROCEDURE spb_Area_CreateUpdate(IN `@Action` INT, IN `@AreaCode` VARCHAR(16), IN `@ParentCode` VARCHAR(16),
    IN `@Name` VARCHAR(128), IN `@PostCode` VARCHAR(16), IN `@DisplayOrder` INT)
BEGIN
    DECLARE newParent VARCHAR(16) DEFAULT IFNULL(`@ParentCode`, '');
    DECLARE oldParent VARCHAR(16) DEFAULT (SELECT ParentCode FROM spb_Areas WHERE AreaCode = `@AreaCode`);
    DECLARE newDepth INT DEFAULT IFNULL((SELECT Depth + 1 FROM spb_Areas WHERE AreaCode = newParent), 0);
    IF `@Action` = 0 THEN
        INSERT INTO spb_Areas (AreaCode, ParentCode, Name, PostCode, DisplayOrder, Depth)
        VALUES (`@AreaCode`, newParent, IFNULL(`@Name`, ''), IFNULL(`@PostCode`, ''), `@DisplayOrder`, newDepth);
        UPDATE spb_Areas SET ChildCount = ChildCount + 1 WHERE AreaCode = newParent;
    ELSE
        UPDATE spb_Areas SET ParentCode = newParent, Name = IFNULL(`@Name`, ''), PostCode = IFNULL(`@PostCode`, ''),
            DisplayOrder = `@DisplayOrder`
        WHERE AreaCode = `@AreaCode`;
        IF oldParent <> newParent THEN
            UPDATE spb_Areas SET ChildCount = ChildCount - 1 WHERE AreaCode = oldParent;
            UPDATE spb_Areas SET ChildCount = ChildCount + 1 WHERE AreaCode = newParent;
        END IF;
    END IF;
    SELECT * FROM spb_Areas WHERE AreaCode = `@AreaCode`;
END $$

DROP PROCEDURE IF EXISTS spb_Area_UpdateDepth $$
-- Adds @DifferenceDepth to the depth of the area and of every area below it.
CREATE PROCEDURE spb_Area_UpdateDepth(IN `@AreaCode` VARCHAR(16), IN `@DifferenceDepth` INT)
BEGIN
    UPDATE spb_Areas SET Depth = Depth + `@DifferenceDepth`
    WHERE AreaCode IN (WITH RECURSIVE subtree AS (
            SELECT AreaCode FROM spb_Areas WHERE AreaCode = `@AreaCode`
            UNION ALL SELECT a.AreaCode FROM spb_Areas a JOIN subtree s ON a.ParentCode = s.AreaCode)
        SELECT AreaCode FROM subtree);
END $$

DROP PROCEDURE IF EXISTS spb_Area_Delete $$
-- Deletes the area and every area below it with their names, and counts it off its parent.
CREATE PROCEDURE spb_Area_Delete(IN `@AreaCode` VARCHAR(16))
BEGIN
    DECLARE oldParent VARCHAR(16) DEFAULT (SELECT ParentCode FROM spb_Areas WHERE AreaCode = `@AreaCode`);
    CREATE OR REPLACE TEMPORARY TABLE spb_DeletedAreas (AreaCode VARCHAR(16) NOT NULL PRIMARY KEY);
    INSERT INTO spb_DeletedAreas
    WITH RECURSIVE subtree AS (
        SELECT AreaCode FROM spb_Areas WHERE AreaCode = `@AreaCode`
        UNION ALL SELECT a.AreaCode FROM spb_Areas a JOIN subtree s ON a.ParentCode = s.AreaCode)
    SELECT AreaCode FROM subtree;
    DELETE FROM spb_AreaNameRes WHERE AreaCode IN (SELECT AreaCode FROM spb_DeletedAreas);
    DELETE FROM spb_Areas WHERE AreaCode IN (SELECT AreaCode FROM spb_DeletedAreas);
    UPDATE spb_Areas SET ChildCount = ChildCount - 1 WHERE AreaCode = oldParent;
    DROP TEMPORARY TABLE spb_DeletedAreas;
END $$

DROP PROCEDURE IF EXISTS spb_Areas_GetAll $$
-- Every area in display order, and the greatest depth.
CREATE PROCEDURE spb_Areas_GetAll(OUT `@MaxDepth` INT)
BEGIN
    SET `@MaxDepth` = (SELECT MAX(Depth) FROM spb_Areas);
    SELECT * FROM spb_Areas ORDER BY DisplayOrder, AreaCode;
END $$

DROP PROCEDURE IF EXISTS spb_AreaNameRes_Get $$
CREATE PROCEDURE spb_AreaNameRes_Get(IN `@AreaCode` VARCHAR(16))
BEGIN
    SELECT LanguageCode, Name FROM spb_AreaNameRes WHERE AreaCode = `@AreaCode`;
END $$

DROP PROCEDURE IF EXISTS spb_AreaNameRes_Update $$
-- Stores the area's name in one language, replacing the one it had.
CREATE PROCEDURE spb_AreaNameRes_Update(IN `@AreaCode` VARCHAR(16), IN `@LanguageCode` VARCHAR(16), IN `@Name` VARCHAR(256))
BEGIN
    INSERT INTO spb_AreaNameRes (AreaCode, LanguageCode, Name) VALUES (`@AreaCode`, `@LanguageCode`, IFNULL(`@Name`, ''))
    ON DUPLICATE KEY UPDATE Name = IFNULL(`@Name`, '');
END $$

DROP PROCEDURE IF EXISTS spb_Area_GetAreaCodeByIP $$
-- The code of the area whose range holds the address; no row when none does.
CREATE PROCEDURE spb_Area_GetAreaCodeByIP(IN `@IP` BIGINT)
BEGIN
    SELECT AreaCode FROM spb_IPAreas WHERE StartIP <= `@IP` AND EndIP >= `@IP` ORDER BY StartIP DESC LIMIT 1;
END $$

DROP PROCEDURE IF EXISTS spb_School_CreateUpdate $$
-- @Action 0 creates the school, 1 updates the school @SchoolID; returns the school as stored, with
-- the name of its area as AreaName.
CREATE PROCEDURE spb_School_CreateUpdate(IN `@Action` INT, IN `@SchoolID` INT, IN `@SchoolName` VARCHAR(128),
    IN `@SchoolType` INT, IN `@AreaCode` VARCHAR(16), IN `@DisplayOrder` INT)
BEGIN
    DECLARE id INT DEFAULT `@SchoolID`;
    IF `@Action` = 0 THEN
        INSERT INTO spb_Schools (SchoolName, SchoolType, AreaCode, DisplayOrder)
        VALUES (IFNULL(`@SchoolName`, ''), `@SchoolType`, IFNULL(`@AreaCode`, ''), `@DisplayOrder`);
        SET id = LAST_INSERT_ID();
    ELSE
        UPDATE spb_Schools SET SchoolName = IFNULL(`@SchoolName`, ''), SchoolType = `@SchoolType`,
            AreaCode = IFNULL(`@AreaCode`, ''), DisplayOrder = `@DisplayOrder`
        WHERE SchoolID = id;
    END IF;
    CALL spb_School_Get(id);
END $$

DROP PROCEDURE IF EXISTS spb_School_Get $$
CREATE PROCEDURE spb_School_Get(IN `@SchoolID` INT)
BEGIN
    SELECT s.*, IFNULL(a.Name, '') AS AreaName
    FROM spb_Schools s LEFT JOIN spb_Areas a ON a.AreaCode = s.AreaCode
    WHERE s.SchoolID = `@SchoolID`;
END $$

DROP PROCEDURE IF EXISTS spb_School_Delete $$
CREATE PROCEDURE spb_School_Delete(IN `@SchoolID` INT)
BEGIN
    DELETE FROM spb_Schools WHERE SchoolID = `@SchoolID`;
END $$

DROP PROCEDURE IF EXISTS spb_Schools_GetIDs $$
-- The schools of the area (of every area when NULL) and of the type (of every type when NULL), in
-- display order.
CREATE PROCEDURE spb_Schools_GetIDs(IN `@AreaCode` VARCHAR(16), IN `@SchoolType` INT)
BEGIN
    SELECT SchoolID FROM spb_Schools
    WHERE (`@AreaCode` IS NULL OR AreaCode = `@AreaCode`) AND (`@SchoolType` IS NULL OR SchoolType = `@SchoolType`)
    ORDER BY DisplayOrder, SchoolID;
END $$

DROP PROCEDURE IF EXISTS spb_JobSorts_GetAll $$
-- Each job sort as a key and a value, the columns that ServiceDataProvider's sorted-list reader takes.
CREATE PROCEDURE spb_JobSorts_GetAll()
BEGIN
    SELECT JobSortKey AS mykey, Name AS myvalue FROM spb_JobSorts;
END $$

DROP PROCEDURE IF EXISTS spb_JobSortNameRes_Get $$
CREATE PROCEDURE spb_JobSortNameRes_Get(IN `@JobSortKey` VARCHAR(32))
BEGIN
    SELECT LanguageCode, Name FROM spb_JobSortNameRes WHERE JobSortKey = `@JobSortKey`;
END $$

DELIMITER ;
