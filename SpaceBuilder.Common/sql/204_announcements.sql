-- Announcements, as ServiceDataProvider (SqlServiceDataProvider) keeps them.
-- spb_Announcements: the site's announcements of each present area. AnnouncementStatus: 0
-- unpublished, 1 published, 2 expired; a published one expires once its DateExpired has passed
-- (spb_Announcements_UpdateStatus). HitTimes counts its views.

CREATE TABLE IF NOT EXISTS spb_Announcements (
    ThreadID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PresentAreaID INT NOT NULL DEFAULT 0,
    Subject VARCHAR(256) NOT NULL DEFAULT '',
    SubjectStyle VARCHAR(256) NOT NULL DEFAULT '',
    IsHyperLink BOOLEAN NOT NULL DEFAULT 0,
    HyperLinkUrl VARCHAR(512) NOT NULL DEFAULT '',
    Body TEXT NULL,
    AnnouncementStatus INT NOT NULL DEFAULT 0,
    ReleaseDate DATETIME(3) NOT NULL,
    DateExpired DATETIME(3) NOT NULL,
    DateCreated DATETIME(3) NOT NULL,
    LastModified DATETIME(3) NOT NULL,
    UserID INT NOT NULL DEFAULT 0,
    IPAddress VARCHAR(64) NOT NULL DEFAULT '',
    HitTimes INT NOT NULL DEFAULT 0,
    IsSticky BOOLEAN NOT NULL DEFAULT 0,
    DisplayOrder INT NOT NULL DEFAULT 0,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Announcement_CreateUpdateDelete $$
-- @Action 0 creates the announcement and returns its @ThreadID, 1 updates the announcement @ThreadID
-- (its present area stays), 2 deletes it.
CREATE PROCEDURE spb_Announcement_CreateUpdateDelete(IN `@Action` INT, INOUT `@ThreadID` INT, IN `@PresentAreaID` INT,
    IN `@Subject` VARCHAR(256), IN `@SubjectStyle` VARCHAR(256), IN `@IsHyperLink` BOOLEAN, IN `@HyperLinkUrl` VARCHAR(512),
    IN `@Body` TEXT, IN `@AnnouncementStatus` INT, IN `@ReleaseDate` DATETIME(3), IN `@DateExpired` DATETIME(3),
    IN `@UserID` INT, IN `@IPAddress` VARCHAR(64), IN `@IsSticky` BOOLEAN, IN `@DisplayOrder` INT,
    IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_Announcements (PresentAreaID, Subject, SubjectStyle, IsHyperLink, HyperLinkUrl, Body, AnnouncementStatus,
            ReleaseDate, DateExpired, DateCreated, LastModified, UserID, IPAddress, IsSticky, DisplayOrder, PropertyNames, PropertyValues)
        VALUES (`@PresentAreaID`, IFNULL(`@Subject`, ''), IFNULL(`@SubjectStyle`, ''), `@IsHyperLink`, IFNULL(`@HyperLinkUrl`, ''),
            `@Body`, `@AnnouncementStatus`, `@ReleaseDate`, `@DateExpired`, NOW(3), NOW(3), `@UserID`, IFNULL(`@IPAddress`, ''),
            `@IsSticky`, `@DisplayOrder`, `@PropertyNames`, `@PropertyValues`);
        SET `@ThreadID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_Announcements SET Subject = IFNULL(`@Subject`, ''), SubjectStyle = IFNULL(`@SubjectStyle`, ''),
            IsHyperLink = `@IsHyperLink`, HyperLinkUrl = IFNULL(`@HyperLinkUrl`, ''), Body = `@Body`,
            AnnouncementStatus = `@AnnouncementStatus`, ReleaseDate = `@ReleaseDate`, DateExpired = `@DateExpired`,
            LastModified = NOW(3), IsSticky = `@IsSticky`, DisplayOrder = `@DisplayOrder`,
            PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE ThreadID = `@ThreadID`;
    ELSE
        DELETE FROM spb_Announcements WHERE ThreadID = `@ThreadID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_Announcement_Get $$
-- The announcement, with the ID and subject of the next (newer) and of the previous published
-- announcement of its present area, 0 and '' when there is none.
CREATE PROCEDURE spb_Announcement_Get(IN `@ThreadID` INT)
BEGIN
    SELECT a.*,
        IFNULL(n.ThreadID, 0) AS NextThreadID, IFNULL(n.Subject, '') AS NextThreadSubject,
        IFNULL(p.ThreadID, 0) AS PrevThreadID, IFNULL(p.Subject, '') AS PrevThreadSubject
    FROM spb_Announcements a
    LEFT JOIN spb_Announcements n ON n.ThreadID = (SELECT MIN(ThreadID) FROM spb_Announcements
        WHERE ThreadID > a.ThreadID AND PresentAreaID = a.PresentAreaID AND AnnouncementStatus = 1)
    LEFT JOIN spb_Announcements p ON p.ThreadID = (SELECT MAX(ThreadID) FROM spb_Announcements
        WHERE ThreadID < a.ThreadID AND PresentAreaID = a.PresentAreaID AND AnnouncementStatus = 1)
    WHERE a.ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_Announcements_GetIDs $$
-- A page of the announcements of the present area and of the status (NULL: any) whose subject starts
-- with @SubjectKeywords (NULL: any): the sticky ones first, then in display order, the newest first.
-- @PageIndex starts at 1; at most @MaxRecords count, returned in @TotalRecords.
CREATE PROCEDURE spb_Announcements_GetIDs(IN `@PresentAreaID` INT, IN `@AnnouncementStatus` INT,
    IN `@SubjectKeywords` VARCHAR(256), IN `@MaxRecords` INT, IN `@PageSize` INT, IN `@PageIndex` INT, OUT `@TotalRecords` INT)
BEGIN
    DECLARE skipped INT DEFAULT (`@PageIndex` - 1) * `@PageSize`;
    DECLARE taken INT DEFAULT GREATEST(LEAST(`@PageSize`, `@MaxRecords` - skipped), 0);
    SET `@TotalRecords` = LEAST(`@MaxRecords`, (SELECT COUNT(*) FROM spb_Announcements
        WHERE (`@PresentAreaID` IS NULL OR PresentAreaID = `@PresentAreaID`)
            AND (`@AnnouncementStatus` IS NULL OR AnnouncementStatus = `@AnnouncementStatus`)
            AND (`@SubjectKeywords` IS NULL OR Subject LIKE CONCAT(`@SubjectKeywords`, '%'))));
    SELECT ThreadID FROM spb_Announcements
    WHERE (`@PresentAreaID` IS NULL OR PresentAreaID = `@PresentAreaID`)
        AND (`@AnnouncementStatus` IS NULL OR AnnouncementStatus = `@AnnouncementStatus`)
        AND (`@SubjectKeywords` IS NULL OR Subject LIKE CONCAT(`@SubjectKeywords`, '%'))
    ORDER BY IsSticky DESC, DisplayOrder, ThreadID DESC LIMIT skipped, taken;
END $$

DROP PROCEDURE IF EXISTS spb_Announcement_IncreaseHitTimes $$
CREATE PROCEDURE spb_Announcement_IncreaseHitTimes(IN `@ThreadID` INT, IN `@Count` INT)
BEGIN
    UPDATE spb_Announcements SET HitTimes = HitTimes + `@Count` WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_Announcements_UpdateStatus $$
-- Expires the published announcements whose expiry date has passed.
CREATE PROCEDURE spb_Announcements_UpdateStatus()
BEGIN
    UPDATE spb_Announcements SET AnnouncementStatus = 2
    WHERE AnnouncementStatus = 1 AND DateExpired <= NOW(3);
END $$

DELIMITER ;
