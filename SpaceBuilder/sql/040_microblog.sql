-- The micro-blog's posts, topics and short links, as MicroBlogDataProvider (SqlMicroBlogDataProvider)
-- reads and writes them.
-- spb_MicroBlogThreads: the posts; Body is what the author wrote, LinkBody, ForwardBody and
-- UserDataBody the body as shown, forwarded and shown on the author's own pages.
-- spb_MicroBlogTopics: the topics that posts name as #topic#, each text once (in any letter case).
-- spb_ShortUrls: the URLs that posts hold, each once, under an alias of six letters and digits
-- (case-sensitive), with the salt, media type, thumbnail and player that the URL parsers found.

CREATE TABLE IF NOT EXISTS spb_MicroBlogThreads (
    ThreadID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    OwnerUserID INT NOT NULL,
    Body TEXT NOT NULL,
    LinkBody TEXT NOT NULL,
    ForwardBody TEXT NOT NULL,
    UserDataBody TEXT NOT NULL,
    ThumbnailUrl VARCHAR(2048) NOT NULL DEFAULT '',
    PlayUrl VARCHAR(2048) NOT NULL DEFAULT '',
    HasPhoto BOOLEAN NOT NULL DEFAULT 0,
    HasVideo BOOLEAN NOT NULL DEFAULT 0,
    HasMusic BOOLEAN NOT NULL DEFAULT 0,
    PostMode INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_MicroBlogTopics (
    TopicID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    Body VARCHAR(128) NOT NULL,
    UserID INT NOT NULL,
    UNIQUE KEY IX_spb_MicroBlogTopics_Body (Body)
);

CREATE TABLE IF NOT EXISTS spb_ShortUrls (
    Alias VARCHAR(16) CHARACTER SET ascii COLLATE ascii_bin NOT NULL PRIMARY KEY,
    URL VARCHAR(2048) COLLATE utf8mb4_bin NOT NULL,
    UrlSalt VARCHAR(16) NOT NULL DEFAULT '',
    MediaType INT NOT NULL DEFAULT 0,
    ThumbnailUrl VARCHAR(2048) NOT NULL DEFAULT '',
    PlayUrl VARCHAR(2048) NOT NULL DEFAULT '',
    KEY IX_spb_ShortUrls_URL (URL(255))
);

DELIMITER $$

DROP PROCEDURE IF EXISTS spb_MicroBlogThread_Get $$
CREATE PROCEDURE spb_MicroBlogThread_Get(IN `@ThreadID` INT)
BEGIN
    SELECT * FROM spb_MicroBlogThreads WHERE ThreadID = `@ThreadID`;
END $$

DROP PROCEDURE IF EXISTS spb_MicroBlogTopic_GetTopicID $$
CREATE PROCEDURE spb_MicroBlogTopic_GetTopicID(IN `@Topic` VARCHAR(128))
BEGIN
    SELECT TopicID FROM spb_MicroBlogTopics WHERE Body = `@Topic`;
END $$

DROP PROCEDURE IF EXISTS spb_MicroBlogTopic_Create $$
CREATE PROCEDURE spb_MicroBlogTopic_Create(IN `@Body` VARCHAR(128), IN `@UserID` INT, OUT `@TopicID` INT)
BEGIN
    INSERT IGNORE INTO spb_MicroBlogTopics (Body, UserID) VALUES (`@Body`, `@UserID`);
    SET `@TopicID` = (SELECT TopicID FROM spb_MicroBlogTopics WHERE Body = `@Body`);
END $$

DROP PROCEDURE IF EXISTS spb_ShortUrl_Get $$
CREATE PROCEDURE spb_ShortUrl_Get(IN `@Alias` VARCHAR(16))
BEGIN
    SELECT * FROM spb_ShortUrls WHERE Alias = `@Alias`;
END $$

-- Returns the stored link of the URL: the one stored before, else the new one.
DROP PROCEDURE IF EXISTS spb_ShortUrl_Create $$
CREATE PROCEDURE spb_ShortUrl_Create(IN `@Alias` VARCHAR(16), IN `@URL` VARCHAR(2048), IN `@UrlSalt` VARCHAR(16), IN `@MediaType` INT,
    IN `@ThumbnailUrl` VARCHAR(2048), IN `@PlayUrl` VARCHAR(2048))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM spb_ShortUrls WHERE URL = `@URL`) THEN
        INSERT INTO spb_ShortUrls (Alias, URL, UrlSalt, MediaType, ThumbnailUrl, PlayUrl)
        VALUES (`@Alias`, `@URL`, IFNULL(`@UrlSalt`, ''), `@MediaType`, IFNULL(`@ThumbnailUrl`, ''), IFNULL(`@PlayUrl`, ''));
    END IF;
    SELECT * FROM spb_ShortUrls WHERE URL = `@URL`;
END $$

DELIMITER ;

-- The points rules of the micro-blog actions (see SpaceBuilder.Common's spb_UserPointItemRoles).
INSERT IGNORE INTO spb_UserPointItemRoles (ItemKey, ItemName, Points) VALUES
    ('CreateMicroBlogThread', '发布微博', 2),
    ('DeleteMicroBlogThread', '删除微博', -2),
    ('CreateMicroBlogComment', '评论微博', 1),
    ('DeleteMicroBlogComment', '删除微博评论', -1);
