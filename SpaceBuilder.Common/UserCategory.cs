/*
 * Holds one user-owned category as a serializable record: plain fields for its identity, text,
 * order, item count, dates and privacy, plus two values kept in the inherited extended-attribute
 * store. Ordering and equality both look at CategoryID alone, so two categories with the same ID
 * compare as 0 and are Equals whatever their other fields hold.
 */
using System;

using SpaceBuilder.Caching;
using SpaceBuilder.BaseProvider;
using SpaceBuilder.ServiceProvider;
using SpaceBuilder.DataProviderFactory;

namespace SpaceBuilder.Common
{
	[Serializable]
	public class UserCategory : ExtendedAttributes, IComparable
	{
		private int categoryID;
		public int CategoryID
		{
			get { return categoryID; }
			set { categoryID = value; }
		}		
		
		private int userID;
		public int UserID
		{
			get { return userID; }
			set { userID = value; }
		}

		private string categoryName;
		public string CategoryName
		{
			get { return categoryName; }
			set { categoryName = value; }
		}		
		
		private string description = string.Empty;
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		private int displayOrder = 0;
		public int DisplayOrder
		{
			get { return displayOrder; }
			set { displayOrder = value; }
		}		
		
		private int itemCount = 0;
		public int ItemCount
		{
			get { return itemCount; }
			set { itemCount = value; }
		}		

		/// <summary>
		/// Starts at DateTime.MinValue until a caller sets a date.
		/// </summary>
		private DateTime mostRecentUpdateDate = DateTime.MinValue;
		public DateTime MostRecentUpdateDate
		{
			get { return mostRecentUpdateDate; }
			set { mostRecentUpdateDate = value; }
		}
		
		private DateTime dateCreated;
		public DateTime DateCreated
		{
			get { return dateCreated; }
			set { dateCreated = value; }
		}
		
		private PrivacyStatuses privacyStatus = PrivacyStatuses.Public;
		public PrivacyStatuses PrivacyStatus
		{
			get { return privacyStatus; }
			set { privacyStatus = value; }
		}

		/// <summary>
		/// Stored as text under the key featuredItemID and read back through GetInt, with 0 as its
		/// default.
		/// </summary>
		public int FeaturedItemID
		{
			get { return GetInt("featuredItemID", 0); }
			set {SetExtendedAttribute("featuredItemID", value.ToString()); }
		}
		
		public string Password
		{
			// Kept as text under the key Password, with an empty string as its default.
			get { return GetString("Password", string.Empty); }  
			set {SetExtendedAttribute("Password", value); }
		}
		
		/// <summary>
		/// Orders by CategoryID: 0 for the same CategoryID, and -1 for null or another type.
		/// </summary>
		public int CompareTo(object obj)
		{
			UserCategory userCategory = obj as UserCategory;
			if (userCategory != null)
			{
				return this.CategoryID.CompareTo(userCategory.CategoryID);
			}
			return -1;
		}

		/// <summary>
		///  check if two object are equaled
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			UserCategory userCategory = obj as UserCategory;
			// Only CategoryID is compared; a null argument or one that is not a UserCategory gives
			// false.
			if (userCategory != null && userCategory.CategoryID == this.CategoryID)
				return true;		
			return false;
		}
	}
}
