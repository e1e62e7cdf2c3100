/*
 * A plain serializable record of one school: its ID, name, type, the code and name of its area,
 * and its display order.
 */
using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A school in an area.
    /// </summary>
    [Serializable]
    public class School
    {
        public int SchoolID { get; set; }
        public string SchoolName { get; set; }
        public SchoolTypes SchoolType { get; set; }
        public string AreaCode { get; set; }
        public string AreaName { get; set; }
        public int DisplayOrder { get; set; }
    }
}
