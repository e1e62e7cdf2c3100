namespace SpaceBuilder.Common
{
    /// <summary>
    /// Starts at 1, so a default value of 0 names no degree.
    /// </summary>
    public enum PrivacyDegree
    {
        /// <summary>
        /// 公开
        /// </summary>
        Public =1,
        /// <summary>
        /// 仅仅朋友
        /// </summary>
        Friend=2,
        /// <summary>
        /// 自己可见
        /// </summary>
        Private=3
   }
}
