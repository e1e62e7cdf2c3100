/*
 * Holds attachment upload rules that XmlSerializer maps to XML attributes: allowed extensions, a
 * size figure, image width and height limits and a watermark flag. Extensions is turned into a
 * regular expression that must match a whole file name, and that expression is compiled on first
 * use. Subclasses supply the concrete settings, as the constructor is protected.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace SpaceBuilder.Common
{
    [Serializable]
    public abstract class AttachmentSettings
    {
        /// <summary>
        /// {0} takes the extensions joined by bars, and the anchors make the match cover the whole
        /// name, so "a.zip.exe" fails against "zip".
        /// </summary>
        protected static readonly string basePattern = "^.+\\.(?:{0})$";
        private bool enableWatermark = false;
        private string extensions = "zip,gif,jpg,jpeg,png,bmp,txt,xml";
        private double maxAttachmentSize = 10240;
        /// <summary>
        /// -1 means no width limit. HasMaxImageWidth counts only values above zero, so 0 also means
        /// no limit, and the same holds for height.
        /// </summary>
        private int maxImageWidth = -1;
        private int maxImageHeight = -1;
        private Regex _validationRegex = null;

        protected AttachmentSettings()
        { }

        #region Max sizes

       
        public bool HasMaxSize { get { return HasMaxImageWidth || HasMaxImageHeight; } }

        public bool HasMaxImageWidth { get { return MaxImageWidth > 0; } }

        public bool HasMaxImageHeight { get { return MaxImageHeight > 0; } }

        [XmlAttribute("maxImageWidth")]
        public virtual int MaxImageWidth
        {
            get { return maxImageWidth; }
            set { maxImageWidth = value; }
        }

        [XmlAttribute("maxImageHeight")]
        public virtual int MaxImageHeight
        {
            get { return maxImageHeight; }
            set { maxImageHeight = value; }
        }

        /// <summary>
        /// 是否自动水印
        /// </summary>
        [XmlAttribute("enableWatermark")]
        public virtual bool EnableWatermark
        {
            get { return enableWatermark; }
            set { enableWatermark = value; }
        }

        #endregion

        #region Extensions
        /// <summary>
        /// 附件允许的上传文件类型
        /// </summary>
        [XmlAttribute("extensions")]
        public virtual string Extensions
        {
            get { return extensions; }
            set { extensions = value; }
        }

        #endregion
        /// <summary>
        /// 附件允许上传文件大小
        /// </summary>
        [XmlAttribute(DataType="double",AttributeName="maxAttachmentSize")]
        public double MaxAttachmentSize
        {
            get { return maxAttachmentSize; }
            set { maxAttachmentSize = value; }
        }
        

        #region Validation

        public virtual bool ValidateExtensions
        {
            // The comparison ignores case, so "ALL" also turns the extension check off.
            get { return !(string.Compare("all", this.Extensions, true) == 0); }
        }

        public virtual string ValidationPattern
        {
            get
            {
                // Commas become alternation bars, so the default list gives
                // ^.+\.(?:zip|gif|jpg|jpeg|png|bmp|txt|xml)$. With "all", any name of at least one
                // character matches.
                return this.ValidateExtensions ? string.Format(AttachmentSettings.basePattern, this.Extensions.Replace(',', '|')) : ".+";
            }
        }

        /// <summary>
        /// XmlIgnore keeps the compiled regex out of serialized settings.
        /// </summary>
        [XmlIgnore]
        public Regex ValidationRegex
        {
            get
            {
                // The regex is built on first read with case-insensitive, culture-invariant
                // matching, so "PHOTO.JPG" passes the default list. Later reads reuse this
                // instance.
                if (_validationRegex == null)
                    this._validationRegex = new Regex(this.ValidationPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                return _validationRegex;
            }
        }
        #endregion

        #region private method

        /// <summary>
        /// Splitting on every listed character and joining with an empty separator removes those
        /// characters, so "a,b!c" becomes "abc".
        /// </summary>
        protected static string Encode(string unencoded)
        {
            return string.Join("", unencoded.Split('!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '[', ']', '{', '}', '<', '>', ',', '?', '\\', '/', '\'', '+', '=', '~', '`', '|'));

        }
        #endregion
    }
}
