namespace SpaceBuilder.Common
{
    /// <summary>
    /// 朋友度
    /// </summary> 
    public enum Friendliness
    {
        /// <summary>
        /// 不限朋友度
        /// </summary>
        All = 99,
        /// <summary>
        /// 不限朋友度
        /// </summary>
        NotSet = -1,
        /// <summary>
        /// 挚友
        /// </summary>
        BosomFriend = 0, 
        /// <summary>
        /// 好友
        /// </summary>
        GoodFriend = 1, 
        /// <summary>
        /// 朋友
        /// </summary>
        Friend = 2, 
        /// <summary>
        /// 熟人
        /// </summary>
        Acquaintance = 4, 
        /// <summary>
        /// 未见过面
        /// </summary>
        WithoutMeet = 8, 

        /// <summary>
        /// Degree values stay clear of the named levels (-2, -1, 0 to 8, 99), so each stored number
        /// maps to one member only.
        /// </summary>
        Degree1 = 10,
        Degree2 = 20,
        Degree3 = 30,
        Degree31 = 31,
        Degree4 = 40,
        Degree5 = 50,
        Degree6 = 60,
        /// <summary>
        /// Degree31 and Degree61 fall between the tens, so numeric order puts them right after
        /// Degree3 and Degree6.
        /// </summary>
        Degree61 = 61,

        /// <summary>
        /// 自己
        /// </summary>
        Yourself = -2,
    }

  
}
