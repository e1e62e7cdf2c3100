-- Link categories and links, of the site (SiteLinkDataProvider, SqlSiteLinkDataProvider) and of
-- the members (UserLinkDataProvider, SqlUserLinkDataProvider). A link is read with its
-- category's name.

CREATE TABLE IF NOT EXISTS spb_SiteLinkCategories (
    CategoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CategoryName VARCHAR(256) NOT NULL,
    Description VARCHAR(1024) NOT NULL DEFAULT '',
    DisplayOrder INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_SiteLinks (
    LinkID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CategoryID INT NOT NULL,
    Title VARCHAR(256) NOT NULL DEFAULT '',
    ImageUrl VARCHAR(256) NULL,
    LinkTitle VARCHAR(256) NULL,
    LinkHref VARCHAR(256) NOT NULL DEFAULT '',
    LinkType SMALLINT NOT NULL DEFAULT 1,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_spb_SiteLinks_CategoryID (CategoryID)
);

CREATE TABLE IF NOT EXISTS spb_UserLinkCategories (
    CategoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    CategoryName VARCHAR(256) NOT NULL,
    Description VARCHAR(1024) NOT NULL DEFAULT '',
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_spb_UserLinkCategories_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS spb_UserLinks (
    LinkID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    CategoryID INT NOT NULL,
    Title VARCHAR(256) NOT NULL DEFAULT '',
    ImageUrl VARCHAR(256) NULL,
    LinkTitle VARCHAR(256) NULL,
    LinkHref VARCHAR(256) NOT NULL DEFAULT '',
    LinkType SMALLINT NOT NULL DEFAULT 1,
    IsEnabled BOOLEAN NOT NULL DEFAULT 1,
    DisplayOrder INT NOT NULL DEFAULT 0,
    KEY IX_spb_UserLinks_UserID (UserID),
    KEY IX_spb_UserLinks_CategoryID (CategoryID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_SiteLinkCategory_CreateUpdateDelete $$
-- @Action 0 creates the category and returns its @CategoryID; 1 updates it; 2 deletes it.
CREATE PROCEDURE spb_SiteLinkCategory_CreateUpdateDelete(IN `@Action` INT, INOUT `@CategoryID` INT, IN `@CategoryName` VARCHAR(256),
    IN `@Description` VARCHAR(1024), IN `@DisplayOrder` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_SiteLinkCategories (CategoryName, Description, DisplayOrder)
        VALUES (`@CategoryName`, IFNULL(`@Description`, ''), IFNULL(`@DisplayOrder`, 0));
        SET `@CategoryID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_SiteLinkCategories SET CategoryName = `@CategoryName`, Description = IFNULL(`@Description`, ''),
            DisplayOrder = IFNULL(`@DisplayOrder`, 0)
        WHERE CategoryID = `@CategoryID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_SiteLinkCategories WHERE CategoryID = `@CategoryID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_SiteLinkCategory_Get $$
CREATE PROCEDURE spb_SiteLinkCategory_Get(IN `@CategoryID` INT)
BEGIN
    SELECT * FROM spb_SiteLinkCategories WHERE CategoryID = `@CategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_SiteLinkCategories_Get $$
CREATE PROCEDURE spb_SiteLinkCategories_Get()
BEGIN
    SELECT CategoryID FROM spb_SiteLinkCategories ORDER BY DisplayOrder, CategoryID;
END $$

DROP PROCEDURE IF EXISTS spb_SiteLink_CreateUpdateDelete $$
-- @Action 0 creates the link and returns its @LinkID and @DisplayOrder, which
-- becomes the category's next when none (0 or NULL) is given; 1 updates it; 2 deletes it.
CREATE PROCEDURE spb_SiteLink_CreateUpdateDelete(IN `@Action` INT, INOUT `@LinkID` INT, IN `@CategoryID` INT,
    IN `@Title` VARCHAR(256), IN `@ImageUrl` VARCHAR(256), IN `@LinkTitle` VARCHAR(256), IN `@LinkHref` VARCHAR(256),
    IN `@LinkType` SMALLINT, IN `@IsEnabled` BOOLEAN, INOUT `@DisplayOrder` INT)
BEGIN
    IF `@Action` = 0 THEN
        IF IFNULL(`@DisplayOrder`, 0) = 0 THEN
            SELECT IFNULL(MAX(DisplayOrder), 0) + 1 INTO `@DisplayOrder` FROM spb_SiteLinks WHERE CategoryID = `@CategoryID`;
        END IF;
        INSERT INTO spb_SiteLinks (CategoryID, Title, ImageUrl, LinkTitle, LinkHref, LinkType, IsEnabled, DisplayOrder)
        VALUES (`@CategoryID`, IFNULL(`@Title`, ''), `@ImageUrl`, `@LinkTitle`, IFNULL(`@LinkHref`, ''), `@LinkType`, `@IsEnabled`,
            IFNULL(`@DisplayOrder`, 0));
        SET `@LinkID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_SiteLinks SET CategoryID = `@CategoryID`, Title = IFNULL(`@Title`, ''), ImageUrl = `@ImageUrl`,
            LinkTitle = `@LinkTitle`, LinkHref = IFNULL(`@LinkHref`, ''), LinkType = `@LinkType`, IsEnabled = `@IsEnabled`,
            DisplayOrder = IFNULL(`@DisplayOrder`, 0)
        WHERE LinkID = `@LinkID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_SiteLinks WHERE LinkID = `@LinkID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_SiteLinks_DeleteByCategoryID $$
CREATE PROCEDURE spb_SiteLinks_DeleteByCategoryID(IN `@CategoryID` INT)
BEGIN
    DELETE FROM spb_SiteLinks WHERE CategoryID = `@CategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_SiteLink_Get $$
CREATE PROCEDURE spb_SiteLink_Get(IN `@LinkID` INT)
BEGIN
    SELECT l.*, c.CategoryName FROM spb_SiteLinks l LEFT JOIN spb_SiteLinkCategories c ON c.CategoryID = l.CategoryID
    WHERE l.LinkID = `@LinkID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserLinkCategory_CreateUpdateDelete $$
-- @Action 0 creates @UserID's category and returns its @CategoryID; 1 updates it; 2 deletes it.
CREATE PROCEDURE spb_UserLinkCategory_CreateUpdateDelete(IN `@Action` INT, INOUT `@CategoryID` INT, IN `@UserID` INT,
    IN `@CategoryName` VARCHAR(256), IN `@Description` VARCHAR(1024), IN `@DisplayOrder` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_UserLinkCategories (UserID, CategoryName, Description, DisplayOrder)
        VALUES (`@UserID`, `@CategoryName`, IFNULL(`@Description`, ''), IFNULL(`@DisplayOrder`, 0));
        SET `@CategoryID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_UserLinkCategories SET CategoryName = `@CategoryName`, Description = IFNULL(`@Description`, ''),
            DisplayOrder = IFNULL(`@DisplayOrder`, 0)
        WHERE CategoryID = `@CategoryID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_UserLinkCategories WHERE CategoryID = `@CategoryID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserLinkCategory_Get $$
CREATE PROCEDURE spb_UserLinkCategory_Get(IN `@CategoryID` INT)
BEGIN
    SELECT * FROM spb_UserLinkCategories WHERE CategoryID = `@CategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserLinkCategories_GetByUserID $$
CREATE PROCEDURE spb_UserLinkCategories_GetByUserID(IN `@UserID` INT)
BEGIN
    SELECT CategoryID FROM spb_UserLinkCategories WHERE UserID = `@UserID` ORDER BY DisplayOrder, CategoryID;
END $$

DROP PROCEDURE IF EXISTS spb_UserLink_CreateUpdateDelete $$
-- @Action 0 creates @UserID's link and returns its @LinkID and @DisplayOrder, which
-- becomes the category's next when none (0 or NULL) is given; 1 updates it; 2 deletes it.
CREATE PROCEDURE spb_UserLink_CreateUpdateDelete(IN `@Action` INT, INOUT `@LinkID` INT, IN `@UserID` INT, IN `@CategoryID` INT,
    IN `@Title` VARCHAR(256), IN `@ImageUrl` VARCHAR(256), IN `@LinkTitle` VARCHAR(256), IN `@LinkHref` VARCHAR(256),
    IN `@LinkType` SMALLINT, IN `@IsEnabled` BOOLEAN, INOUT `@DisplayOrder` INT)
BEGIN
    IF `@Action` = 0 THEN
        IF IFNULL(`@DisplayOrder`, 0) = 0 THEN
            SELECT IFNULL(MAX(DisplayOrder), 0) + 1 INTO `@DisplayOrder` FROM spb_UserLinks WHERE CategoryID = `@CategoryID`;
        END IF;
        INSERT INTO spb_UserLinks (UserID, CategoryID, Title, ImageUrl, LinkTitle, LinkHref, LinkType, IsEnabled, DisplayOrder)
        VALUES (`@UserID`, `@CategoryID`, IFNULL(`@Title`, ''), `@ImageUrl`, `@LinkTitle`, IFNULL(`@LinkHref`, ''), `@LinkType`,
            `@IsEnabled`, IFNULL(`@DisplayOrder`, 0));
        SET `@LinkID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_UserLinks SET CategoryID = `@CategoryID`, Title = IFNULL(`@Title`, ''), ImageUrl = `@ImageUrl`,
            LinkTitle = `@LinkTitle`, LinkHref = IFNULL(`@LinkHref`, ''), LinkType = `@LinkType`, IsEnabled = `@IsEnabled`,
            DisplayOrder = IFNULL(`@DisplayOrder`, 0)
        WHERE LinkID = `@LinkID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_UserLinks WHERE LinkID = `@LinkID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserLinks_DeleteByCategoryID $$
CREATE PROCEDURE spb_UserLinks_DeleteByCategoryID(IN `@CategoryID` INT)
BEGIN
    DELETE FROM spb_UserLinks WHERE CategoryID = `@CategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserLink_Get $$
CREATE PROCEDURE spb_UserLink_Get(IN `@LinkID` INT)
BEGIN
    SELECT l.*, c.CategoryName FROM spb_UserLinks l LEFT JOIN spb_UserLinkCategories c ON c.CategoryID = l.CategoryID
    WHERE l.LinkID = `@LinkID`;
END $$

DELIMITER ;
