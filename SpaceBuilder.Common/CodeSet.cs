using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A named list of codes (e.g. job kinds); its entries are CodeItems.
    /// </summary>
    [Serializable]
    public class CodeSet : SPBEntity
    {
        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Whether the items form a tree.
        /// </summary>
        public bool IsMultilevel { get; set; }

        /// <summary>
        /// Whether administrators may add and delete items, and edit them.
        /// </summary>
        public bool AllowAddDelete { get; set; }
        public bool AllowEdit { get; set; }
    }
}
