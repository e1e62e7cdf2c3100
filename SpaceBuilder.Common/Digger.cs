using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A member who digs (recommends) an item, passed to IDiggable.Digg.
    /// </summary>
    [Serializable]
    public class Digger
    {
    }
}
