using System;
using System.Xml.Serialization;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The upload rules of news items' attachments: the base's attributes on the attachmentSettings
    /// element of Config/Applications/News.config.
    /// </summary>
    [Serializable, XmlRoot("attachmentSettings")]
    public class NewsAttachmentSettings : AttachmentSettings
    {
    }
}
