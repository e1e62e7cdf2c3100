-- Members' own categories of an application's items (e.g. photo albums), as
-- UserCategoryDataProvider (SqlUserCategoryDataProvider) reads and writes them. Each kind has a
-- table of its own, which the part that owns the items creates; the procedures get its name as
-- @CategoriesTableName. For prefix p and keyword k:
--   p_kUserCategories (CategoryID INT AUTO_INCREMENT PRIMARY KEY, UserID INT, CategoryName VARCHAR(128),
--       Description VARCHAR(512), DisplayOrder INT, ItemCount INT DEFAULT 0, PrivacyStatus INT,
--       MostRecentUpdateDate DATETIME(3), DateCreated DATETIME(3), PropertyNames TEXT, PropertyValues TEXT)
-- ItemCount and MostRecentUpdateDate are kept by the part when items come and go.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_UserCategory_CreateUpdateDelete $$
-- @Action 0 creates the category and returns its @CategoryID; 1 updates it; 2 deletes it.
CREATE PROCEDURE spb_UserCategory_CreateUpdateDelete(INOUT `@CategoryID` INT, IN `@CategoriesTableName` VARCHAR(64), IN `@Action` INT,
    IN `@UserID` INT, IN `@CategoryName` VARCHAR(128), IN `@Description` VARCHAR(512), IN `@DisplayOrder` INT,
    IN `@PrivacyStatus` INT, IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        EXECUTE IMMEDIATE CONCAT('INSERT INTO `', `@CategoriesTableName`, '` (UserID, CategoryName, Description, DisplayOrder, ItemCount, ',
            'PrivacyStatus, MostRecentUpdateDate, DateCreated, PropertyNames, PropertyValues) VALUES (?, ?, ?, ?, 0, ?, NOW(3), NOW(3), ?, ?)')
            USING `@UserID`, `@CategoryName`, IFNULL(`@Description`, ''), IFNULL(`@DisplayOrder`, 0), `@PrivacyStatus`,
                `@PropertyNames`, `@PropertyValues`;
        SET `@CategoryID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        EXECUTE IMMEDIATE CONCAT('UPDATE `', `@CategoriesTableName`, '` SET CategoryName = ?, Description = ?, DisplayOrder = ?, ',
            'PrivacyStatus = ?, PropertyNames = ?, PropertyValues = ? WHERE CategoryID = ?')
            USING `@CategoryName`, IFNULL(`@Description`, ''), IFNULL(`@DisplayOrder`, 0), `@PrivacyStatus`,
                `@PropertyNames`, `@PropertyValues`, `@CategoryID`;
    ELSEIF `@Action` = 2 THEN
        EXECUTE IMMEDIATE CONCAT('DELETE FROM `', `@CategoriesTableName`, '` WHERE CategoryID = ?') USING `@CategoryID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserCategory_Get $$
CREATE PROCEDURE spb_UserCategory_Get(IN `@CategoriesTableName` VARCHAR(64), IN `@CategoryID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT * FROM `', `@CategoriesTableName`, '` WHERE CategoryID = ?') USING `@CategoryID`;
END $$

DROP PROCEDURE IF EXISTS spb_UserCategories_GetIDs $$
-- A member's categories in display order, the newest first among equals.
CREATE PROCEDURE spb_UserCategories_GetIDs(IN `@CategoriesTableName` VARCHAR(64), IN `@UserID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT CategoryID FROM `', `@CategoriesTableName`, '` WHERE UserID = ? ORDER BY DisplayOrder, CategoryID DESC')
        USING `@UserID`;
END $$

DELIMITER ;
