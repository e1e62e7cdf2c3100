using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Extended attributes as the store keeps them, in the PropertyNames and PropertyValues
    /// columns: Keys is "Name:S:start:length:" for each attribute and Values holds the values one
    /// after another, each at its start and length.
    /// </summary>
    [Serializable]
    public class SerializerData
    {
        public string Keys { get; set; }

        public string Values { get; set; }
    }
}
