using System;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Reading helpers that the data providers share.
    /// </summary>
    public static class CommonDataProvider
    {
        /// <summary>
        /// The extended attributes of the current row, from its PropertyNames and PropertyValues
        /// columns; NULL reads as empty.
        /// </summary>
        public static SerializerData PopulateSerializerDataFromIDataReader(IDataReader dr)
        {
            SerializerData data = new SerializerData();
            data.Keys = Convert.ToString(dr["PropertyNames"]);
            data.Values = Convert.ToString(dr["PropertyValues"]);
            return data;
        }
    }
}
