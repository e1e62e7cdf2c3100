using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An operation of an application that can be granted, named by its key.
    /// </summary>
    [Serializable]
    public class OperationItem
    {
        public int ApplicationID { get; set; }
        public string ItemKey { get; set; }
    }
}
