namespace SpaceBuilder.Caching
{
    /// <summary>
    /// How long CacheRepository keeps an entry. Each name stands for one period, absolute or
    /// sliding; CacheRepository maps them.
    /// </summary>
    public enum CachingExpirationTypes
    {
        /// <summary>Absolute, the default period.</summary>
        Default,
        /// <summary>Absolute, the default period.</summary>
        UseAbsolute,
        /// <summary>Absolute, the default period.</summary>
        UseAsAbsoluteDefaultTime,
        /// <summary>Sliding, the default period.</summary>
        UseSliding,
        /// <summary>Very short, for data that changes all the time.</summary>
        Volatile,
        /// <summary>Short, for data computed from other changing data.</summary>
        Dynamic,
        /// <summary>Short, for lists built from data that others change.</summary>
        ShortTermRelatedData,
        /// <summary>Until a few minutes have passed.</summary>
        UntilMinutesElapsed,
        /// <summary>Sliding, for data that depends on entries the code keeps current.</summary>
        ActiveDependency,
        /// <summary>Sliding, for lists of objects.</summary>
        UsualObjectCollection,
        /// <summary>Sliding, for single objects.</summary>
        SingleObject,
        /// <summary>Sliding, for single objects.</summary>
        UsualSingleObject,
        /// <summary>Sliding, for data that users or administrators change through the site.</summary>
        UserModifiable,
        /// <summary>Absolute, one minute.</summary>
        UntilOneMinute,
        /// <summary>Absolute, two minutes.</summary>
        UntilTwoMinutes,
        /// <summary>Absolute, one hour.</summary>
        UntilOneHour,
        /// <summary>Absolute, for data that a scheduled bulk update changes.</summary>
        UntilNextBulkUpdate,
        /// <summary>Kept until the code replaces it.</summary>
        UntilChanged,
        /// <summary>Kept until the code replaces it.</summary>
        UntilDataUpdated,
        /// <summary>Kept until the code replaces it.</summary>
        UntilCollectionChanged,
        /// <summary>Kept until the code replaces it.</summary>
        UntilGotAndRemovedOrChanged,
        /// <summary>Kept until the code replaces it.</summary>
        UntilOriginalDataChange,
        /// <summary>Long, for data that seldom changes.</summary>
        RelativelyStatic,
        /// <summary>Longest, for data that never changes once written.</summary>
        Immutable,
        /// <summary>Sliding, for single objects that users write through the site.</summary>
        UserDefinedDataSource,
        /// <summary>Sliding, for the ID lists of objects.</summary>
        ObjectData,
        /// <summary>Never expires: kept until the application restarts.</summary>
        UntilAppRestart
    }
}
