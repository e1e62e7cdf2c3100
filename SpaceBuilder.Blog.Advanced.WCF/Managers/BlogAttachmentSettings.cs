using System;
using System.Xml.Serialization;
using SpaceBuilder.Common;

namespace SpaceBuilder.Managers
{
    /// <summary>
    /// The upload rules of blog posts' attachments: the base's attributes on the attachmentSettings
    /// element of Config/Applications/Blog.config.
    /// </summary>
    [Serializable, XmlRoot("attachmentSettings")]
    public class BlogAttachmentSettings : AttachmentSettings
    {
    }
}
