-- Friendships, as FriendDataProvider (SqlFriendDataProvider) reads and writes them, and the
-- categories that hold a user's items several at a time (MultiUserCategoryDataProvider), of which
-- the friend groups are one kind.
-- spb_Friends: one row per direction; a friendship is two rows, (A, B) and (B, A).
-- Friendliness: 0 bosom friend, 1 good friend, 2 friend, 4 acquaintance, 8 never met.

CREATE TABLE IF NOT EXISTS spb_Friends (
    FriendID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    FriendUserID INT NOT NULL,
    Friendliness INT NOT NULL DEFAULT 2,
    IsHidden BOOLEAN NOT NULL DEFAULT 0,
    NoteName VARCHAR(64) NOT NULL DEFAULT '',
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    UNIQUE KEY IX_spb_Friends_UserID_FriendUserID (UserID, FriendUserID)
);

-- The categories of a kind of item live in {prefix}_{keyword}UserCategories (the columns that
-- UserCategoryDataProvider reads); the links of items to them in {prefix}_{keyword}sInUserCategories.
CREATE TABLE IF NOT EXISTS spb_FriendUserCategories (
    CategoryID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    CategoryName VARCHAR(128) NOT NULL DEFAULT '',
    Description VARCHAR(512) NOT NULL DEFAULT '',
    DisplayOrder INT NOT NULL DEFAULT 0,
    ItemCount INT NOT NULL DEFAULT 0,
    PrivacyStatus INT NOT NULL DEFAULT 30,
    MostRecentUpdateDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_FriendUserCategories_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS spb_FriendsInUserCategories (
    ItemID INT NOT NULL,
    CategoryID INT NOT NULL,
    PRIMARY KEY (ItemID, CategoryID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Friend_CreateUpdateDelete $$
-- @Action 0 create (both directions, the reverse one with the same friendliness), 1 update (this
-- direction only), 2 delete (both directions and their links to friend groups).
-- @ReverseFriendID: the ID of the other direction's row.
CREATE PROCEDURE spb_Friend_CreateUpdateDelete(
    IN `@Action` INT, INOUT `@FriendID` INT, IN `@UserID` INT, IN `@FriendUserID` INT, IN `@Friendliness` INT,
    IN `@IsHidden` BOOLEAN, IN `@NoteName` VARCHAR(64), IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT,
    OUT `@ReverseFriendID` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_Friends (UserID, FriendUserID, Friendliness, IsHidden, NoteName, PropertyNames, PropertyValues)
        VALUES (`@UserID`, `@FriendUserID`, `@Friendliness`, `@IsHidden`, IFNULL(`@NoteName`, ''), `@PropertyNames`, `@PropertyValues`);
        SET `@FriendID` = LAST_INSERT_ID();
        INSERT INTO spb_Friends (UserID, FriendUserID, Friendliness) VALUES (`@FriendUserID`, `@UserID`, `@Friendliness`);
        SET `@ReverseFriendID` = LAST_INSERT_ID();
    ELSE
        SET `@ReverseFriendID` = (SELECT r.FriendID FROM spb_Friends f
            JOIN spb_Friends r ON r.UserID = f.FriendUserID AND r.FriendUserID = f.UserID WHERE f.FriendID = `@FriendID`);
        IF `@Action` = 1 THEN
            UPDATE spb_Friends SET Friendliness = `@Friendliness`, IsHidden = `@IsHidden`, NoteName = IFNULL(`@NoteName`, ''),
                PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
            WHERE FriendID = `@FriendID`;
        ELSEIF `@Action` = 2 THEN
            UPDATE spb_FriendUserCategories c
                JOIN (SELECT CategoryID, COUNT(*) AS n FROM spb_FriendsInUserCategories
                      WHERE ItemID IN (`@FriendID`, `@ReverseFriendID`) GROUP BY CategoryID) l ON l.CategoryID = c.CategoryID
            SET c.ItemCount = GREATEST(c.ItemCount - l.n, 0);
            DELETE FROM spb_FriendsInUserCategories WHERE ItemID IN (`@FriendID`, `@ReverseFriendID`);
            DELETE FROM spb_Friends WHERE FriendID IN (`@FriendID`, `@ReverseFriendID`);
        END IF;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_Friend_Get $$
CREATE PROCEDURE spb_Friend_Get(IN `@FriendID` INT)
BEGIN
    SELECT * FROM spb_Friends WHERE FriendID = `@FriendID`;
END $$

DROP PROCEDURE IF EXISTS spb_Friend_GetFriendID $$
-- The ID of the row in which friendUserID is a friend of userID; 0 when there is none.
CREATE PROCEDURE spb_Friend_GetFriendID(IN `@UserID` INT, IN `@FriendUserID` INT)
BEGIN
    SELECT IFNULL((SELECT FriendID FROM spb_Friends WHERE UserID = `@UserID` AND FriendUserID = `@FriendUserID`), 0) AS FriendID;
END $$

DROP PROCEDURE IF EXISTS spb_SimpleFriends_Get $$
-- All friends of a user with their names, newest first; then the friend groups each sits in.
CREATE PROCEDURE spb_SimpleFriends_Get(IN `@UserID` INT)
BEGIN
    SELECT f.FriendID, f.UserID, f.FriendUserID, f.Friendliness, f.NoteName,
           u.UserName, u.CommonName, u.Nickname, u.PrivateEmail
    FROM spb_Friends f JOIN spb_Users u ON u.UserID = f.FriendUserID
    WHERE f.UserID = `@UserID`
    ORDER BY f.FriendID DESC;
    SELECT l.ItemID AS FriendID, l.CategoryID
    FROM spb_FriendsInUserCategories l JOIN spb_Friends f ON f.FriendID = l.ItemID
    WHERE f.UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_FriendConnectPaths_Get $$
-- The users reachable from @FromUserID through at most @Degree friendships (only @ToUserID when it
-- is above 0), each once, by its path of fewest steps and then of least summed friendliness.
-- ConnectPath lists the user IDs along the path, comma-separated, both ends included.
CREATE PROCEDURE spb_FriendConnectPaths_Get(IN `@FromUserID` INT, IN `@Degree` INT, IN `@ToUserID` INT)
BEGIN
    WITH RECURSIVE paths (ConnectPath, ToUserID, Degree, Distance) AS (
        SELECT CAST(CONCAT(UserID, ',', FriendUserID) AS CHAR(2000)), FriendUserID, 1, Friendliness
        FROM spb_Friends WHERE UserID = `@FromUserID`
        UNION ALL
        SELECT CONCAT(p.ConnectPath, ',', f.FriendUserID), f.FriendUserID, p.Degree + 1, p.Distance + f.Friendliness
        FROM paths p JOIN spb_Friends f ON f.UserID = p.ToUserID
        WHERE p.Degree < `@Degree` AND FIND_IN_SET(f.FriendUserID, p.ConnectPath) = 0
    )
    SELECT ConnectPath, `@FromUserID` AS FromUserID, ToUserID, Degree, Distance
    FROM (SELECT p.*, ROW_NUMBER() OVER (PARTITION BY ToUserID ORDER BY Degree, Distance, ConnectPath) AS n
          FROM paths p WHERE IFNULL(`@ToUserID`, 0) <= 0 OR ToUserID = `@ToUserID`) ranked
    WHERE n = 1;
END $$

DROP PROCEDURE IF EXISTS spb_ItemsInUserCategories_Delete $$
-- Takes an item out of all its categories, keeping the categories' ItemCount.
CREATE PROCEDURE spb_ItemsInUserCategories_Delete(IN `@CategoriesTableName` VARCHAR(64),
    IN `@ItemsInCategoriesTableName` VARCHAR(64), IN `@ItemID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('UPDATE ', `@CategoriesTableName`, ' SET ItemCount = GREATEST(ItemCount - 1, 0) WHERE CategoryID IN (SELECT CategoryID FROM ',
        `@ItemsInCategoriesTableName`, ' WHERE ItemID = ?)') USING `@ItemID`;
    EXECUTE IMMEDIATE CONCAT('DELETE FROM ', `@ItemsInCategoriesTableName`, ' WHERE ItemID = ?') USING `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_ItemsInUserCategories_Update $$
-- Puts an item into one category (once), counting it in the category's ItemCount.
CREATE PROCEDURE spb_ItemsInUserCategories_Update(IN `@CategoriesTableName` VARCHAR(64),
    IN `@ItemsInCategoriesTableName` VARCHAR(64), IN `@ItemID` INT, IN `@CategoryID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('INSERT IGNORE INTO ', `@ItemsInCategoriesTableName`, ' (ItemID, CategoryID) VALUES (?, ?)')
        USING `@ItemID`, `@CategoryID`;
    IF ROW_COUNT() > 0 THEN
        EXECUTE IMMEDIATE CONCAT('UPDATE ', `@CategoriesTableName`, ' SET ItemCount = ItemCount + 1, MostRecentUpdateDate = NOW(3) WHERE CategoryID = ?')
            USING `@CategoryID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_UserCategoriesOfItem_Get $$
-- The IDs of the categories an item sits in, in the categories' display order.
CREATE PROCEDURE spb_UserCategoriesOfItem_Get(IN `@CategoriesTableName` VARCHAR(64),
    IN `@ItemsInCategoriesTableName` VARCHAR(64), IN `@ItemID` INT)
BEGIN
    EXECUTE IMMEDIATE CONCAT('SELECT l.CategoryID FROM ', `@ItemsInCategoriesTableName`, ' l JOIN ', `@CategoriesTableName`,
        ' c ON c.CategoryID = l.CategoryID WHERE l.ItemID = ? ORDER BY c.DisplayOrder, c.CategoryID') USING `@ItemID`;
END $$

DELIMITER ;
