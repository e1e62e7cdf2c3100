using System;
using System.Xml.Serialization;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An emoticon, read by EmotionManager from an &lt;emotion&gt; element of the emoticon file,
    /// e.g. &lt;emotion code="smile" fileName="smile.gif" description="Smile" /&gt;.
    /// </summary>
    [Serializable]
    [XmlRoot("emotion")]
    public class Emotion
    {
        /// <summary>
        /// The code within its category.
        /// </summary>
        [XmlAttribute("code")]
        public string Code { get; set; }

        [XmlAttribute("fileName")]
        public string FileName { get; set; }

        [XmlAttribute("description")]
        public string Description { get; set; }

        /// <summary>
        /// The code as written in posts, "[categoryID:code]"; set by EmotionManager.
        /// </summary>
        [XmlIgnore]
        public string FormatedCode { get; set; }

        /// <summary>
        /// The image's URL; set by EmotionManager.
        /// </summary>
        [XmlIgnore]
        public string ImageUrl { get; set; }
    }
}
