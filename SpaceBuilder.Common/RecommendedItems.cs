namespace SpaceBuilder.Common
{
    /// <summary>
    /// Recommended items: stored through ServiceDataProvider, with RecommendedItemChange raised for
    /// the service modules.
    /// </summary>
    public static class RecommendedItems
    {
        /// <summary>
        /// Stores a new recommendation (its CommendID is set) and raises RecommendedItemChange.
        /// </summary>
        public static void CreateRecommendedItem(RecommendedItem recommendedItem)
        {
            ServiceDataProvider.Instance().CreateUpdateRecommendedItem(recommendedItem, DataProviderAction.Create);
            ServiceEvents.RecommendedItemChange(recommendedItem, ObjectState.Create);
        }

        /// <summary>
        /// Stores the changed recommendation and raises RecommendedItemChange.
        /// </summary>
        public static void UpdateRecommendedItem(RecommendedItem recommendedItem)
        {
            ServiceDataProvider.Instance().CreateUpdateRecommendedItem(recommendedItem, DataProviderAction.Update);
            ServiceEvents.RecommendedItemChange(recommendedItem, ObjectState.Update);
        }
    }
}
