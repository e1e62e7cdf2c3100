-- Votes, as VoteDataProvider (SqlVoteDataProvider) reads and writes them.
-- spb_VoteThreads: a vote (its question, owner, auditing and privacy status, VoteStaus 0 while it
-- runs and 1 once past its EndDate) with its counts; spb_VoteOptions: its options;
-- spb_VoteRecords: one row per option a voter chose; spb_VoteComments: comments on votes;
-- spb_VoteUserData and spb_VoteSections: the counts of a member's votes and of an owner's votes in
-- a present area, recounted by spb_Task_Vote_Statistics and spb_VoteSection_ResetStatistics.
-- Auditing statuses are AuditingStatuses' numbers: 20 waiting, 30 again, 40 approved.

CREATE TABLE IF NOT EXISTS spb_VoteThreads (
    ThreadID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OwnerID INT NOT NULL DEFAULT 0,
    PresentAreaID INT NOT NULL DEFAULT 0,
    Owner VARCHAR(64) NOT NULL DEFAULT '',
    UserID INT NOT NULL,
    Author VARCHAR(64) NOT NULL DEFAULT '',
    Subject VARCHAR(64) NOT NULL DEFAULT '',
    Body VARCHAR(512) NOT NULL DEFAULT '',
    AuditingStatus INT NOT NULL DEFAULT 40,
    VoteStaus INT NOT NULL DEFAULT 0,
    IsMultiple BOOLEAN NOT NULL DEFAULT 0,
    MaxChooseCount INT NOT NULL DEFAULT 1,
    PrivacyStatus INT NOT NULL DEFAULT 30,
    UserHostAddress VARCHAR(64) NOT NULL DEFAULT '',
    EndDate DATETIME(3) NOT NULL,
    VoterCount INT NOT NULL DEFAULT 0,
    CommentCount INT NOT NULL DEFAULT 0,
    HitTimes INT NOT NULL DEFAULT 0,
    StageHitTimes INT NOT NULL DEFAULT 0,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    KEY IX_spb_VoteThreads_Owner (PresentAreaID, OwnerID),
    KEY IX_spb_VoteThreads_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS spb_VoteOptions (
    OptionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ThreadID INT NOT NULL,
    OptionName VARCHAR(512) NOT NULL DEFAULT '',
    KEY IX_spb_VoteOptions_ThreadID (ThreadID)
);

CREATE TABLE IF NOT EXISTS spb_VoteRecords (
    RecordID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ThreadID INT NOT NULL,
    OptionID INT NOT NULL,
    UserID INT NOT NULL,
    UserDisplayName VARCHAR(256) NOT NULL DEFAULT '',
    IsAnonymousVote BOOLEAN NOT NULL DEFAULT 0,
    KEY IX_spb_VoteRecords_ThreadID (ThreadID),
    KEY IX_spb_VoteRecords_OptionID (OptionID)
);

CREATE TABLE IF NOT EXISTS spb_VoteComments (
    CommentID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ParentID INT NOT NULL DEFAULT 0,
    ThreadID INT NOT NULL,
    PresentAreaID INT NOT NULL DEFAULT 0,
    ThreadOwnerID INT NOT NULL DEFAULT 0,
    UserID INT NOT NULL,
    Author VARCHAR(256) NOT NULL DEFAULT '',
    Body TEXT NOT NULL,
    AuditingStatus INT NOT NULL DEFAULT 40,
    UserHostAddress VARCHAR(64) NOT NULL DEFAULT '',
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    KEY IX_spb_VoteComments_ThreadID (ThreadID),
    KEY IX_spb_VoteComments_ThreadOwnerID (ThreadOwnerID)
);

CREATE TABLE IF NOT EXISTS spb_VoteUserData (
    UserID INT NOT NULL PRIMARY KEY,
    TotalThreadCount INT NOT NULL DEFAULT 0,
    OverdueThreadCount INT NOT NULL DEFAULT 0,
    ProgressThreadCount INT NOT NULL DEFAULT 0,
    MostRecentThreadID INT NOT NULL DEFAULT 0,
    MostRecentSubject VARCHAR(64) NOT NULL DEFAULT '',
    MostRecentDateCreated DATETIME(3) NULL
);

CREATE TABLE IF NOT EXISTS spb_VoteSections (
    SectionID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    PresentAreaID INT NOT NULL,
    OwnerID INT NOT NULL,
    TotalThreadCount INT NOT NULL DEFAULT 0,
    OverdueThreadCount INT NOT NULL DEFAULT 0,
    ProgressThreadCount INT NOT NULL DEFAULT 0,
    UNIQUE KEY IX_spb_VoteSections_Owner (PresentAreaID, OwnerID)
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_VoteThread_CreateUpdateDelete $$
-- @Action 0 creates (the new ID comes back in @ThreadID), 1 updates, 2 deletes the vote with its
-- options, records and comments.
CREATE PROCEDURE spb_VoteThread_CreateUpdateDelete(
    INOUT `@ThreadID` INT, IN `@OwnerID` INT, IN `@PresentAreaID` INT, IN `@Owner` VARCHAR(64), IN `@UserID` INT,
    IN `@Author` VARCHAR(64), IN `@Subject` VARCHAR(64), IN `@Body` VARCHAR(512), IN `@AuditingStatus` INT,
    IN `@VoteStaus` INT, IN `@IsMultiple` BOOLEAN, IN `@MaxChooseCount` INT, IN `@PrivacyStatus` INT,
    IN `@UserHostAddress` VARCHAR(64), IN `@EndDate` DATETIME(3), IN `@Action` INT,
    IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_VoteThreads (OwnerID, PresentAreaID, Owner, UserID, Author, Subject, Body, AuditingStatus, VoteStaus,
            IsMultiple, MaxChooseCount, PrivacyStatus, UserHostAddress, EndDate, PropertyNames, PropertyValues)
        VALUES (`@OwnerID`, `@PresentAreaID`, IFNULL(`@Owner`, ''), `@UserID`, IFNULL(`@Author`, ''), IFNULL(`@Subject`, ''),
            IFNULL(`@Body`, ''), `@AuditingStatus`, `@VoteStaus`, `@IsMultiple`, `@MaxChooseCount`, `@PrivacyStatus`,
            IFNULL(`@UserHostAddress`, ''), `@EndDate`, `@PropertyNames`, `@PropertyValues`);
        SET `@ThreadID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_VoteThreads SET OwnerID = `@OwnerID`, PresentAreaID = `@PresentAreaID`, Owner = IFNULL(`@Owner`, ''),
            UserID = `@UserID`, Author = IFNULL(`@Author`, ''), Subject = IFNULL(`@Subject`, ''), Body = IFNULL(`@Body`, ''),
            AuditingStatus = `@AuditingStatus`, VoteStaus = `@VoteStaus`, IsMultiple = `@IsMultiple`,
            MaxChooseCount = `@MaxChooseCount`, PrivacyStatus = `@PrivacyStatus`, UserHostAddress = IFNULL(`@UserHostAddress`, ''),
            EndDate = `@EndDate`, PropertyNames = `@PropertyNames`, PropertyValues = `@PropertyValues`
        WHERE ThreadID = `@ThreadID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_VoteRecords WHERE ThreadID = `@ThreadID`;
        DELETE FROM spb_VoteOptions WHERE ThreadID = `@ThreadID`;
        DELETE FROM spb_VoteComments WHERE ThreadID = `@ThreadID`;
        DELETE FROM spb_VoteThreads WHERE ThreadID = `@ThreadID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_VoteThread_Get $$
-- The vote, then its options.
CREATE PROCEDURE spb_VoteThread_Get(IN `@ThreadID` INT)
BEGIN
    SELECT * FROM spb_VoteThreads WHERE ThreadID = `@ThreadID`;
    SELECT * FROM spb_VoteOptions WHERE ThreadID = `@ThreadID` ORDER BY OptionID;
END $$

DROP PROCEDURE IF EXISTS spb_VoteThread_UpdateAuditingStatus $$
CREATE PROCEDURE spb_VoteThread_UpdateAuditingStatus(IN `@ThreadID` INT, IN `@AuditingStatus` INT)
BEGIN
    UPDATE spb_VoteThreads SET AuditingStatus = `@AuditingStatus` WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteThread_AddVoterCount $$
CREATE PROCEDURE spb_VoteThread_AddVoterCount(IN `@ThreadID` INT)
BEGIN
    UPDATE spb_VoteThreads SET VoterCount = VoterCount + 1 WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteOption_CreateUpdate $$
-- @Action 0 creates (the new ID comes back in @OptionID), 1 renames the option.
CREATE PROCEDURE spb_VoteOption_CreateUpdate(INOUT `@OptionID` INT, IN `@ThreadID` INT, IN `@OptionName` VARCHAR(512), IN `@Action` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_VoteOptions (ThreadID, OptionName) VALUES (`@ThreadID`, IFNULL(`@OptionName`, ''));
        SET `@OptionID` = LAST_INSERT_ID();
    ELSEIF `@Action` = 1 THEN
        UPDATE spb_VoteOptions SET ThreadID = `@ThreadID`, OptionName = IFNULL(`@OptionName`, '') WHERE OptionID = `@OptionID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_VoteComment_CreateDelete $$
-- @Action 0 creates (the new ID comes back in @CommentID), 2 deletes; both keep the vote's
-- CommentCount.
CREATE PROCEDURE spb_VoteComment_CreateDelete(
    IN `@Action` INT, INOUT `@CommentID` INT, IN `@ParentID` INT, IN `@ThreadID` INT, IN `@PresentAreaID` INT,
    IN `@ThreadOwnerID` INT, IN `@UserID` INT, IN `@Author` VARCHAR(256), IN `@Body` TEXT, IN `@AuditingStatus` INT,
    IN `@UserHostAddress` VARCHAR(64), IN `@PropertyNames` TEXT, IN `@PropertyValues` TEXT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT INTO spb_VoteComments (ParentID, ThreadID, PresentAreaID, ThreadOwnerID, UserID, Author, Body, AuditingStatus,
            UserHostAddress, PropertyNames, PropertyValues)
        VALUES (`@ParentID`, `@ThreadID`, `@PresentAreaID`, `@ThreadOwnerID`, `@UserID`, IFNULL(`@Author`, ''), IFNULL(`@Body`, ''),
            `@AuditingStatus`, IFNULL(`@UserHostAddress`, ''), `@PropertyNames`, `@PropertyValues`);
        SET `@CommentID` = LAST_INSERT_ID();
        UPDATE spb_VoteThreads SET CommentCount = CommentCount + 1 WHERE ThreadID = `@ThreadID`;
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_VoteComments WHERE CommentID = `@CommentID`;
        IF ROW_COUNT() > 0 THEN
            UPDATE spb_VoteThreads SET CommentCount = CommentCount - 1 WHERE ThreadID = `@ThreadID`;
        END IF;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_VoteComment_Get $$
CREATE PROCEDURE spb_VoteComment_Get(IN `@CommentID` INT)
BEGIN
    SELECT * FROM spb_VoteComments WHERE CommentID = `@CommentID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteComment_UpdateAuditingStatus $$
CREATE PROCEDURE spb_VoteComment_UpdateAuditingStatus(IN `@CommentID` INT, IN `@AuditingStatus` INT)
BEGIN
    UPDATE spb_VoteComments SET AuditingStatus = `@AuditingStatus` WHERE CommentID = `@CommentID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteRecord_Create $$
-- Returns the new RecordID.
CREATE PROCEDURE spb_VoteRecord_Create(IN `@UserID` INT, IN `@UserDisplayName` VARCHAR(256), IN `@OptionID` INT,
    IN `@ThreadID` INT, IN `@IsAnonymousVote` BOOLEAN)
BEGIN
    INSERT INTO spb_VoteRecords (ThreadID, OptionID, UserID, UserDisplayName, IsAnonymousVote)
    VALUES (`@ThreadID`, `@OptionID`, `@UserID`, IFNULL(`@UserDisplayName`, ''), IFNULL(`@IsAnonymousVote`, 0));
    SELECT LAST_INSERT_ID() AS RecordID;
END $$

DROP PROCEDURE IF EXISTS spb_Voters_Get $$
-- Each voter of the vote once, in the order they voted.
CREATE PROCEDURE spb_Voters_Get(IN `@ThreadID` INT)
BEGIN
    SELECT UserID FROM spb_VoteRecords WHERE ThreadID = `@ThreadID` GROUP BY UserID ORDER BY MIN(RecordID);
END $$

DROP PROCEDURE IF EXISTS spb_VoteUserData_Create $$
-- A member's counts start at zero; spb_Task_Vote_Statistics fills them.
CREATE PROCEDURE spb_VoteUserData_Create(IN `@UserID` INT)
BEGIN
    INSERT IGNORE INTO spb_VoteUserData (UserID) VALUES (`@UserID`);
END $$

DROP PROCEDURE IF EXISTS spb_VoteUserData_Get $$
CREATE PROCEDURE spb_VoteUserData_Get(IN `@UserID` INT)
BEGIN
    SELECT * FROM spb_VoteUserData WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteUserData_Delete $$
CREATE PROCEDURE spb_VoteUserData_Delete(IN `@UserID` INT)
BEGIN
    DELETE FROM spb_VoteUserData WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteSection_CreateDelete $$
-- @Action 0 creates the owner's section in the area (its counts start at zero), 2 deletes it.
CREATE PROCEDURE spb_VoteSection_CreateDelete(IN `@Action` INT, IN `@PresentAreaID` INT, IN `@OwnerID` INT)
BEGIN
    IF `@Action` = 0 THEN
        INSERT IGNORE INTO spb_VoteSections (PresentAreaID, OwnerID) VALUES (`@PresentAreaID`, `@OwnerID`);
    ELSEIF `@Action` = 2 THEN
        DELETE FROM spb_VoteSections WHERE PresentAreaID = `@PresentAreaID` AND OwnerID = `@OwnerID`;
    END IF;
END $$

DROP PROCEDURE IF EXISTS spb_VoteSection_Get $$
CREATE PROCEDURE spb_VoteSection_Get(IN `@PresentAreaID` INT, IN `@OwnerID` INT)
BEGIN
    SELECT * FROM spb_VoteSections WHERE PresentAreaID = `@PresentAreaID` AND OwnerID = `@OwnerID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteSection_ResetStatistics $$
-- Recounts the section's votes (every section's when @SectionID is NULL): all, closed (VoteStaus 1)
-- and running (VoteStaus 0).
CREATE PROCEDURE spb_VoteSection_ResetStatistics(IN `@SectionID` INT)
BEGIN
    UPDATE spb_VoteSections S SET
        TotalThreadCount = (SELECT COUNT(*) FROM spb_VoteThreads T WHERE T.PresentAreaID = S.PresentAreaID AND T.OwnerID = S.OwnerID),
        OverdueThreadCount = (SELECT COUNT(*) FROM spb_VoteThreads T WHERE T.PresentAreaID = S.PresentAreaID AND T.OwnerID = S.OwnerID AND T.VoteStaus = 1),
        ProgressThreadCount = (SELECT COUNT(*) FROM spb_VoteThreads T WHERE T.PresentAreaID = S.PresentAreaID AND T.OwnerID = S.OwnerID AND T.VoteStaus = 0)
    WHERE `@SectionID` IS NULL OR S.SectionID = `@SectionID`;
END $$

DROP PROCEDURE IF EXISTS spb_VoteThreadView_Add $$
CREATE PROCEDURE spb_VoteThreadView_Add(IN `@ItemID` INT, IN `@WebViewCount` INT)
BEGIN
    UPDATE spb_VoteThreads SET HitTimes = HitTimes + `@WebViewCount`, StageHitTimes = StageHitTimes + `@WebViewCount`
    WHERE ThreadID = `@ItemID`;
END $$

DROP PROCEDURE IF EXISTS spb_Vote_DeleteUserAndReassignContent $$
-- The member's votes, comments and vote records pass to the member named @ReassignUserName; the
-- member's vote data goes.
CREATE PROCEDURE spb_Vote_DeleteUserAndReassignContent(IN `@UserID` INT, IN `@ReassignUserName` VARCHAR(64))
BEGIN
    DECLARE reassignUserID INT DEFAULT (SELECT UserID FROM spb_Users WHERE UserName = `@ReassignUserName`);
    UPDATE spb_VoteThreads SET UserID = reassignUserID, Author = `@ReassignUserName` WHERE UserID = `@UserID`;
    UPDATE spb_VoteComments SET UserID = reassignUserID, Author = `@ReassignUserName` WHERE UserID = `@UserID`;
    UPDATE spb_VoteRecords SET UserID = reassignUserID, UserDisplayName = `@ReassignUserName` WHERE UserID = `@UserID`;
    DELETE FROM spb_VoteUserData WHERE UserID = `@UserID`;
END $$

DROP PROCEDURE IF EXISTS spb_Task_Vote_Statistics $$
-- Closes the votes past their end date, then recounts the members' vote data and the sections.
CREATE PROCEDURE spb_Task_Vote_Statistics()
BEGIN
    UPDATE spb_VoteThreads SET VoteStaus = 1 WHERE VoteStaus = 0 AND EndDate < NOW(3);
    UPDATE spb_VoteUserData U SET
        TotalThreadCount = (SELECT COUNT(*) FROM spb_VoteThreads T WHERE T.UserID = U.UserID),
        OverdueThreadCount = (SELECT COUNT(*) FROM spb_VoteThreads T WHERE T.UserID = U.UserID AND T.VoteStaus = 1),
        ProgressThreadCount = (SELECT COUNT(*) FROM spb_VoteThreads T WHERE T.UserID = U.UserID AND T.VoteStaus = 0),
        MostRecentThreadID = IFNULL((SELECT MAX(ThreadID) FROM spb_VoteThreads T WHERE T.UserID = U.UserID), 0),
        MostRecentSubject = IFNULL((SELECT Subject FROM spb_VoteThreads T WHERE T.UserID = U.UserID ORDER BY ThreadID DESC LIMIT 1), ''),
        MostRecentDateCreated = (SELECT DateCreated FROM spb_VoteThreads T WHERE T.UserID = U.UserID ORDER BY ThreadID DESC LIMIT 1);
    CALL spb_VoteSection_ResetStatistics(NULL);
END $$

DROP PROCEDURE IF EXISTS spb_VoteManageableCounts_Get $$
-- What waits for the administrators: votes waiting for their first audit or for another, and
-- comments waiting; the Club counts only those presented in the clubs' area.
CREATE PROCEDURE spb_VoteManageableCounts_Get(OUT `@PendingThreadCount` INT, OUT `@AgainThreadCount` INT,
    OUT `@PendingCommentCount` INT, OUT `@PendingClubThreadCount` INT, OUT `@AgainClubThreadCount` INT,
    OUT `@PendingClubCommentCount` INT)
BEGIN
    -- The clubs' present area (PresentAreaIDs names the channel's, 1, and none for clubs yet).
    DECLARE clubAreaID INT DEFAULT 3;
    SET `@PendingThreadCount` = (SELECT COUNT(*) FROM spb_VoteThreads WHERE AuditingStatus = 20);
    SET `@AgainThreadCount` = (SELECT COUNT(*) FROM spb_VoteThreads WHERE AuditingStatus = 30);
    SET `@PendingCommentCount` = (SELECT COUNT(*) FROM spb_VoteComments WHERE AuditingStatus = 20);
    SET `@PendingClubThreadCount` = (SELECT COUNT(*) FROM spb_VoteThreads WHERE AuditingStatus = 20 AND PresentAreaID = clubAreaID);
    SET `@AgainClubThreadCount` = (SELECT COUNT(*) FROM spb_VoteThreads WHERE AuditingStatus = 30 AND PresentAreaID = clubAreaID);
    SET `@PendingClubCommentCount` = (SELECT COUNT(*) FROM spb_VoteComments WHERE AuditingStatus = 20 AND PresentAreaID = clubAreaID);
END $$

DELIMITER ;
