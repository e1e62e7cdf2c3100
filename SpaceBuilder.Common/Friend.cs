using System;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// One direction of a friendship: FriendUserID is a friend of UserID. A new friend starts as
    /// Friendliness.Friend, visible and in no friend group.
    /// </summary>
    [Serializable]
    public class Friend : ExtendedAttributes
    {
        public int FriendID { get; set; }
        public int UserID { get; set; }
        public int FriendUserID { get; set; }
        public Friendliness Friendliness { get; set; } = Friendliness.Friend;

        /// <summary>
        /// Hidden friends are left out of the friend lists others see.
        /// </summary>
        public bool IsHidden { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;

        /// <summary>
        /// The name UserID gave this friend.
        /// </summary>
        public string NoteName { get; set; } = string.Empty;

        /// <summary>
        /// The friend's user, read through Users (and its cache) on each use; null when the user
        /// does not exist.
        /// </summary>
        public User FriendUser
        {
            get { return Users.GetUser(FriendUserID, false); }
        }

        private List<UserCategory> categories;

        /// <summary>
        /// The friend groups of UserID this friend sits in. A stored friend reads them through
        /// MultiUserCategoryManager on first use; a friend not stored yet (FriendID 0) has none.
        /// </summary>
        public List<UserCategory> Categories
        {
            get
            {
                if (categories == null)
                {
                    if (FriendID > 0)
                        categories = MultiUserCategoryManager.Instance(MultiUserCategoryItemKeys.Instance().Friend()).GetUserCategoriesOfItem(FriendID, false);
                    else
                        categories = new List<UserCategory>();
                }
                return categories;
            }
        }
    }
}
