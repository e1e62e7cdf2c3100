-- The daily jobs and the administration's counts, as ServiceDataProvider (SqlServiceDataProvider)
-- runs them.

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_Users_UpdateModeratedStatus $$
-- Ends the moderation of the users whose moderation period is over.
CREATE PROCEDURE spb_Users_UpdateModeratedStatus()
BEGIN
    UPDATE spb_Users SET IsModerated = 0, ModeratedExpiredDate = NULL
    WHERE IsModerated = 1 AND ModeratedExpiredDate <= NOW(3);
END $$

DROP PROCEDURE IF EXISTS spb_ExecutePerStage $$
-- The changes that fall due within a day: announcements past their expiry and moderations past
-- their end.
CREATE PROCEDURE spb_ExecutePerStage()
BEGIN
    CALL spb_Announcements_UpdateStatus();
    CALL spb_Users_UpdateModeratedStatus();
END $$

DROP PROCEDURE IF EXISTS spb_ExecutePerDay $$
-- The daily routine: the changes that fall due by date, and the recommendations past their deadline
-- deleted.
CREATE PROCEDURE spb_ExecutePerDay()
BEGIN
    CALL spb_ExecutePerStage();
    CALL spb_RecommendedItems_DeleteDelayed();
END $$

DROP PROCEDURE IF EXISTS spb_ServiceManageableCounts_Get $$
-- What waits for the administrator: accounts of persons and of companies waiting for approval,
-- unread private messages to the site's service (UserID -102) that report abuse (MessageType 10),
-- gift exchange applications not yet settled, all unread private messages to the site's service,
-- and guestbook posts waiting for their audit (AuditingStatus 20).
CREATE PROCEDURE spb_ServiceManageableCounts_Get(OUT `@PendingPersonUserCount` INT, OUT `@PendingCompanyUserCount` INT,
    OUT `@ImpeachMessageCount` INT, OUT `@PendingConvertibleGiftExchangeApplyCount` INT, OUT `@NoReadMessageCount` INT,
    OUT `@UserGuestbookCount` INT)
BEGIN
    SET `@PendingPersonUserCount` = (SELECT COUNT(*) FROM spb_Users WHERE UserType = 1 AND IsApproved = 0);
    SET `@PendingCompanyUserCount` = (SELECT COUNT(*) FROM spb_Users WHERE UserType = 2 AND IsApproved = 0);
    SET `@PendingConvertibleGiftExchangeApplyCount` = (SELECT COUNT(*) FROM spb_ConvertibleGiftExchangeApplies WHERE ApplyStatus = 0);
    SET `@ImpeachMessageCount` = (SELECT COUNT(*) FROM spb_PrivateMessageInbox i JOIN spb_PrivateMessages m ON m.ThreadID = i.ThreadID
        WHERE i.UserID = -102 AND i.IsRead = 0 AND m.MessageType = 10);
    SET `@NoReadMessageCount` = (SELECT COUNT(*) FROM spb_PrivateMessageInbox WHERE UserID = -102 AND IsRead = 0);
    SET `@UserGuestbookCount` = (SELECT COUNT(*) FROM spb_UserGuestbookPosts WHERE AuditingStatus = 20);
END $$

DELIMITER ;
