-- Favorites, as FavoriteDataProvider (SqlFavoriteDataProvider) reads and writes them: the
-- favorites of each kind of item live in {prefix}_{keyword}Favorites, named after the
-- FavoriteItemKeys key (spb_UsersFavorites: the users a member keeps among his favorites).

CREATE TABLE IF NOT EXISTS spb_UsersFavorites (
    FavoriteID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    ItemID INT NOT NULL,
    DisplayName VARCHAR(128) NOT NULL DEFAULT '',
    PrivacyStatus INT NOT NULL DEFAULT 30,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    UNIQUE KEY IX_spb_UsersFavorites_UserID_ItemID (UserID, ItemID),
    KEY IX_spb_UsersFavorites_ItemID (ItemID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Favorite_CreateUpdateDelete $$
-- @Action 0 create (sets @FavoriteID), 1 update, 2 delete.
CREATE PROCEDURE spb_Favorite_CreateUpdateDelete(
    IN `@FavoritesTableName` VARCHAR(64), IN `@Action` INT, INOUT `@FavoriteID` INT, IN `@UserID` INT, IN `@ItemID` INT,
    IN `@DisplayName` VARCHAR(128), IN `@PrivacyStatus` INT, IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        EXECUTE IMMEDIATE CONCAT('INSERT INTO ', `@FavoritesTableName`,
            ' (UserID, ItemID, DisplayName, PrivacyStatus, PropertyNames, PropertyValues) VALUES (?, ?, ?, ?, ?, ?)')
            USING `@UserID`, `@ItemID`, IFNULL(`@DisplayName`, ''), `@PrivacyStatus`, `@PropertyNames`, `@PropertyValues`;
        SET `@FavoriteID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        EXECUTE IMMEDIATE CONCAT('UPDATE ', `@FavoritesTableName`,
            ' SET DisplayName = ?, PrivacyStatus = ?, PropertyNames = ?, PropertyValues = ? WHERE FavoriteID = ?')
            USING IFNULL(`@DisplayName`, ''), `@PrivacyStatus`, `@PropertyNames`, `@PropertyValues`, `@FavoriteID`;
    ELSEIF `@Action` = 2 THEN
        EXECUTE IMMEDIATE CONCAT('DELETE FROM ', `@FavoritesTableName`, ' WHERE FavoriteID = ?') USING `@FavoriteID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_Favorite_Get $$
CREATE PROCEDURE spb_Favorite_Get(IN `@FavoritesTableName` VARCHAR(64), IN `@FavoriteID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT * FROM ', `@FavoritesTableName`, ' WHERE FavoriteID = ?') USING `@FavoriteID`;
END $$

DROP PROCEDURE IF EXISTS spb_Favorites_DeleteByItemID $$
-- Every member's favorite of one item (the item is gone).
CREATE PROCEDURE spb_Favorites_DeleteByItemID(IN `@FavoritesTableName` VARCHAR(64), IN `@ItemID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('DELETE FROM ', `@FavoritesTableName`, ' WHERE ItemID = ?') USING `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_Favorites_GetItemIDsOfUser $$
CREATE PROCEDURE spb_Favorites_GetItemIDsOfUser(IN `@FavoritesTableName` VARCHAR(64), IN `@UserID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT ItemID, FavoriteID FROM ', `@FavoritesTableName`, ' WHERE UserID = ?') USING `@UserID`;
END $$

DELIMITER ;
