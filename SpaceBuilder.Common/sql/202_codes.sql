-- Code sets and their items, as ServiceDataProvider (SqlServiceDataProvider) keeps them.
-- spb_CodeSets: the named lists of codes; IsMultilevel when the items form a tree. spb_CodeItems:
-- the items of each set by ItemID (their code); a top item has ParentItemID 0 and Depth 0, an item
-- below has its parent's Depth + 1. spb_CodeSetNameRes and spb_CodeItemNameRes: names per language.

CREATE TABLE IF NOT EXISTS spb_CodeSets (
    Code VARCHAR(32) NOT NULL PRIMARY KEY,
    Name VARCHAR(128) NOT NULL DEFAULT '',
    IsMultilevel BOOLEAN NOT NULL DEFAULT 0,
    AllowAddDelete BOOLEAN NOT NULL DEFAULT 1,
    AllowEdit BOOLEAN NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS spb_CodeSetNameRes (
    CodeSetCode VARCHAR(32) NOT NULL,
    LanguageCode VARCHAR(16) NOT NULL,
    Name VARCHAR(256) NOT NULL DEFAULT '',
    PRIMARY KEY (CodeSetCode, LanguageCode)
);

CREATE TABLE IF NOT EXISTS spb_CodeItems (
    CodeSetCode VARCHAR(32) NOT NULL,
    ItemID INT NOT NULL,
    ParentItemID INT NOT NULL DEFAULT 0,
    Name VARCHAR(128) NOT NULL DEFAULT '',
    DisplayOrder INT NOT NULL DEFAULT 0,
    Depth INT NOT NULL DEFAULT 0,
    PRIMARY KEY (CodeSetCode, ItemID)
);

CREATE TABLE IF NOT EXISTS spb_CodeItemNameRes (
    CodeSetCode VARCHAR(32) NOT NULL,
    ItemID INT NOT NULL,
    LanguageCode VARCHAR(16) NOT NULL,
    Name VARCHAR(256) NOT NULL DEFAULT '',
    PRIMARY KEY (CodeSetCode, ItemID, LanguageCode)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_CodeItem_CreateUpdate $$
-- @Action 0 creates the item @ItemID of the set, 1 updates it; either way its depth follows its parent.
CREATE PROCEDURE spb_CodeItem_CreateUpdate(IN `@Action` INT, IN `@CodeSetCode` VARCHAR(32), IN `@ItemID` INT,
    IN `@ParentItemID` INT, IN `@Name` VARCHAR(128), IN `@DisplayOrder` INT)
BEGIN
    DECLARE newDepth INT DEFAULT IFNULL((SELECT Depth + 1 FROM spb_CodeItems
        WHERE CodeSetCode = `@CodeSetCode` AND ItemID = `@ParentItemID`), 0);
    IF `@Action` = 0 THEN
        INSERT INTO spb_CodeItems (CodeSetCode, ItemID, ParentItemID, Name, DisplayOrder, Depth)
        VALUES (`@CodeSetCode`, `@ItemID`, `@ParentItemID`, IFNULL(`@Name`, ''), `@DisplayOrder`, newDepth);
    ELSE
        UPDATE spb_CodeItems SET ParentItemID = `@ParentItemID`, Name = IFNULL(`@Name`, ''), DisplayOrder = `@DisplayOrder`,
            Depth = newDepth
        WHERE CodeSetCode = `@CodeSetCode` AND ItemID = `@ItemID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_CodeItem_Delete $$
-- Deletes the item and every item below it with their names.
CREATE PROCEDURE spb_CodeItem_Delete(IN `@CodeSetCode` VARCHAR(32), IN `@ItemID` INT)
BEGIN
    CREATE OR REPLACE TEMPORARY TABLE spb_DeletedCodeItems (ItemID INT NOT NULL PRIMARY KEY);
    INSERT INTO spb_DeletedCodeItems
    WITH RECURSIVE subtree AS (
        SELECT ItemID FROM spb_CodeItems WHERE CodeSetCode = `@CodeSetCode` AND ItemID = `@ItemID`
        UNION ALL SELECT i.ItemID FROM spb_CodeItems i JOIN subtree s ON i.CodeSetCode = `@CodeSetCode` AND i.ParentItemID = s.ItemID)
    SELECT ItemID FROM subtree;
    DELETE FROM spb_CodeItemNameRes WHERE CodeSetCode = `@CodeSetCode` AND ItemID IN (SELECT ItemID FROM spb_DeletedCodeItems);
    DELETE FROM spb_CodeItems WHERE CodeSetCode = `@CodeSetCode` AND ItemID IN (SELECT ItemID FROM spb_DeletedCodeItems);
    DROP TEMPORARY TABLE spb_DeletedCodeItems;
END $$

DROP PROCEDURE IF EXISTS spb_CodeItem_Get $$
CREATE PROCEDURE spb_CodeItem_Get(IN `@CodeSetCode` VARCHAR(32), IN `@ItemID` INT)
BEGIN
    SELECT * FROM spb_CodeItems WHERE CodeSetCode = `@CodeSetCode` AND ItemID = `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_CodeItems_Get $$
-- The items of the set in display order.
CREATE PROCEDURE spb_CodeItems_Get(IN `@CodeSetCode` VARCHAR(32))
BEGIN
    SELECT * FROM spb_CodeItems WHERE CodeSetCode = `@CodeSetCode` ORDER BY DisplayOrder, ItemID;
END $$

DROP PROCEDURE IF EXISTS spb_CodeItemNameRes_Get $$
CREATE PROCEDURE spb_CodeItemNameRes_Get(IN `@CodeSetCode` VARCHAR(32), IN `@ItemID` INT)
BEGIN
    SELECT LanguageCode, Name FROM spb_CodeItemNameRes WHERE CodeSetCode = `@CodeSetCode` AND ItemID = `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_CodeItemNameRes_Update $$
-- Stores the item's name in one language, replacing the one it had.
CREATE PROCEDURE spb_CodeItemNameRes_Update(IN `@CodeSetCode` VARCHAR(32), IN `@ItemID` INT, IN `@LanguageCode` VARCHAR(16),
    IN `@Name` VARCHAR(256))
BEGIN
    INSERT INTO spb_CodeItemNameRes (CodeSetCode, ItemID, LanguageCode, Name)
    VALUES (`@CodeSetCode`, `@ItemID`, `@LanguageCode`, IFNULL(`@Name`, ''))
    ON DUPLICATE KEY UPDATE Name = IFNULL(`@Name`, '');
END $$

DROP PROCEDURE IF EXISTS spb_CodeSet_Get $$
-- The multilevel flag goes out as IsMultileve, the column name that ServiceDataProvider reads.
CREATE PROCEDURE spb_CodeSet_Get(IN `@CodeSetCode` VARCHAR(32))
BEGIN
    SELECT Code, Name, IsMultilevel AS IsMultileve, AllowAddDelete, AllowEdit FROM spb_CodeSets WHERE Code = `@CodeSetCode`;
END $$

DROP PROCEDURE IF EXISTS spb_CodeSets_GetAll $$
CREATE PROCEDURE spb_CodeSets_GetAll()
BEGIN
    SELECT Code, Name, IsMultilevel AS IsMultileve, AllowAddDelete, AllowEdit FROM spb_CodeSets ORDER BY Code;
END $$

DROP PROCEDURE IF EXISTS spb_CodeSetNameRes_Get $$
CREATE PROCEDURE spb_CodeSetNameRes_Get(IN `@CodeSetCode` VARCHAR(32))
BEGIN
    SELECT LanguageCode, Name FROM spb_CodeSetNameRes WHERE CodeSetCode = `@CodeSetCode`;
END $$

DELIMITER ;
