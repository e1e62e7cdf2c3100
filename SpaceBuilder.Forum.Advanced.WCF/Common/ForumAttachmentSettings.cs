using System;
using System.Xml.Serialization;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The upload rules of forum posts' attachments: the base's attributes on the attachmentSettings
    /// element of Config/Applications/Forum.config.
    /// </summary>
    [Serializable, XmlRoot("attachmentSettings")]
    public class ForumAttachmentSettings : AttachmentSettings
    {
    }
}
