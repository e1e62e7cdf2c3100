using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for advertisements, advertising positions and the links between them. Its
    /// one instance is built from the "AdvertisingDataProvider" entry of SPBConfig's providers on
    /// first use of the type.
    /// </summary>
    public abstract class AdvertisingDataProvider
    {
        public static readonly string AdvertisingDataProviderName = "AdvertisingDataProvider";
        private static AdvertisingDataProvider _defaultInstance = null;

        static AdvertisingDataProvider()
        {
            CreateDefaultAdvertisingDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not an AdvertisingDataProvider, because of the "as" cast.
        /// </summary>
        public static AdvertisingDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultAdvertisingDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider advertisingProvider = config.Providers[AdvertisingDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(advertisingProvider) as AdvertisingDataProvider;
        }

        #region Advertising

        /// <summary>
        /// On Create, sets the advertisement's AdvertisingID.
        /// </summary>
        public abstract void CreateUpdateAdvertising(Advertising advertising, DataProviderAction action);
        public abstract void DeleteAdvertising(int advertisingID);
        public abstract Advertising GetAdvertising(bool readFromWriteDB, int advertisingID);

        /// <summary>
        /// pageIndex is 1-based; a null ownerID drops the owner filter.
        /// </summary>
        public abstract BlockPagingID GetAdvertisingIDs(int maxRecords, int pageSize, int pageIndex, int presentAreaID, int? ownerID);

        /// <summary>
        /// The IDs of the advertisements linked to a position, of one owner or (null) of any, and
        /// with or without the system's own advertisements.
        /// </summary>
        public abstract List<int> GetAdvertisings(bool readFromWriteDB, string positionCode, int? ownerID, bool includeSystem);

        #endregion

        #region Positions of advertising

        public abstract List<AdvertisingPosition> GetPositionsOfAdvertising(int advertisingID);

        /// <summary>
        /// Links the advertisement to the positions with these codes.
        /// </summary>
        public abstract void UpdatePositionsOfAdvertising(int advertisingID, List<string> positionCodes);
        public abstract void DeletePositionsOfAdvertising(int advertisingID);

        #endregion

        #region AdvertisingPosition

        public abstract void CreateUpdateAdvertisingPosition(AdvertisingPosition advertisingPosition, DataProviderAction action);
        public abstract void DeleteAdvertisingPosition(string positionCode);
        public abstract AdvertisingPosition GetAdvertisingPosition(bool readFromWriteDB, string positionCode);

        /// <summary>
        /// A null presentAreaID or allowSystem drops that filter.
        /// </summary>
        public abstract List<string> GetAdvertisingPositionCodes(int? presentAreaID, bool? allowSystem);

        #endregion

        #region helper method

        protected static Advertising PopulateAdvertisingFromIDataReader(IDataReader dr)
        {
            Advertising advertising = new Advertising();
            advertising.AdvertisingID = Convert.ToInt32(dr["AdvertisingID"]);
            advertising.PresentAreaID = Convert.ToInt32(dr["PresentAreaID"]);
            advertising.OwnerID = Convert.ToInt32(dr["OwnerID"]);
            return advertising;
        }

        /// <summary>
        /// UseredAdvertisings is the number of advertisements the row's position holds.
        /// </summary>
        protected static AdvertisingPosition PopulateAdvertisingPositionFromIDataReader(IDataReader dr)
        {
            AdvertisingPosition position = new AdvertisingPosition();
            position.PositionCode = Convert.ToString(dr["PositionCode"]);
            position.PresentAreaID = Convert.ToInt32(dr["PresentAreaID"]);
            position.Width = Convert.ToInt32(dr["Width"]);
            position.Height = Convert.ToInt32(dr["Height"]);
            position.Description = Convert.ToString(dr["Description"]);
            position.Maximum = Convert.ToInt32(dr["Maximum"]);
            position.AllowSystem = Convert.ToBoolean(dr["AllowSystem"]);
            position.ImageUrl = Convert.ToString(dr["ImageUrl"]);
            position.UseredAdvertisings = Convert.ToInt32(dr["UseredAdvertisings"]);
            return position;
        }

        #endregion
    }
}
