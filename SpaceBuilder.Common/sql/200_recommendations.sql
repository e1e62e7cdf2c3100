-- Recommendations, as ServiceDataProvider (SqlServiceDataProvider) keeps them.
-- spb_RecommendationTypes: the kinds of recommendation of each application; the administrator gives
-- each its TypeID. spb_RecommendationTypeNameRes: a type's name per language.
-- spb_RecommendedItems: an item of an application recommended under a type until its Deadline.

CREATE TABLE IF NOT EXISTS spb_RecommendationTypes (
    TypeID INT NOT NULL PRIMARY KEY,
    ApplicationID INT NOT NULL,
    Name VARCHAR(128) NOT NULL DEFAULT '',
    Description VARCHAR(512) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS spb_RecommendationTypeNameRes (
    TypeID INT NOT NULL,
    LanguageCode VARCHAR(16) NOT NULL,
    Name VARCHAR(256) NOT NULL DEFAULT '',
    PRIMARY KEY (TypeID, LanguageCode)
);

CREATE TABLE IF NOT EXISTS spb_RecommendedItems (
    CommendID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    CommendTypeID INT NOT NULL,
    ApplicationID INT NOT NULL,
    ItemID INT NOT NULL,
    ItemName VARCHAR(512) NOT NULL DEFAULT '',
    CommenderUserID INT NOT NULL DEFAULT 0,
    Commender VARCHAR(64) NOT NULL DEFAULT '',
    AuthorUserID INT NOT NULL DEFAULT 0,
    Author VARCHAR(64) NOT NULL DEFAULT '',
    DateCreated DATETIME(3) NOT NULL,
    Deadline DATETIME(3) NOT NULL,
    DisplayOrder INT NOT NULL DEFAULT 0,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_RecommendedItems_Deadline (Deadline)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_RecommendedItem_CreateUpdate $$
-- @Action 0 creates the item and returns its @CommendID; 1 updates the item @CommendID.
CREATE PROCEDURE spb_RecommendedItem_CreateUpdate(IN `@Action` INT, INOUT `@CommendID` INT, IN `@CommendTypeID` INT,
    IN `@ApplicationID` INT, IN `@ItemID` INT, IN `@ItemName` VARCHAR(512), IN `@CommenderUserID` INT,
    IN `@Commender` VARCHAR(64), IN `@AuthorUserID` INT, IN `@Author` VARCHAR(64), IN `@Deadline` DATETIME(3),
    IN `@DisplayOrder` INT, IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_RecommendedItems (CommendTypeID, ApplicationID, ItemID, ItemName, CommenderUserID, Commender,
            AuthorUserID, Author, DateCreated, Deadline, DisplayOrder, PropertyNames, PropertyValues)
        VALUES (`@CommendTypeID`, `@ApplicationID`, `@ItemID`, IFNULL(`@ItemName`, ''), `@CommenderUserID`, IFNULL(`@Commender`, ''),
            `@AuthorUserID`, IFNULL(`@Author`, ''), NOW(3), `@Deadline`, `@DisplayOrder`, `@PropertyNames`, `@PropertyValues`);
        SET `@CommendID` = LAST_INSERT_ID();
    ELSE
        UPDATE spb_RecommendedItems SET CommendTypeID = `@CommendTypeID`, ApplicationID = `@ApplicationID`, ItemID = `@ItemID`,
            ItemName = IFNULL(`@ItemName`, ''), CommenderUserID = `@CommenderUserID`, Commender = IFNULL(`@Commender`, ''),
            AuthorUserID = `@AuthorUserID`, Author = IFNULL(`@Author`, ''), Deadline = `@Deadline`, DisplayOrder = `@DisplayOrder`,
            PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE CommendID = `@CommendID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_RecommendedItem_Get $$
CREATE PROCEDURE spb_RecommendedItem_Get(IN `@CommendID` INT)
BEGIN
    SELECT * FROM spb_RecommendedItems WHERE CommendID = `@CommendID`;
END $$

DROP PROCEDURE IF EXISTS spb_RecommendedItems_GetIDs $$
-- The items matching each filter that is not NULL, in display order, the latest first among equals.
CREATE PROCEDURE spb_RecommendedItems_GetIDs(IN `@ApplicationID` INT, IN `@CommendTypeID` INT, IN `@ItemID` INT)
BEGIN
    SELECT CommendID FROM spb_RecommendedItems
    WHERE (`@ApplicationID` IS NULL OR ApplicationID = `@ApplicationID`)
        AND (`@CommendTypeID` IS NULL OR CommendTypeID = `@CommendTypeID`)
        AND (`@ItemID` IS NULL OR ItemID = `@ItemID`)
    ORDER BY DisplayOrder, CommendID DESC;
END $$

DROP PROCEDURE IF EXISTS spb_RecommendedItems_DeleteDelayed $$
-- Deletes the items whose deadline has passed.
CREATE PROCEDURE spb_RecommendedItems_DeleteDelayed()
BEGIN
    DELETE FROM spb_RecommendedItems WHERE Deadline < NOW(3);
END $$

DROP PROCEDURE IF EXISTS spb_RecommendationType_CreateUpdateDelete $$
-- @Action 0 creates the type @TypeID, 1 updates it, 2 deletes it with its names.
CREATE PROCEDURE spb_RecommendationType_CreateUpdateDelete(IN `@Action` INT, IN `@TypeID` INT, IN `@ApplicationID` INT,
    IN `@Name` VARCHAR(128), IN `@Description` VARCHAR(512))
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_RecommendationTypes (TypeID, ApplicationID, Name, Description)
        VALUES (`@TypeID`, `@ApplicationID`, IFNULL(`@Name`, ''), IFNULL(`@Description`, ''));
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_RecommendationTypes SET ApplicationID = `@ApplicationID`, Name = IFNULL(`@Name`, ''),
            Description = IFNULL(`@Description`, '')
        WHERE TypeID = `@TypeID`;
    ELSE
        DELETE FROM spb_RecommendationTypeNameRes WHERE TypeID = `@TypeID`;
        DELETE FROM spb_RecommendationTypes WHERE TypeID = `@TypeID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_RecommendationType_Exists $$
CREATE PROCEDURE spb_RecommendationType_Exists(IN `@TypeID` INT)
BEGIN
    SELECT COUNT(*) FROM spb_RecommendationTypes WHERE TypeID = `@TypeID`;
END $$

DROP PROCEDURE IF EXISTS spb_RecommendationTypes_GetAll $$
CREATE PROCEDURE spb_RecommendationTypes_GetAll()
BEGIN
    SELECT TypeID, ApplicationID, Name, Description FROM spb_RecommendationTypes ORDER BY TypeID;
END $$

DROP PROCEDURE IF EXISTS spb_RecommendationTypeNameRes_Get $$
CREATE PROCEDURE spb_RecommendationTypeNameRes_Get(IN `@TypeID` INT)
BEGIN
    SELECT LanguageCode, Name FROM spb_RecommendationTypeNameRes WHERE TypeID = `@TypeID`;
END $$

DROP PROCEDURE IF EXISTS spb_RecommendationTypeNameRes_Update $$
-- Stores the type's name in one language, replacing the one it had.
CREATE PROCEDURE spb_RecommendationTypeNameRes_Update(IN `@TypeID` INT, IN `@LanguageCode` VARCHAR(16), IN `@Name` VARCHAR(256))
BEGIN
    INSERT INTO spb_RecommendationTypeNameRes (TypeID, LanguageCode, Name) VALUES (`@TypeID`, `@LanguageCode`, IFNULL(`@Name`, ''))
    ON DUPLICATE KEY UPDATE Name = IFNULL(`@Name`, '');
END $$

DELIMITER ;
