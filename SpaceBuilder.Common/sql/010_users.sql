-- Users and roles, as UserDataProvider (SqlUserDataProvider) reads and writes them.
-- A user is a person (UserType 1) or a company (UserType 2); the person's and the company's
-- profile columns are in the same row, the other kind's left empty. Quotas are in KB.

CREATE TABLE IF NOT EXISTS spb_Users (
    UserID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserName VARCHAR(64) NOT NULL,
    UserType INT NOT NULL DEFAULT 1,
    CommonName VARCHAR(64) NOT NULL DEFAULT '',
    Nickname VARCHAR(64) NOT NULL DEFAULT '',
    PrivateEmail VARCHAR(256) NOT NULL DEFAULT '',
    PublicEmail VARCHAR(256) NOT NULL DEFAULT '',
    Mobile VARCHAR(64) NOT NULL DEFAULT '',
    MsnIM VARCHAR(256) NOT NULL DEFAULT '',
    YahooIM VARCHAR(256) NOT NULL DEFAULT '',
    QQIM VARCHAR(64) NOT NULL DEFAULT '',
    SkypeIM VARCHAR(256) NOT NULL DEFAULT '',
    IsContentAdministrator BOOLEAN NOT NULL DEFAULT 0,
    `Rank` INT NOT NULL DEFAULT 0,
    DatabaseQuota INT NOT NULL DEFAULT 0,
    DatabaseQuotaUsed INT NOT NULL DEFAULT 0,
    PersonalHomepage VARCHAR(512) NOT NULL DEFAULT '',
    Language VARCHAR(16) NOT NULL DEFAULT '',
    -- person
    Gender INT NOT NULL DEFAULT 0,
    HomeTel VARCHAR(64) NOT NULL DEFAULT '',
    HomeFax VARCHAR(64) NOT NULL DEFAULT '',
    PersonAddress VARCHAR(512) NOT NULL DEFAULT '',
    PersonPostcode VARCHAR(16) NOT NULL DEFAULT '',
    NowAreaCode VARCHAR(16) NOT NULL DEFAULT '',
    IsOnline BOOLEAN NOT NULL DEFAULT 0,
    Title VARCHAR(128) NOT NULL DEFAULT '',
    CompanyName VARCHAR(256) NOT NULL DEFAULT '',
    WorkTel VARCHAR(64) NOT NULL DEFAULT '',
    CompanyFax VARCHAR(64) NOT NULL DEFAULT '',
    CompanyAddress VARCHAR(512) NOT NULL DEFAULT '',
    CompanyAreaCode VARCHAR(16) NOT NULL DEFAULT '',
    CompanyPostcode VARCHAR(16) NOT NULL DEFAULT '',
    CompanyWebAddress VARCHAR(512) NOT NULL DEFAULT '',
    -- company
    LinkTel VARCHAR(64) NOT NULL DEFAULT '',
    Linkman VARCHAR(64) NOT NULL DEFAULT '',
    LinkmanDuty VARCHAR(128) NOT NULL DEFAULT '',
    Fax VARCHAR(64) NOT NULL DEFAULT '',
    AreaCode VARCHAR(16) NOT NULL DEFAULT '',
    Address VARCHAR(512) NOT NULL DEFAULT '',
    Postcode VARCHAR(16) NOT NULL DEFAULT '',
    -- false while a new account waits for the administrator's approval
    IsApproved BOOLEAN NOT NULL DEFAULT 1,
    -- true while the user's posts are held for moderation, until ModeratedExpiredDate (NULL: until
    -- lifted by hand)
    IsModerated BOOLEAN NOT NULL DEFAULT 0,
    ModeratedExpiredDate DATETIME(3) NULL,
    UNIQUE KEY IX_spb_Users_UserName (UserName)
);

CREATE TABLE IF NOT EXISTS spb_Roles (
    RoleID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    RoleName VARCHAR(256) NOT NULL
);

CREATE TABLE IF NOT EXISTS spb_UsersInRoles (
    UserID INT NOT NULL,
    RoleID INT NOT NULL,
    PRIMARY KEY (UserID, RoleID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_User_Get $$
CREATE PROCEDURE spb_User_Get(IN `@UserID` INT)
BEGIN
    SELECT * FROM spb_Users WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_User_GetByUserName $$
CREATE PROCEDURE spb_User_GetByUserName(IN `@UserName` VARCHAR(64))
BEGIN
    SELECT * FROM spb_Users WHERE UserName = `@UserName`;
END $$

DROP PROCEDURE IF EXISTS spb_User_UpdateDatabaseQuotaUsed $$
CREATE PROCEDURE spb_User_UpdateDatabaseQuotaUsed(IN `@UserID` INT, IN `@DatabaseQuotaUsed` INT)
BEGIN
    UPDATE spb_Users SET DatabaseQuotaUsed = `@DatabaseQuotaUsed` WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_Role_Get $$
CREATE PROCEDURE spb_Role_Get(IN `@RoleID` INT)
BEGIN
    SELECT RoleID, RoleName FROM spb_Roles WHERE RoleID = `@RoleID`;
END $$

DROP PROCEDURE IF EXISTS spb_UsersInRoles_GetRoleIDs $$
-- The roles of a user, in the order of their IDs.
CREATE PROCEDURE spb_UsersInRoles_GetRoleIDs(IN `@UserID` INT)
BEGIN
    SELECT RoleID FROM spb_UsersInRoles WHERE UserID = `@UserID` ORDER BY RoleID;
END $$

DELIMITER ;
