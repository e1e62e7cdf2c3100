-- The photo application's tables, as PhotoDataProvider (SqlPhotoDataProvider) reads and writes them.
-- spb_PhotoSections: one album per member (OwnerUserID), with its statistics (spb_PhotoSection_ResetStatistics
-- works them out from the photos and comments). spb_Photos: the photos, each with its picture's record
-- (FileName, ContentType, ContentSize, Width, Height). spb_PhotoComments, spb_PhotoRatings (one rating per
-- member and photo), spb_PhotoMetaData (EXIF entries "Directory:tag"), spb_TagUsersInPhotos (members marked
-- in a photo). spb_PhotoViews and spb_PhotoSectionViews: view counts queued by the counters until
-- spb_Task_Photo_Statistics adds them up.
-- The photo kind of the common tables: members' photo categories (spb_PhotoUserCategories, the columns
-- UserCategoryDataProvider reads) and tags (spb_PhotoUserTags, spb_PhotoSiteTags, spb_PhotosInUserTags).

CREATE TABLE IF NOT EXISTS spb_PhotoSections (
    OwnerUserID INT NOT NULL PRIMARY KEY,
    SectionName VARCHAR(512) NOT NULL DEFAULT '',
    Description VARCHAR(2000) NOT NULL DEFAULT '',
    IsActive BOOLEAN NOT NULL DEFAULT 1,
    EnableSearch BOOLEAN NOT NULL DEFAULT 1,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    MostRecentPostDate DATETIME(3) NULL,
    MostRecentThreadID INT NULL,
    MostRecentThreadSubject VARCHAR(512) NULL,
    MostRecentThreadSummary VARCHAR(512) NULL,
    PhotoCount INT NOT NULL DEFAULT 0,
    CommentCount INT NOT NULL DEFAULT 0,
    Points INT NOT NULL DEFAULT 0,
    HitTimes INT NOT NULL DEFAULT 0,
    StageHitTimes INT NOT NULL DEFAULT 0,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL
);

CREATE TABLE IF NOT EXISTS spb_Photos (
    ThreadID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    OwnerUserID INT NOT NULL,
    UserCategoryID INT NOT NULL DEFAULT 0,
    SiteCategoryID INT NOT NULL DEFAULT 0,
    Author VARCHAR(256) NOT NULL DEFAULT '',
    PostDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    LastRepliedDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    PrivacyStatus INT NOT NULL DEFAULT 30,
    AuditingStatus INT NOT NULL DEFAULT 40,
    IsLocked BOOLEAN NOT NULL DEFAULT 0,
    IsEssential BOOLEAN NOT NULL DEFAULT 0,
    SpecialOrder INT NOT NULL DEFAULT 0,
    StickyDate DATETIME(3) NOT NULL DEFAULT '1753-01-01',
    HitTimes INT NOT NULL DEFAULT 0,
    CommentCount INT NOT NULL DEFAULT 0,
    RssViewTimes INT NOT NULL DEFAULT 0,
    RatingSum INT NOT NULL DEFAULT 0,
    TotalRatings INT NOT NULL DEFAULT 0,
    Subject VARCHAR(512) NOT NULL DEFAULT '',
    Body LONGTEXT NULL,
    UserHostAddress VARCHAR(64) NOT NULL DEFAULT '',
    FileName VARCHAR(512) NOT NULL DEFAULT '',
    ContentType VARCHAR(64) NOT NULL DEFAULT '',
    ContentSize INT NOT NULL DEFAULT 0,
    Height INT NOT NULL DEFAULT 0,
    Width INT NOT NULL DEFAULT 0,
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_Photos_OwnerUserID (OwnerUserID),
    KEY IX_spb_Photos_SiteCategoryID (SiteCategoryID)
);

CREATE TABLE IF NOT EXISTS spb_PhotoComments (
    PostID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    ParentID INT NOT NULL DEFAULT 0,
    ThreadID INT NOT NULL,
    OwnerUserID INT NOT NULL,
    UserID INT NOT NULL,
    Author VARCHAR(64) NOT NULL DEFAULT '',
    Body LONGTEXT NULL,
    IsApproved BOOLEAN NOT NULL DEFAULT 1,
    AuditingStatus INT NOT NULL DEFAULT 40,
    UserHostAddress VARCHAR(64) NOT NULL DEFAULT '',
    PostDate DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    PropertyNames TEXT NULL,
    PropertyValues TEXT NULL,
    KEY IX_spb_PhotoComments_ThreadID (ThreadID),
    KEY IX_spb_PhotoComments_OwnerUserID (OwnerUserID)
);

CREATE TABLE IF NOT EXISTS spb_PhotoRatings (
    ThreadID INT NOT NULL,
    UserID INT NOT NULL,
    Rate INT NOT NULL,
    Author VARCHAR(64) NOT NULL DEFAULT '',
    PRIMARY KEY (ThreadID, UserID)
);

CREATE TABLE IF NOT EXISTS spb_PhotoMetaData (
    ThreadID INT NOT NULL,
    MetaKey VARCHAR(256) NOT NULL,
    MetaType VARCHAR(256) NOT NULL,
    MetaValue TEXT NULL,
    PRIMARY KEY (ThreadID, MetaKey)
);

CREATE TABLE IF NOT EXISTS spb_TagUsersInPhotos (
    ID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
    UserID INT NOT NULL,
    DisplayName VARCHAR(256) NOT NULL DEFAULT '',
    ThreadID INT NOT NULL,
    OperatorUserID INT NOT NULL,
    AreaX INT NOT NULL DEFAULT 0,
    AreaY INT NOT NULL DEFAULT 0,
    AreaWidth INT NOT NULL DEFAULT 0,
    AreaHeight INT NOT NULL DEFAULT 0,
    KEY IX_spb_TagUsersInPhotos_ThreadID (ThreadID)
);

CREATE TABLE IF NOT EXISTS spb_PhotoViews (
    ItemID INT NOT NULL,
    RssViewCount INT NOT NULL DEFAULT 0,
    WebViewCount INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_PhotoSectionViews (
    ItemID INT NOT NULL,
    WebViewCount INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS spb_PhotoUserCategories (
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
    KEY IX_spb_PhotoUserCategories_UserID (UserID)
);

CREATE TABLE IF NOT EXISTS spb_PhotoUserTags (
    UserID INT NOT NULL,
    TagName VARCHAR(64) NOT NULL,
    DateCreated DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3),
    PRIMARY KEY (UserID, TagName)
);

CREATE TABLE IF NOT EXISTS spb_PhotoSiteTags (
    TagName VARCHAR(64) NOT NULL PRIMARY KEY,
    ItemCount INT NOT NULL DEFAULT 0,
    UserCount INT NOT NULL DEFAULT 0,
    LastModified DATETIME(3) NOT NULL DEFAULT CURRENT_TIMESTAMP(3)
);

CREATE TABLE IF NOT EXISTS spb_PhotosInUserTags (
    ItemID INT NOT NULL,
    TagName VARCHAR(64) NOT NULL,
    PRIMARY KEY (ItemID, TagName)
);

-- The points rules of the photo actions (see SpaceBuilder.Common's spb_UserPointItemRoles).
INSERT IGNORE INTO spb_UserPointItemRoles (ItemKey, ItemName, Points) VALUES
    ('RatePhotoThread', '评分照片', 1),
    ('RecommendedPhotoThread', '照片被推荐', 10);
