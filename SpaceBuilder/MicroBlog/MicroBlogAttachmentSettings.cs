using System;
using System.Xml.Serialization;
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The upload rules of the posts' photos: the attachmentSettings element of the micro-blog's
    /// application element (the base's attributes).
    /// </summary>
    [Serializable, XmlRoot("attachmentSettings")]
    public class MicroBlogAttachmentSettings : AttachmentSettings
    {
    }
}
