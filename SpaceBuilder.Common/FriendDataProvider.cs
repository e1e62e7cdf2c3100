/*
 * Defines the abstract contract for storing and querying friend relationships and holds one shared
 * instance of it. The static constructor calls CreateDefaultFriendDataProvider, which looks up the
 * "FriendDataProvider" entry in SPBConfig's providers and builds it through
 * DataProviders.CreateInstance. Instance() then returns that object. Concrete subclasses use the
 * protected Populate helpers to turn data reader rows into FriendConnectPath, Friend and
 * SimpleFriend objects.
 */
using System;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    public abstract class FriendDataProvider
    {
        public static readonly string FriendDataProviderName = "FriendDataProvider";
        static FriendDataProvider _defaultInstance = null;

        /// <summary>
        /// Runs once, before the first use of any static member, so Instance() already holds the
        /// built provider, or null, on its first call.
        /// </summary>
        static FriendDataProvider()
        {
            CreateDefaultFriendDataProvider();
        }

        public static FriendDataProvider Instance()
        {
            return _defaultInstance;
        }

        /// <summary>
        /// Public, so it can be called again to rebuild the shared instance from the current
        /// configuration. If the created object is not a FriendDataProvider, the as cast leaves the
        /// instance null.
        /// </summary>
        public static void CreateDefaultFriendDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider friendProvider = config.Providers[FriendDataProviderName];

            _defaultInstance = DataProviders.CreateInstance(friendProvider) as FriendDataProvider;
        }

        public abstract List<FriendConnectPath> GetConnectPaths(int fromUserID, int degree, int toUserID);
        public abstract int CreateUpdateDeleteFriend(Friend friend, DataProviderAction action);
        public abstract Friend GetFriend(int friendID);
        public abstract BlockPagingID GetFriendIDs(int userID, int? categoryID, Friendliness? friendliness,
                                        int maxRecords, int pageSize, int pageIndex);
        public abstract int GetFriendID(int userID, int friendUserID);
        public abstract BlockPagingID GetFriendIDs(int maxRecords, int userID);
        public abstract List<SimpleFriend> GetSimpleFriends(int userID, bool readFromWriteDB);


        #region helper method

        /// <summary>
        /// Expects ConnectPath, FromUserID, ToUserID, Degree and Distance columns. A NULL numeric
        /// column makes Convert.ToInt32 throw, while a NULL ConnectPath becomes an empty string.
        /// </summary>
        protected static FriendConnectPath PopulateFriendConnectPathFromIDataReader(System.Data.IDataReader dr)
        {
            return new FriendConnectPath()
            {
                ConnectPath = Convert.ToString(dr["ConnectPath"]),
                FromUserID = Convert.ToInt32(dr["FromUserID"]),
                ToUserID = Convert.ToInt32(dr["ToUserID"]),
                Degree = Convert.ToInt32(dr["Degree"]),
                Distance = Convert.ToInt32(dr["Distance"])
            };
        }

        protected static Friend PopulateFriendFromIDataReader(System.Data.IDataReader dr)
        {
            Friend friend = new Friend();
            friend.FriendID = Convert.ToInt32(dr["FriendID"]);
            friend.UserID = Convert.ToInt32(dr["UserID"]);
            friend.FriendUserID = Convert.ToInt32(dr["FriendUserID"]);
            // The stored integer is cast straight to Friendliness, so a value with no named member
            // still casts.
            friend.Friendliness = (Friendliness)Convert.ToInt32(dr["Friendliness"]);
            friend.IsHidden = Convert.ToBoolean(dr["IsHidden"]);
            friend.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            friend.NoteName = Convert.ToString(dr["NoteName"]);
            // Extra properties come from the same row through CommonDataProvider's serializer-data
            // reader, so the result set must carry those columns as well.
            friend.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return friend;
        }

        /// <summary>
        /// Combines friend columns with user columns. The row must also have UserName, CommonName,
        /// Nickname and PrivateEmail, and the last of these is mapped to Email.
        /// </summary>
        protected static SimpleFriend PopulateSimpleFriendFromIDataReader(System.Data.IDataReader dr)
        {
            return new SimpleFriend()
                       {
                           FriendID = Convert.ToInt32(dr["FriendID"]),
                           UserID = Convert.ToInt32(dr["UserID"]),
                           FriendUserID = Convert.ToInt32(dr["FriendUserID"]),
                           Friendliness = (Friendliness)Convert.ToInt32(dr["Friendliness"]),
                           NoteName = Convert.ToString(dr["NoteName"]),
                           UserName = Convert.ToString(dr["UserName"]),
                           CommonName = Convert.ToString(dr["CommonName"]),
                           NickName = Convert.ToString(dr["Nickname"]),
                           Email = Convert.ToString(dr["PrivateEmail"])
                       };
        }

        #endregion
    }
}
