namespace SpaceBuilder.Common
{
    /// <summary>
    /// Points that users earn and spend on the site.
    /// </summary>
    public static class Points
    {
        /// <summary>
        /// Records a change of the points the site itself holds from trades with users (such as
        /// gifts sold for points): a positive number adds to them, a negative one takes away.
        /// </summary>
        public static void ChanageSystemTradePoints(int tradePoints, string itemName, string description)
        {
            PointDataProvider.Instance().CreateSystemTradePointRecord(tradePoints, itemName, description);
        }
    }
}
