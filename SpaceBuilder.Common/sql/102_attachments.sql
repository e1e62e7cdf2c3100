-- Attachments, as AttachmentDataProvider (SqlAttachmentDataProvider) reads and writes them for the
-- attachment managers of the applications (blog, forum, news, photo, micro-blog): one table, each
-- row marked with the ApplicationKey of the manager that owns it, and each call scoped to its key.
-- AssociateID 0 marks a temporary attachment (uploaded, not yet tied to an item).

CREATE TABLE IF NOT EXISTS spb_Attachments (
    AttachmentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ApplicationKey VARCHAR(64) NOT NULL,
    UserID INT NOT NULL,
    AssociateID INT NOT NULL DEFAULT 0,
    OwnerID INT NOT NULL DEFAULT 0,
    FileName VARCHAR(256) NOT NULL,
    ContentType VARCHAR(128) NOT NULL DEFAULT '',
    ContentSize INT NOT NULL DEFAULT 0,
    Width INT NOT NULL DEFAULT 0,
    Height INT NOT NULL DEFAULT 0,
    IsRemote BOOLEAN NOT NULL DEFAULT 0,
    StorageProviderName VARCHAR(64) NOT NULL DEFAULT '',
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    KEY IX_spb_Attachments_AssociateID (ApplicationKey, AssociateID),
    KEY IX_spb_Attachments_OwnerID (ApplicationKey, OwnerID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Attachment_Create $$
CREATE PROCEDURE spb_Attachment_Create(
    IN `@ApplicationKey` VARCHAR(64), OUT `@AttachmentID` INT, IN `@UserID` INT, IN `@AssociateID` INT, IN `@OwnerID` INT,
    IN `@FileName` VARCHAR(256), IN `@ContentType` VARCHAR(128), IN `@ContentSize` INT, IN `@Width` INT, IN `@Height` INT,
    IN `@IsRemote` BOOLEAN, IN `@StorageProviderName` VARCHAR(64), IN `@DateCreated` DATETIME(3))
BEGIN
    INSERT INTO spb_Attachments (ApplicationKey, UserID, AssociateID, OwnerID, FileName, ContentType, ContentSize,
        Width, Height, IsRemote, StorageProviderName, DateCreated)
    VALUES (`@ApplicationKey`, `@UserID`, `@AssociateID`, `@OwnerID`, `@FileName`, IFNULL(`@ContentType`, ''), `@ContentSize`,
        `@Width`, `@Height`, `@IsRemote`, IFNULL(`@StorageProviderName`, ''), `@DateCreated`);
    SET `@AttachmentID` = LAST_INSERT_ID();
END $$

DROP PROCEDURE IF EXISTS spb_Attachment_Delete $$
CREATE PROCEDURE spb_Attachment_Delete(IN `@ApplicationKey` VARCHAR(64), IN `@AttachmentID` INT)
BEGIN
    DELETE FROM spb_Attachments WHERE ApplicationKey = `@ApplicationKey` AND AttachmentID = `@AttachmentID`;
END $$

DROP PROCEDURE IF EXISTS spb_Attachment_Get $$
CREATE PROCEDURE spb_Attachment_Get(IN `@ApplicationKey` VARCHAR(64), IN `@AttachmentID` INT)
BEGIN
    SELECT * FROM spb_Attachments WHERE ApplicationKey = `@ApplicationKey` AND AttachmentID = `@AttachmentID`;
END $$

DROP PROCEDURE IF EXISTS spb_Attachment_UpdateAssociateID $$
CREATE PROCEDURE spb_Attachment_UpdateAssociateID(IN `@ApplicationKey` VARCHAR(64), IN `@AttachmentID` INT, IN `@AssociateID` INT)
BEGIN
    UPDATE spb_Attachments SET AssociateID = `@AssociateID`
    WHERE ApplicationKey = `@ApplicationKey` AND AttachmentID = `@AttachmentID`;
END $$

DROP PROCEDURE IF EXISTS spb_Attachments_DeleteByAssociateID $$
CREATE PROCEDURE spb_Attachments_DeleteByAssociateID(IN `@ApplicationKey` VARCHAR(64), IN `@AssociateID` INT)
BEGIN
    DELETE FROM spb_Attachments WHERE ApplicationKey = `@ApplicationKey` AND AssociateID = `@AssociateID`;
END $$

DROP PROCEDURE IF EXISTS spb_Attachments_DeleteByOwnerID $$
-- Returns the distinct AssociateIDs of the owner's rows; the manager deletes them by AssociateID,
-- after reading them for the quota refunds.
CREATE PROCEDURE spb_Attachments_DeleteByOwnerID(IN `@ApplicationKey` VARCHAR(64), IN `@OwnerID` INT)
BEGIN
    SELECT DISTINCT AssociateID FROM spb_Attachments WHERE ApplicationKey = `@ApplicationKey` AND OwnerID = `@OwnerID`;
END $$

DROP PROCEDURE IF EXISTS spb_Attachments_GetByAssociateID $$
CREATE PROCEDURE spb_Attachments_GetByAssociateID(IN `@ApplicationKey` VARCHAR(64), IN `@AssociateID` INT)
BEGIN
    SELECT AttachmentID FROM spb_Attachments WHERE ApplicationKey = `@ApplicationKey` AND AssociateID = `@AssociateID`
    ORDER BY AttachmentID;
END $$

DROP PROCEDURE IF EXISTS spb_Attachments_GetTemporaryIDs $$
-- A user's temporary attachments, of one owner or (@OwnerID NULL) of any.
CREATE PROCEDURE spb_Attachments_GetTemporaryIDs(IN `@ApplicationKey` VARCHAR(64), IN `@UserID` INT, IN `@OwnerID` INT)
BEGIN
    SELECT AttachmentID FROM spb_Attachments
    WHERE ApplicationKey = `@ApplicationKey` AND AssociateID = 0 AND UserID = `@UserID`
      AND (`@OwnerID` IS NULL OR OwnerID = `@OwnerID`)
    ORDER BY AttachmentID;
END $$

DELIMITER ;
