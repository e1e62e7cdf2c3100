/*
 * Serializable, lightweight friend record built on UserIdentifier. The constructor copies the
 * friendship's ids, friendliness and note name from a Friend. It also copies the friend's display
 * names when the Friend has its FriendUser loaded.
 */
using System;
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Common.Collections;

namespace SpaceBuilder.Common
{
    [Serializable]
    public class SimpleFriend : UserIdentifier
    {
        public SimpleFriend() { }

        /// <summary>
        /// friend must not be null. When FriendUser is null, CommonName, NickName and UserName keep
        /// their defaults.
        /// </summary>
        public SimpleFriend(Friend friend)
        {
            this.friendID = friend.FriendID;
            this.friendUserID = friend.FriendUserID;
            this.userID = friend.UserID;
            this.friendliness = friend.Friendliness;
            this.noteName = friend.NoteName;
            if (friend.FriendUser != null)
            {
                this.CommonName = friend.FriendUser.CommonName;
                this.NickName = friend.FriendUser.NickName;
                this.UserName = friend.FriendUser.UserName;
            }
        }

        private int friendID;

        public int FriendID
        {
            get { return friendID; }
            set { friendID = value; }
        }

        private int userID;

        public int UserID
        {
            get { return userID; }
            set { userID = value; }
        }

        private int friendUserID;

        public int FriendUserID
        {
            get { return friendUserID; }
            set { friendUserID = value; }
        }

        private string noteName;

        public string NoteName
        {
            get { return noteName; }
            set { noteName = value; }
        }

        /// <summary>
        /// Starts as Friendliness.Friend, which is the value an instance from the parameterless
        /// constructor keeps.
        /// </summary>
        private Friendliness friendliness = Friendliness.Friend;

        public Friendliness Friendliness
        {
            get { return friendliness; }
            set { friendliness = value; }
        }

        private List<int> categoryIDs;

        /// <summary>
        /// Created on first read, so it is never null. With no setter, callers fill the list in
        /// place. The Friend constructor does not copy any categories into it.
        /// </summary>
        public List<int> CategoryIDs
        {
            get
            {
                if (categoryIDs == null) categoryIDs = new List<int>();
                return categoryIDs;
            }
        }
    }
}//namespace SpaceBuilder.Common
