/*
 * Describes one appearance of a theme in a present area, filled from the attributes of an XML
 * element. Each optional attribute, when present, overwrites a default value. The directoryName
 * attribute is read without a null check. The path properties join the theme, an appearances
 * folder, the directory name and a file name into relative paths, and ThemeClass looks up the
 * owning theme on every read.
 */
using System;
using System.Xml.Linq;


namespace SpaceBuilder.Common
{
    [Serializable]
    public class ThemeAppearance : SPBEntity
    {
        private int presentAreaID;
        private string directoryName;
        private string roles;
        private string typeName;
        private string theme = string.Empty;
        private string title = string.Empty;
        private string description = string.Empty;
        /// <summary>
        /// This default is used when the element has no cssFileName attribute.
        /// </summary>
        private string cssFileName = "style.css";
        private string previewImage = string.Empty;
        private string logoUrl = string.Empty;
        private string previewLargeImage = string.Empty;
        private int requiredRank = 0;
        private string author = string.Empty;
        private string copyright = string.Empty;
        private string themeVersion = string.Empty;
        private string forProductVersion = string.Empty;
        private string dateCreated = string.Empty;

        /// <summary>
        /// IsEnabled and UserCount are not read from the element. They keep true and 0 unless set
        /// through their properties.
        /// </summary>
        private bool isEnabled = true;
        private int displayOrder = 1;
        private int userCount = 0;

        public ThemeAppearance()
        { }

        /// <summary>
        /// The element must have a directoryName attribute. If it is absent, Attribute returns null
        /// and reading Value throws NullReferenceException. roles and typeName stay null when their
        /// attributes are missing, while the other strings default to empty.
        /// </summary>
        public ThemeAppearance(int presentAreaID, string theme, XElement appearanceElement)
        {
            // presentAreaID and theme come from the arguments, not from the element. theme becomes
            // the first segment of every path property.
            this.presentAreaID = presentAreaID;
            this.theme = theme;
            XAttribute att = appearanceElement.Attribute("directoryName");
            this.directoryName = att.Value;
            att = appearanceElement.Attribute("title");
            if (att != null) this.title = att.Value;
            att = appearanceElement.Attribute("description");
            if (att != null) this.description = att.Value;
            att = appearanceElement.Attribute("cssFileName");
            if (att != null) this.cssFileName = att.Value;
            att = appearanceElement.Attribute("previewImage");
            if (att != null) this.previewImage = att.Value;
            att = appearanceElement.Attribute("previewLargeImage");
            if (att != null) this.previewLargeImage = att.Value;
            att = appearanceElement.Attribute("logoUrl");
            if (att != null) this.logoUrl = att.Value;
            att = appearanceElement.Attribute("roles");
            if (att != null) this.roles = att.Value;
            att = appearanceElement.Attribute("requiredRank");
            // TryParse writes 0 to the field when parsing fails, so requiredRank="high" gives 0,
            // the same as the default.
            if (att != null) int.TryParse(att.Value, out this.requiredRank);
            att = appearanceElement.Attribute("typeName");
            if (att != null) this.typeName = att.Value;
            att = appearanceElement.Attribute("author");
            if (att != null) this.author = att.Value;
            att = appearanceElement.Attribute("copyright");
            if (att != null) this.copyright = att.Value;
            att = appearanceElement.Attribute("themeVersion");
            if (att != null) this.themeVersion = att.Value;
            att = appearanceElement.Attribute("forProductVersion");
            if (att != null) this.forProductVersion = att.Value;
            att = appearanceElement.Attribute("dateCreated");
            if (att != null) this.dateCreated = att.Value;
            att = appearanceElement.Attribute("displayOrder");
            // Here a failed parse replaces the default of 1 with 0: displayOrder="first" gives 0,
            // while an absent attribute keeps 1.
            if (att != null) int.TryParse(att.Value, out this.displayOrder);
        }

        public int PresentAreaID
        {
            get { return presentAreaID; }
            set { presentAreaID = value; }
        }


        public string DirectoryName
        {
            get { return directoryName; }
            set { directoryName = value; }
        }

        public string Theme
        {
            get { return theme; }
            set { theme = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string CssFileName
        {
            get { return cssFileName; }
            set { cssFileName = value; }
        }

        public string PreviewImage
        {
            get { return previewImage; }
            set { previewImage = value; }
        }

        public string LogoUrl
        {
            get { return logoUrl; }
            set { logoUrl = value; }
        }

        public string PreviewLargeImage
        {
            get { return previewLargeImage; }
            set { previewLargeImage = value; }
        }

        public string Roles
        {
            get { return roles; }
            set { roles = value; }
        }

        public int RequiredRank
        {
            get { return requiredRank; }
            set { requiredRank = value; }
        }

        public string TypeName
        {
            get { return typeName; }
            set { typeName = value; }
        }


        public string Author
        {
            get { return author; }
            set { author = value; }
        }

        public string Copyright
        {
            get { return copyright; }
            set { copyright = value; }
        }

        public string ThemeVersion
        {
            get { return themeVersion; }
            set { themeVersion = value; }
        }

        public string ForProductVersion
        {
            get { return forProductVersion; }
            set { forProductVersion = value; }
        }

        public string DateCreated
        {
            get { return dateCreated; }
            set { dateCreated = value; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        public int DisplayOrder
        {
            get { return displayOrder; }
            set { displayOrder = value; }
        }

        public int UserCount
        {
            get { return userCount; }
            set { userCount = value; }
        }

        public Theme ThemeClass
        {
            get
            {
                // The theme is looked up through Themes on every read and is not stored on this
                // object.
                return Themes.GetTheme(this.PresentAreaID, this.Theme, false, false);
            }
        }


        public string CssFileNameWithPath
        {
            // For example, theme "Default", directory "blue" and no cssFileName attribute give
            // "Default/appearances/blue/style.css".
            get { return string.Format("{0}/appearances/{1}/{2}", this.Theme, this.DirectoryName, this.CssFileName); }
        }

        public string PreviewImageWithPath
        {
            // An empty PreviewImage still yields a path, one ending in a slash, such as
            // "Default/appearances/blue/".
            get { return string.Format("{0}/appearances/{1}/{2}", this.Theme, this.DirectoryName, this.PreviewImage); }
        }

        public string PreviewLargeImageWithPath
        {
            // Uses the same layout as the other paths, with PreviewLargeImage as the file name.
            get { return string.Format("{0}/appearances/{1}/{2}", this.Theme, this.DirectoryName, this.PreviewLargeImage); }
        }
    }
}
