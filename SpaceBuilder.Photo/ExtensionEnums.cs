#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace SpaceBuilder.Photo
{
	#region enum PhotoManageableCounts

	/// <summary>
	/// Manageable statistical information
	/// </summary>
	public enum PhotoManageableCounts
	{
		/// <summary>
		/// PendingThreads, normally as login user's counterparts
		/// </summary>
		PendingThreadCount,

		/// <summary>
		/// AgainThreads, normally as login user's counterparts
		/// </summary>
		AgainThreadCount,

		/// <summary>
		/// PendingComments, normally as login admin's counterparts
		/// </summary>
		PendingCommentCount
	}

	#endregion

	#region enum PhotoSectionActiveStatus

	/// <summary>
	/// Defines PhotoSection visibility for Site
	/// </summary>
	public enum PhotoSectionActiveStatus
	{
		/// <summary>
		/// PhotoSection is Inactive
		/// </summary>
		NotActive = 0,

		/// <summary>
		/// PhotoSection is Active
		/// </summary>
		IsActive = 1
	}

	#endregion

	#region enum PhotoImageType

	/// <summary>
	/// PhotoImageType defines image size used in Site
	/// </summary>
	public enum PhotoImageType
	{
		/// <summary>
		/// Icon type, used in Settings/Section editor
		/// </summary>
		Icon = 1,

		/// <summary>
		/// Thumbnail type, used in List page
		/// </summary>
		Thumbnail = 2,

		/// <summary>
		/// Additional Thumbnail type, used in List page
		/// </summary>
		SecondaryThumbnail,

		/// <summary>
		/// Slideshow type, used in List page
		/// </summary>
		Slideshow,

		/// <summary>
		/// Photo type, used in Detail page
		/// </summary>
		Details,

		/// <summary>
		/// Large type, used when click image in Detail page
		/// </summary>
		Large,

		/// <summary>
		/// Original type, used when download
		/// </summary>
		Original,

        /// <summary>
        /// Asynchronous Slideshow type, used in List page via jQuery
        /// </summary>
        ChannelSlideshow = 11
	}

	#endregion

	#region enum PhotoLinkType

	/// <summary>
	/// Defines which target an image links to
	/// </summary>
	public enum PhotoLinkType
	{
		/// <summary>
		/// No link
		/// </summary>
		Nothing = 0,

		/// <summary>
		/// Link to Detail page
		/// </summary>
		Details = 1,

		/// <summary>
		/// Link to original image
		/// </summary>
		Original = 2
	}

	#endregion

	#region enum PointIntegratedItem

	/// <summary>
	/// Defines Photo part item key point action factor while interacting with other modules like forum.
	/// </summary>
	public enum PhotoIntegratedPointItems
	{
		/// <summary>
		/// Authored PhotoThread count
		/// </summary>
		PhotoCount = 4001,

		/// <summary>
		/// Authored PhotoComment count
		/// </summary>
		CommentCount = 4002,

		/// <summary>
		/// PhotoThread hit times
		/// </summary>
		TotalViews = 4004
	}

	#endregion

	#region enum PhotoBrowseType

	/// <summary>
	/// Defines browsing style of photo list page
	/// </summary>
	public enum PhotoBrowseType
	{
		/// <summary>
		/// Thumbnail with title list page
		/// </summary>
		Thumbnail,

		/// <summary>
		/// Large size image in an not clip area sequence appearance 
		/// </summary>
		ListWall,

		/// <summary>
		/// Large size image at the same clip area in a loop appearance
		/// </summary>
		SlideShow
	}

	#endregion

	#region enum PhotoPostType

	/// <summary>
	/// Defines Post extension type
	/// </summary>
	public enum PhotoPostType
	{
		/// <summary>
		/// PhotoComment
		/// </summary>
		Comment = 1,

		/// <summary>
		/// PhotoThread
		/// </summary>
		Image = 64,

		/// <summary>
		/// TrackBack
		/// </summary>
		Trackback = 8
	}

	#endregion

	#region enum PhotoSortBy

	/// <summary>
	/// Defines sort mode while fetching Thread collection from database
	/// </summary>
	public enum PhotoSortBy
	{
		/// <summary>
		/// Sorted by sticky and thread updated
		/// </summary>
		StickyAndMostRecent = 0,

		/// <summary>
		/// Sorted by thread updated
		/// </summary>
		MostRecent,

		/// <summary>
		/// Sorted by thread replied count
		/// </summary>
		TotalReplies,

		/// <summary>
		/// Sorted by thread hit times
		/// </summary>
		TotalViews,

		/// <summary>
		/// Sorted by thread rating sum
		/// </summary>
		RatingSum
	}

	#endregion

	#region enum PhotoCommentsSortBy

	/// <summary>
	/// Defines sort mode while fetching Post collection from database
	/// </summary>
	public enum PhotoCommentsSortBy
	{
		/// <summary>
		/// Sorted by post date
		/// </summary>
		PostDate = 1
	}

	#endregion

	#region enum PropertyFormat

	/// <summary>
	/// Defines how to covert property value back to form control,
	/// usually used in control bound/html populate or become/load
	/// </summary>
	public enum PropertyFormat
	{
		/// <summary>
		/// Directly cast to fraction , normally used in rating type property
		/// </summary>
		Fraction,

		/// <summary>
		/// Normally like (int)XXX or (decimal)XXX
		/// </summary>
		Decimal,

		/// <summary>
		/// Normally like ((DateTime)XXX).ToString("format")
		/// </summary>
		DateTime,

		/// <summary>
		/// Normally like (string)XXX
		/// </summary>
		String,

		/// <summary>
		/// Normally used in input type text control
		/// </summary>
		StripWhitespace,

		/// <summary>
		/// Normally used in control access cheap in case of some reason
		/// </summary>
		Unicode,

		/// <summary>
		/// Normally used in control access cheap in case of some reason
		/// </summary>
		Base64
	}

	#endregion

	#region RssType

	/// <summary>
	/// Defines Rss listed data type
	/// </summary>
	public enum RssType
	{
		/// <summary>
		/// Categories
		/// </summary>
		Categories,

		/// <summary>
		/// Pictures
		/// </summary>
		Pictures
	}

	#endregion

	#region PhotoSectionsSortBy

	/// <summary>
	/// Defines sort mode while fetching PhotoSection collection from database
	/// </summary>
	public enum PhotoSectionsSortBy
	{
		/// <summary>
		/// Sort by Create date
		/// </summary>
		CreateDate = 1,

		/// <summary>
		/// Sort by SectionUsageType.Points, at currently, it is the same with StageHitTimes
		/// </summary>
		Points = 2,

		/// <summary>
		/// Sort by PhotoCount
		/// </summary>
		PictureCount = 3,

		/// <summary>
		/// Sort by CommentCount
		/// </summary>
		CommentCount = 6,

		/// <summary>
		/// Sort by StageHitTimes
		/// </summary>
		StageHitTimes = 11,

		/// <summary>
		/// Sort by HitTimes
		/// </summary>
		HitTimes = 12
	}

	#endregion

	#region PhotoSectionsSortBy

	/// <summary>
	/// Defines sort mode while fetching PhotoCategory collection from database
	/// </summary>
	public enum PhotoUserCategoriesSortBy
	{
		/// <summary>
		/// Sort by Name
		/// </summary>
		Name = 0,

		/// <summary>
		/// Sort by Name desc
		/// </summary>
		NameDesc = 1,

		/// <summary>
		/// Sort by MostRecentPostDate
		/// </summary>
		MostRecentPostDate = 2,

		/// <summary>
		/// Sort by MostRecentPostDate desc
		/// </summary>
		MostRecentPostDateDesc = 3,

		/// <summary>
		/// Sort by TotalThreads
		/// </summary>
		TotalThreads = 4,

		/// <summary>
		/// Sort by TotalThreads desc
		/// </summary>
		TotalThreadsDesc = 5
	}

	#endregion
}
