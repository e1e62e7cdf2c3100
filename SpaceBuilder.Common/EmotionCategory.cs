using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A group of emoticons, read by EmotionManager from a &lt;category&gt; element of the emoticon
    /// file, e.g. &lt;category id="1" directory="default" enabled="true"&gt; with one
    /// &lt;emotion&gt; element per emoticon inside. The images lie in the named directory under
    /// SPBConfig's EmoticonPath.
    /// </summary>
    [Serializable]
    [XmlRoot("category")]
    public class EmotionCategory
    {
        [XmlAttribute("id")]
        public int CategoryID { get; set; }

        [XmlAttribute("directory")]
        public string Directory { get; set; }

        /// <summary>
        /// EmotionManager loads enabled categories only.
        /// </summary>
        [XmlAttribute("enabled")]
        public bool IsEnabled { get; set; }

        private List<Emotion> emotions = new List<Emotion>();

        /// <summary>
        /// Filled by EmotionManager from the category's child elements.
        /// </summary>
        [XmlIgnore]
        public List<Emotion> Emotions
        {
            get { return emotions; }
        }
    }
}
