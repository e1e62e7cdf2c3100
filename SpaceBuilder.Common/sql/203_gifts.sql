-- The gift store, as ServiceDataProvider (SqlServiceDataProvider) keeps it.
-- spb_ConvertibleGifts: gifts that members exchange their points for; TotalCount in stock,
-- ExchangedCount exchanged so far. spb_ConvertibleGiftExchangeApplies: members' applications to
-- exchange (ApplyStatus: 0 unsettled, 1 accepted, 2 refused, 3 canceled; delivery details in the
-- extended attributes). spb_ConvertibleGiftExchangeRecords: the exchanges made.
-- The paged lists take @PageIndex from 1 and count at most @MaxRecords rows, returned in @TotalRecords.

CREATE TABLE IF NOT EXISTS spb_ConvertibleGifts (
    GiftID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Subject VARCHAR(256) NOT NULL DEFAULT '',
    Body TEXT NULL,
    Price INT NOT NULL DEFAULT 0,
    ImageFileName VARCHAR(256) NOT NULL DEFAULT '',
    IsEnabled BOOLEAN NOT NULL DEFAULT 1,
    DateCreated DATETIME(3) NOT NULL,
    LastModified DATETIME(3) NOT NULL,
    TotalCount INT NOT NULL DEFAULT 0,
    ExchangedCount INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_ConvertibleGiftExchangeApplies (
    ApplyID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    GiftID INT NOT NULL,
    UserID INT NOT NULL,
    UserDisplayName VARCHAR(64) NOT NULL DEFAULT '',
    ApplyStatus INT NOT NULL DEFAULT 0,
    Price INT NOT NULL DEFAULT 0,
    TotalCount INT NOT NULL DEFAULT 0,
    DateCreated DATETIME(3) NOT NULL,
    LastModified DATETIME(3) NOT NULL,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_ConvertibleGiftExchangeApplies_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS spb_ConvertibleGiftExchangeRecords (
    RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    GiftID INT NOT NULL,
    UserID INT NOT NULL,
    UserDisplayName VARCHAR(64) NOT NULL DEFAULT '',
    Price INT NOT NULL DEFAULT 0,
    TotalCount INT NOT NULL DEFAULT 0,
    DateCreated DATETIME(3) NOT NULL,
    KEY IX_spb_ConvertibleGiftExchangeRecords_GiftID (GiftID),
    KEY IX_spb_ConvertibleGiftExchangeRecords_UserID (UserID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGift_CreateUpdateDelete $$
-- @Action 0 creates the gift and returns its @GiftID, 1 updates the gift @GiftID, 2 deletes it.
CREATE PROCEDURE spb_ConvertibleGift_CreateUpdateDelete(IN `@Action` INT, INOUT `@GiftID` INT, IN `@Subject` VARCHAR(256),
    IN `@Body` TEXT, IN `@Price` INT, IN `@ImageFileName` VARCHAR(256), IN `@IsEnabled` BOOLEAN, IN `@TotalCount` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_ConvertibleGifts (Subject, Body, Price, ImageFileName, IsEnabled, DateCreated, LastModified, TotalCount)
        VALUES (IFNULL(`@Subject`, ''), `@Body`, `@Price`, IFNULL(`@ImageFileName`, ''), `@IsEnabled`, NOW(3), NOW(3), `@TotalCount`);
        SET `@GiftID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_ConvertibleGifts SET Subject = IFNULL(`@Subject`, ''), Body = `@Body`, Price = `@Price`,
            ImageFileName = IFNULL(`@ImageFileName`, ''), IsEnabled = `@IsEnabled`, TotalCount = `@TotalCount`, LastModified = NOW(3)
        WHERE GiftID = `@GiftID`;
    ELSE
        DELETE FROM spb_ConvertibleGifts WHERE GiftID = `@GiftID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGift_Get $$
CREATE PROCEDURE spb_ConvertibleGift_Get(IN `@GiftID` INT)
BEGIN
    SELECT * FROM spb_ConvertibleGifts WHERE GiftID = `@GiftID`;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGifts_GetIDsForAdmin $$
-- A page of the gifts whose subject starts with @SubjectKeywords (of all when NULL), the newest first.
CREATE PROCEDURE spb_ConvertibleGifts_GetIDsForAdmin(IN `@SubjectKeywords` VARCHAR(256), IN `@MaxRecords` INT,
    IN `@PageSize` INT, IN `@PageIndex` INT, OUT `@TotalRecords` INT)
BEGIN
    DECLARE skipped INT DEFAULT (`@PageIndex` - 1) * `@PageSize`;
    DECLARE taken INT DEFAULT GREATEST(LEAST(`@PageSize`, `@MaxRecords` - skipped), 0);
    SET `@TotalRecords` = LEAST(`@MaxRecords`, (SELECT COUNT(*) FROM spb_ConvertibleGifts
        WHERE `@SubjectKeywords` IS NULL OR Subject LIKE CONCAT(`@SubjectKeywords`, '%')));
    SELECT GiftID FROM spb_ConvertibleGifts
    WHERE `@SubjectKeywords` IS NULL OR Subject LIKE CONCAT(`@SubjectKeywords`, '%')
    ORDER BY GiftID DESC LIMIT skipped, taken;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGifts_GetIDsSortBy $$
-- At most @MaxRecords enabled gifts priced within the bounds given (NULL: no bound); @SortBy 0 the
-- cheapest first, 1 the most exchanged, 2 the last modified, 3 the newest.
CREATE PROCEDURE spb_ConvertibleGifts_GetIDsSortBy(IN `@SortBy` INT, IN `@MinPrice` INT, IN `@MaxPrice` INT, IN `@MaxRecords` INT)
BEGIN
    SELECT GiftID FROM spb_ConvertibleGifts
    WHERE IsEnabled = 1 AND (`@MinPrice` IS NULL OR Price >= `@MinPrice`) AND (`@MaxPrice` IS NULL OR Price <= `@MaxPrice`)
    ORDER BY CASE WHEN `@SortBy` = 0 THEN Price END,
        CASE WHEN `@SortBy` = 1 THEN ExchangedCount END DESC,
        CASE WHEN `@SortBy` = 2 THEN LastModified END DESC,
        GiftID DESC
    LIMIT `@MaxRecords`;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGiftExchangeApply_CreateUpdate $$
-- @Action 0 creates the application and returns its @ApplyID; 1 updates the status and the extended
-- attributes of the application @ApplyID.
CREATE PROCEDURE spb_ConvertibleGiftExchangeApply_CreateUpdate(IN `@Action` INT, INOUT `@ApplyID` INT, IN `@GiftID` INT,
    IN `@UserID` INT, IN `@UserDisplayName` VARCHAR(64), IN `@ApplyStatus` INT, IN `@Price` INT, IN `@TotalCount` INT,
    IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_ConvertibleGiftExchangeApplies (GiftID, UserID, UserDisplayName, ApplyStatus, Price, TotalCount,
            DateCreated, LastModified, PropertyNames, PropertyValues)
        VALUES (`@GiftID`, `@UserID`, IFNULL(`@UserDisplayName`, ''), `@ApplyStatus`, `@Price`, `@TotalCount`,
            NOW(3), NOW(3), `@PropertyNames`, `@PropertyValues`);
        SET `@ApplyID` = LAST_INSERT_ID();
    ELSE
        UPDATE spb_ConvertibleGiftExchangeApplies SET ApplyStatus = `@ApplyStatus`, PropertyNames = `@PropertyNames`,
            PropertyValues = `@PropertyValues`, LastModified = NOW(3)
        WHERE ApplyID = `@ApplyID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGiftExchangeApply_Delete $$
CREATE PROCEDURE spb_ConvertibleGiftExchangeApply_Delete(IN `@ApplyID` INT)
BEGIN
    DELETE FROM spb_ConvertibleGiftExchangeApplies WHERE ApplyID = `@ApplyID`;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGiftExchangeApply_Get $$
CREATE PROCEDURE spb_ConvertibleGiftExchangeApply_Get(IN `@ApplyID` INT)
BEGIN
    SELECT * FROM spb_ConvertibleGiftExchangeApplies WHERE ApplyID = `@ApplyID`;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGiftExchangeApplies_GetIDs $$
-- A page of the applications of the status and of the user (NULL: any), the newest first.
CREATE PROCEDURE spb_ConvertibleGiftExchangeApplies_GetIDs(IN `@ApplyStatus` INT, IN `@UserID` INT, IN `@MaxRecords` INT,
    IN `@PageSize` INT, IN `@PageIndex` INT, OUT `@TotalRecords` INT)
BEGIN
    DECLARE skipped INT DEFAULT (`@PageIndex` - 1) * `@PageSize`;
    DECLARE taken INT DEFAULT GREATEST(LEAST(`@PageSize`, `@MaxRecords` - skipped), 0);
    SET `@TotalRecords` = LEAST(`@MaxRecords`, (SELECT COUNT(*) FROM spb_ConvertibleGiftExchangeApplies
        WHERE (`@ApplyStatus` IS NULL OR ApplyStatus = `@ApplyStatus`) AND (`@UserID` IS NULL OR UserID = `@UserID`)));
    SELECT ApplyID FROM spb_ConvertibleGiftExchangeApplies
    WHERE (`@ApplyStatus` IS NULL OR ApplyStatus = `@ApplyStatus`) AND (`@UserID` IS NULL OR UserID = `@UserID`)
    ORDER BY ApplyID DESC LIMIT skipped, taken;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGiftExchangeRecord_Create $$
-- Stores the exchange, counts its gifts as exchanged, and returns its @RecordID and @DateCreated.
CREATE PROCEDURE spb_ConvertibleGiftExchangeRecord_Create(OUT `@RecordID` INT, OUT `@DateCreated` DATETIME(3), IN `@GiftID` INT,
    IN `@UserID` INT, IN `@UserDisplayName` VARCHAR(64), IN `@Price` INT, IN `@TotalCount` INT)
BEGIN
    SET `@DateCreated` = NOW(3);
    INSERT INTO spb_ConvertibleGiftExchangeRecords (GiftID, UserID, UserDisplayName, Price, TotalCount, DateCreated)
    VALUES (`@GiftID`, `@UserID`, IFNULL(`@UserDisplayName`, ''), `@Price`, `@TotalCount`, `@DateCreated`);
    SET `@RecordID` = LAST_INSERT_ID();
    UPDATE spb_ConvertibleGifts SET ExchangedCount = ExchangedCount + `@TotalCount` WHERE GiftID = `@GiftID`;
END $$

DROP PROCEDURE IF EXISTS spb_ConvertibleGiftExchangeRecords_Get $$
-- A page of the exchanges of the gift and of the user (NULL: any), the newest first.
CREATE PROCEDURE spb_ConvertibleGiftExchangeRecords_Get(IN `@GiftID` INT, IN `@UserID` INT, IN `@MaxRecords` INT,
    IN `@PageSize` INT, IN `@PageIndex` INT, OUT `@TotalRecords` INT)
BEGIN
    DECLARE skipped INT DEFAULT (`@PageIndex` - 1) * `@PageSize`;
    DECLARE taken INT DEFAULT GREATEST(LEAST(`@PageSize`, `@MaxRecords` - skipped), 0);
    SET `@TotalRecords` = LEAST(`@MaxRecords`, (SELECT COUNT(*) FROM spb_ConvertibleGiftExchangeRecords
        WHERE (`@GiftID` IS NULL OR GiftID = `@GiftID`) AND (`@UserID` IS NULL OR UserID = `@UserID`)));
    SELECT * FROM spb_ConvertibleGiftExchangeRecords
    WHERE (`@GiftID` IS NULL OR GiftID = `@GiftID`) AND (`@UserID` IS NULL OR UserID = `@UserID`)
    ORDER BY RecordID DESC LIMIT skipped, taken;
END $$

DELIMITER ;
