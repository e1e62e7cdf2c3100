-- Permissions, as PermissionDataProvider (SqlPermissionDataProvider) reads and writes them.
-- spb_PermissionItems: the operations of the applications that can be granted (PermissionItemKeys
-- and its extensions); EnabledInUserRole / EnabledInUserRank: whether roles / ranks may be granted
-- it; EnabledPermissionLine: whether a grant carries a limit (AllowedValue).
-- The grants: AllowType 0 not set, 1 allow, 2 refuse.

CREATE TABLE IF NOT EXISTS spb_PermissionItems (
    ItemKey VARCHAR(64) NOT NULL PRIMARY KEY,
    ApplicationID INT NOT NULL,
    EnabledInUserRole BOOLEAN NOT NULL DEFAULT 1,
    EnabledInUserRank BOOLEAN NOT NULL DEFAULT 0,
    EnabledPermissionLine BOOLEAN NOT NULL DEFAULT 0,
    DisplayOrder INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_PermissionItemsInUserRoles (
    RoleID INT NOT NULL,
    ItemKey VARCHAR(64) NOT NULL,
    AllowType INT NOT NULL DEFAULT 0,
    AllowedValue FLOAT NOT NULL DEFAULT 0,
    IsLocked BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (RoleID, ItemKey)
);

CREATE TABLE IF NOT EXISTS spb_PermissionItemsInUserRanks (
    `Rank` INT NOT NULL,
    ItemKey VARCHAR(64) NOT NULL,
    AllowType INT NOT NULL DEFAULT 0,
    AllowedValue FLOAT NOT NULL DEFAULT 0,
    IsLocked BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (`Rank`, ItemKey)
);

-- The permission items the parts check.
INSERT IGNORE INTO spb_PermissionItems (ItemKey, ApplicationID, EnabledInUserRole, EnabledInUserRank, EnabledPermissionLine, DisplayOrder) VALUES
    ('CreateClubVoteThread', 241, 1, 1, 0, 1);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_PermissionItems_GetAll $$
CREATE PROCEDURE spb_PermissionItems_GetAll()
BEGIN
    SELECT * FROM spb_PermissionItems ORDER BY ApplicationID, DisplayOrder, ItemKey;
END $$

DROP PROCEDURE IF EXISTS spb_PermissionItemInUserRole_Update $$
CREATE PROCEDURE spb_PermissionItemInUserRole_Update(IN `@RoleID` INT, IN `@ItemKey` VARCHAR(64), IN `@AllowType` INT,
    IN `@AllowedValue` FLOAT, IN `@IsLocked` BOOLEAN)
BEGIN
    INSERT INTO spb_PermissionItemsInUserRoles (RoleID, ItemKey, AllowType, AllowedValue, IsLocked)
    VALUES (`@RoleID`, `@ItemKey`, `@AllowType`, `@AllowedValue`, `@IsLocked`)
    ON DUPLICATE KEY UPDATE AllowType = `@AllowType`, AllowedValue = `@AllowedValue`, IsLocked = `@IsLocked`;
END $$

DROP PROCEDURE IF EXISTS spb_PermissionItemInUserRank_Update $$
CREATE PROCEDURE spb_PermissionItemInUserRank_Update(IN `@Rank` INT, IN `@ItemKey` VARCHAR(64), IN `@AllowType` INT,
    IN `@AllowedValue` FLOAT, IN `@IsLocked` BOOLEAN)
BEGIN
    INSERT INTO spb_PermissionItemsInUserRanks (`Rank`, ItemKey, AllowType, AllowedValue, IsLocked)
    VALUES (`@Rank`, `@ItemKey`, `@AllowType`, `@AllowedValue`, `@IsLocked`)
    ON DUPLICATE KEY UPDATE AllowType = `@AllowType`, AllowedValue = `@AllowedValue`, IsLocked = `@IsLocked`;
END $$

DROP PROCEDURE IF EXISTS spb_PermissionItemsInUserRole_Get $$
-- The role's grants of the application's items, with the items' columns.
CREATE PROCEDURE spb_PermissionItemsInUserRole_Get(IN `@RoleID` INT, IN `@ApplicationID` INT)
BEGIN
    SELECT i.*, g.AllowType, g.AllowedValue, g.IsLocked
    FROM spb_PermissionItemsInUserRoles g JOIN spb_PermissionItems i ON i.ItemKey = g.ItemKey
    WHERE g.RoleID = `@RoleID` AND i.ApplicationID = `@ApplicationID`;
END $$

DROP PROCEDURE IF EXISTS spb_PermissionItemsInUserRank_Get $$
-- The rank's grants of the application's items, with the items' columns.
CREATE PROCEDURE spb_PermissionItemsInUserRank_Get(IN `@Rank` INT, IN `@ApplicationID` INT)
BEGIN
    SELECT i.*, g.AllowType, g.AllowedValue, g.IsLocked
    FROM spb_PermissionItemsInUserRanks g JOIN spb_PermissionItems i ON i.ItemKey = g.ItemKey
    WHERE g.`Rank` = `@Rank` AND i.ApplicationID = `@ApplicationID`;
END $$

DELIMITER ;
