-- The e-mail queue, as EmailDataProvider (SqlEmailDataProvider) reads and writes it. Address
-- lists are comma-separated; EmailPriority is the MailPriority number. A message is due when
-- NextTryTime has come; each failure puts it off by the failure interval (minutes) until it has
-- failed the allowed number of times, when it leaves the queue.

CREATE TABLE IF NOT EXISTS spb_EmailQueue (
    EmailID CHAR(36) NOT NULL PRIMARY KEY,
    EmailTo VARCHAR(2000) NOT NULL,
    EmailCc TEXT NULL,
    EmailBcc TEXT NULL,
    EmailFrom VARCHAR(256) NOT NULL,
    EmailSubject VARCHAR(1024) NOT NULL DEFAULT '',
    EmailBody LONGTEXT NULL,
    EmailPriority INT NOT NULL DEFAULT 0,
    IsBodyHtml BOOLEAN NOT NULL DEFAULT 0,
    NumberOfTries INT NOT NULL DEFAULT 0,
    NextTryTime DATETIME(3) NOT NULL,
    DateCreated DATETIME(3) NOT NULL
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Emails_Enqueue $$
CREATE PROCEDURE spb_Emails_Enqueue(IN `@EmailTo` VARCHAR(2000), IN `@EmailCc` TEXT, IN `@EmailBcc` TEXT, IN `@EmailFrom` VARCHAR(256),
    IN `@EmailSubject` VARCHAR(1024), IN `@EmailBody` LONGTEXT, IN `@EmailPriority` INT, IN `@IsBodyHtml` BOOLEAN)
BEGIN
    INSERT INTO spb_EmailQueue (EmailID, EmailTo, EmailCc, EmailBcc, EmailFrom, EmailSubject, EmailBody, EmailPriority, IsBodyHtml,
        NextTryTime, DateCreated)
    VALUES (UUID(), `@EmailTo`, `@EmailCc`, `@EmailBcc`, `@EmailFrom`, IFNULL(`@EmailSubject`, ''), `@EmailBody`, `@EmailPriority`,
        `@IsBodyHtml`, NOW(3), NOW(3));
END $$

DROP PROCEDURE IF EXISTS spb_Emails_Dequeue $$
-- The messages that are due, the most urgent (High 2, Normal 0, Low 1) and then the oldest first.
CREATE PROCEDURE spb_Emails_Dequeue()
BEGIN
    SELECT EmailID, EmailFrom, EmailTo, EmailCc, EmailBcc, EmailSubject, EmailBody, EmailPriority, IsBodyHtml
    FROM spb_EmailQueue WHERE NextTryTime <= NOW(3)
    ORDER BY FIELD(EmailPriority, 2, 0, 1), DateCreated;
END $$

DROP PROCEDURE IF EXISTS spb_EmailQueue_Failure $$
CREATE PROCEDURE spb_EmailQueue_Failure(IN `@EmailID` CHAR(36), IN `@FailureInterval` INT, IN `@MaxNumberOfTries` INT)
BEGIN
    UPDATE spb_EmailQueue SET NumberOfTries = NumberOfTries + 1, NextTryTime = NOW(3) + INTERVAL `@FailureInterval` MINUTE
    WHERE EmailID = `@EmailID`;
    DELETE FROM spb_EmailQueue WHERE EmailID = `@EmailID` AND NumberOfTries >= `@MaxNumberOfTries`;
END $$

DROP PROCEDURE IF EXISTS spb_EmailQueue_Delete $$
CREATE PROCEDURE spb_EmailQueue_Delete(IN `@EmailID` CHAR(36))
BEGIN
    DELETE FROM spb_EmailQueue WHERE EmailID = `@EmailID`;
END $$

DELIMITER ;
