-- The site's category trees, one per application, as SiteCategoryDataProvider
-- (SqlSiteCategoryDataProvider) reads and writes them. ParentID 0 marks a root; Depth is 0 for
-- a root and the parent's depth plus one below it; ChildCount counts the direct children.
-- spb_SiteCategorieNameRes: a category's name per language.

CREATE TABLE IF NOT EXISTS spb_SiteCategories (
    CategoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ParentID INT NOT NULL DEFAULT 0,
    ApplicationID INT NOT NULL,
    CategoryName VARCHAR(128) NOT NULL,
    Description VARCHAR(512) NOT NULL DEFAULT '',
    DisplayOrder INT NOT NULL DEFAULT 0,
    Depth INT NOT NULL DEFAULT 0,
    ChildCount INT NOT NULL DEFAULT 0,
    ItemCount INT NOT NULL DEFAULT 0,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_SiteCategories_ApplicationID (ApplicationID)
);

CREATE TABLE IF NOT EXISTS spb_SiteCategorieNameRes (
    CategoryID INT NOT NULL,
    LanguageCode VARCHAR(20) NOT NULL,
    Name VARCHAR(128) NOT NULL,
    PRIMARY KEY (CategoryID, LanguageCode)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_SiteCategory_ChildCount $$
-- Recounts the direct children of a category.
CREATE PROCEDURE spb_SiteCategory_ChildCount(IN category INT)
BEGIN
    DECLARE children INT DEFAULT (SELECT COUNT(*) FROM spb_SiteCategories WHERE ParentID = category);
    UPDATE spb_SiteCategories SET ChildCount = children WHERE CategoryID = category;
END $$

DROP PROCEDURE IF EXISTS spb_SiteCategory_CreateUpdateDelete $$
-- @Action 0 creates a category under @ParentID and returns its @CategoryID; 1 updates its own
-- columns (not its place in the tree); 2 deletes it and its names.
CREATE PROCEDURE spb_SiteCategory_CreateUpdateDelete(IN `@Action` INT, INOUT `@CategoryID` INT, IN `@ParentID` INT,
    IN `@ItemCount` INT, IN `@ApplicationID` INT, IN `@CategoryName` VARCHAR(128), IN `@Description` VARCHAR(512),
    IN `@DisplayOrder` INT, IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    DECLARE parent INT;
    IF `@Action` = 0 THEN
        INSERT INTO spb_SiteCategories (ParentID, ApplicationID, CategoryName, Description, DisplayOrder, Depth, PropertyNames, PropertyValues)
        VALUES (IFNULL(`@ParentID`, 0), `@ApplicationID`, `@CategoryName`, IFNULL(`@Description`, ''), IFNULL(`@DisplayOrder`, 0),
            IFNULL((SELECT p.Depth + 1 FROM spb_SiteCategories p WHERE p.CategoryID = `@ParentID`), 0), `@PropertyNames`, `@PropertyValues`);
        SET `@CategoryID` = LAST_INSERT_ID();
        CALL spb_SiteCategory_ChildCount(`@ParentID`);
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_SiteCategories SET ApplicationID = `@ApplicationID`, CategoryName = `@CategoryName`,
            Description = IFNULL(`@Description`, ''), DisplayOrder = IFNULL(`@DisplayOrder`, 0), ItemCount = IFNULL(`@ItemCount`, 0),
            PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE CategoryID = `@CategoryID`;
    ELSEIF `@Action` = 2 THEN
        SET parent = (SELECT ParentID FROM spb_SiteCategories WHERE CategoryID = `@CategoryID`);
        DELETE FROM spb_SiteCategories WHERE CategoryID = `@CategoryID`;
        DELETE FROM spb_SiteCategorieNameRes WHERE CategoryID = `@CategoryID`;
        CALL spb_SiteCategory_ChildCount(parent);
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_SiteCategory_Merge $$
-- Moves the children and the items of @fromCategoryID into @toCategoryID and deletes it.
CREATE PROCEDURE spb_SiteCategory_Merge(IN `@fromCategoryID` INT, IN `@toCategoryID` INT)
BEGIN
    DECLARE parent INT DEFAULT (SELECT ParentID FROM spb_SiteCategories WHERE CategoryID = `@fromCategoryID`);
    DECLARE items INT DEFAULT IFNULL((SELECT ItemCount FROM spb_SiteCategories WHERE CategoryID = `@fromCategoryID`), 0);
    UPDATE spb_SiteCategories SET ParentID = `@toCategoryID` WHERE ParentID = `@fromCategoryID`;
    UPDATE spb_SiteCategories SET ItemCount = ItemCount + items WHERE CategoryID = `@toCategoryID`;
    DELETE FROM spb_SiteCategories WHERE CategoryID = `@fromCategoryID`;
    DELETE FROM spb_SiteCategorieNameRes WHERE CategoryID = `@fromCategoryID`;
    CALL spb_SiteCategory_ChildCount(parent);
    CALL spb_SiteCategory_ChildCount(`@toCategoryID`);
END $$

DROP PROCEDURE IF EXISTS spb_SiteCategory_Move $$
-- Makes @fromCategoryID, with its subtree, a child of @toCategoryID (depths are set apart, by
-- spb_SiteCategory_UpdateDepth).
CREATE PROCEDURE spb_SiteCategory_Move(IN `@fromCategoryID` INT, IN `@toCategoryID` INT)
BEGIN
    DECLARE parent INT DEFAULT (SELECT ParentID FROM spb_SiteCategories WHERE CategoryID = `@fromCategoryID`);
    UPDATE spb_SiteCategories SET ParentID = `@toCategoryID` WHERE CategoryID = `@fromCategoryID`;
    CALL spb_SiteCategory_ChildCount(parent);
    CALL spb_SiteCategory_ChildCount(`@toCategoryID`);
END $$

DROP PROCEDURE IF EXISTS spb_SiteCategory_UpdateDepth $$
CREATE PROCEDURE spb_SiteCategory_UpdateDepth(IN `@CategoryID` INT, IN `@Depth` INT)
BEGIN
    UPDATE spb_SiteCategories SET Depth = `@Depth` WHERE CategoryID = `@CategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_SiteCategories_Get $$
-- The application's categories and the depth of its deepest one (NULL when it has none).
CREATE PROCEDURE spb_SiteCategories_Get(OUT `@MaxDepth` INT, IN `@ApplicationID` INT)
BEGIN
    SET `@MaxDepth` = (SELECT MAX(Depth) FROM spb_SiteCategories WHERE ApplicationID = `@ApplicationID`);
    SELECT * FROM spb_SiteCategories WHERE ApplicationID = `@ApplicationID` ORDER BY Depth, DisplayOrder, CategoryID;
END $$

DROP PROCEDURE IF EXISTS spb_SiteCategorieNameRes_Get $$
CREATE PROCEDURE spb_SiteCategorieNameRes_Get(IN `@CategoryID` INT)
BEGIN
    SELECT LanguageCode, Name FROM spb_SiteCategorieNameRes WHERE CategoryID = `@CategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_SiteCategorieNameRes_Update $$
CREATE PROCEDURE spb_SiteCategorieNameRes_Update(IN `@CategoryID` INT, IN `@LanguageCode` VARCHAR(20), IN `@Name` VARCHAR(128))
BEGIN
    INSERT INTO spb_SiteCategorieNameRes (CategoryID, LanguageCode, Name) VALUES (`@CategoryID`, `@LanguageCode`, `@Name`)
    ON DUPLICATE KEY UPDATE Name = `@Name`;
END $$

DELIMITER ;
