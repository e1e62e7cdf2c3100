using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// One change of a member's points; the member's points are the sum of his records.
    /// </summary>
    [Serializable]
    public class UserPointRecord
    {
        public int RecordID { get; set; }
        public int UserID { get; set; }
        public string ItemKey { get; set; }
        public string PointItemName { get; set; }
        public string Description { get; set; }
        public int Points { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
