using System.Collections.Generic;
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// Formats a post's body before it is stored; returns the IDs of the members the post names.
    /// </summary>
    public delegate List<int> MicroBlogBodyEventHandler(MicroBlogThread thread, GlobalEventArgs e);
}
