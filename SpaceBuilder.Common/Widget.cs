/*
 * Models one page widget and converts it to and from an XML module of the form
 * module/modulePrefs/userPrefs/content. The XML constructor reads the modulePrefs attributes into
 * fields, and reads userPref elements into a name-keyed dictionary of UserPrefEntity objects. It
 * also reads the CDATA body of content, and ToXmlString writes the same shape back. Title, URL,
 * shortcut and border settings have no fields of their own; they are read from, and partly written
 * to, that user-preference dictionary by name. The two nested types parse and emit the action and
 * userPref child elements, and the tokens __UP_name__ and __RES_name__ in parameter strings are
 * expanded from user preferences or resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MiroVel.VCard;
using System.Collections;
using System.Text.RegularExpressions;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Widget definition parsed from or serialized to module XML; the ToXmlString output can be
    /// read back by the XElement constructor.
    /// </summary>
    [Serializable]
    public class Widget : SPBEntity
    {
        #region Fields
        private string widgetID;
        private int ownerID = 0;
        private bool isBuiltIn = false;
        private string widgetName = string.Empty;
        /// <summary>
        /// Starts at 9999, but an applicationID attribute that fails to parse sets it to 0, because
        /// int.TryParse writes its out argument even on failure.
        /// </summary>
        private int applicationID = 9999;
        private int presentAreaID;
        private WidgetTypes widgetType;
        private bool readOnly = false;
        private bool isFrozen = false;
        private bool isRepeatableInPage = false;
        private WidgetVisibleRoles visibleRole = WidgetVisibleRoles.All;
        private string description = string.Empty;
        private string author = string.Empty;
        private string authorEmail = string.Empty;
        private string logoUrl = string.Empty;

        private string configFile;
        private MvcActionEntity mvcAction = null;
        /// <summary>
        /// Created on first access by the UserPrefDictionary property; the class reads and writes
        /// it only through that property, so code there never sees null.
        /// </summary>
        private Dictionary<string, UserPrefEntity> userPrefDictionary = null;

        //for widget editor
        private string content = string.Empty;
        //for widget editor
        private string widgetXml = string.Empty;

        #endregion

        /// <summary>
        /// Parses the whole string as one element; malformed XML throws from XElement.Parse before
        /// any field is set.
        /// </summary>
        public Widget(string moduleXml) : this(XElement.Parse(moduleXml)) { }

        /// <summary>
        /// Requires a modulePrefs child; if it is absent, the first Attribute call dereferences
        /// null and throws. Every other element and attribute is optional and leaves its field
        /// default when missing.
        /// </summary>
        public Widget(XElement moduleElement)
        {
            XElement modulePrefsElement = moduleElement.Element("modulePrefs");

            XAttribute attribute = modulePrefsElement.Attribute("isBuiltIn");
            bool isBuiltInValue;
            if (attribute != null)
            {
                // A temporary is used here, so an unparsable value such as "yes" leaves isBuiltIn
                // unchanged instead of forcing it to false.
                if (bool.TryParse(attribute.Value, out isBuiltInValue))
                    IsBuiltIn = isBuiltInValue;
            }

            attribute = modulePrefsElement.Attribute("id");
            if (attribute != null)
                widgetID = attribute.Value;

            attribute = modulePrefsElement.Attribute("name");
            if (attribute != null)
                widgetName = attribute.Value;

            attribute = modulePrefsElement.Attribute("ownerID");
            // TryParse targets the field directly, so an unparsable value resets ownerID to 0.
            if (attribute != null)
                int.TryParse(attribute.Value, out ownerID);

            attribute = modulePrefsElement.Attribute("applicationID");
            if (attribute != null)
                int.TryParse(attribute.Value, out applicationID);

            attribute = modulePrefsElement.Attribute("presentAreaID");
            int presentAreaIDValue;
            if (attribute != null)
            {
                if (int.TryParse(attribute.Value, out presentAreaIDValue))
                    presentAreaID = presentAreaIDValue;
            }

            attribute = modulePrefsElement.Attribute("widgetType");
            if (attribute != null)
                widgetType = (WidgetTypes)Enum.Parse(typeof(WidgetTypes), attribute.Value, true);

            attribute = modulePrefsElement.Attribute("readOnly");
            // On a failed parse TryParse sets the field to false, the same as its default.
            if (attribute != null)
                bool.TryParse(attribute.Value, out readOnly);

            attribute = modulePrefsElement.Attribute("isFrozen");
            if (attribute != null)
                bool.TryParse(attribute.Value, out isFrozen);

            attribute = modulePrefsElement.Attribute("isRepeatableInPage");
            if (attribute != null)
                bool.TryParse(attribute.Value, out isRepeatableInPage);

            attribute = modulePrefsElement.Attribute("description");
            if (attribute != null)
                description = attribute.Value;

            attribute = modulePrefsElement.Attribute("logoUrl");
            if (attribute != null)
                logoUrl = attribute.Value;

            attribute = modulePrefsElement.Attribute("configFile");
            if (attribute != null)
                configFile = attribute.Value;

            attribute = modulePrefsElement.Attribute("visibleRole");
            if (attribute != null)
            {
                // A bad role name is swallowed, leaving visibleRole at All.
                try
                {
                    visibleRole = (WidgetVisibleRoles)
                        Enum.Parse(typeof(WidgetVisibleRoles), attribute.Value, true);
                }
                catch { }
            }

            XElement actionElement;
            // This depends on widgetType having been parsed above; the action element is a child
            // of modulePrefs, not of module, and is ignored for other widget types.
            if (WidgetType == WidgetTypes.Action)
            {
                actionElement = modulePrefsElement.Element("action");
                if (actionElement != null)
                    mvcAction = new MvcActionEntity(actionElement);
            }

            XElement userPrefsElement = moduleElement.Element("userPrefs");
            if (userPrefsElement != null)
            {
                IEnumerable<XElement> elements = userPrefsElement.Elements("userPref");
                foreach (XElement element in elements)
                {
                    UserPrefEntity userPref = new UserPrefEntity(element);
                    if (userPref != null)
                    {
                        // The indexer is used, not Add, so a later userPref with the same name
                        // replaces an earlier one instead of throwing.
                        this.UserPrefDictionary[userPref.Name] = userPref;
                    }
                }
            }

            XElement contentElement = moduleElement.Element("content");
            if (contentElement != null)
            {
                XNode node = contentElement.FirstNode;
                if (node != null)
                {
                    // Only a CDATA node in first position counts. Plain text or a leading element
                    // leaves content empty.
                    if (node.NodeType == System.Xml.XmlNodeType.CDATA)
                    {
                        XCData cData = node as XCData;
                        if (cData != null)
                            content = cData.Value;
                    }
                }
            }

            // Keeps the parsed element re-serialized by XElement.ToString, so formatting may
            // differ from the input text, though the content is the same.
            widgetXml = moduleElement.ToString();
        }

        /// <summary>
        /// Builds a widget in code: applicationID stays 9999 and widgetType keeps its zero default.
        /// The Title, TitleUrl and TitleUrlTargetBlank setters each add a user preference, so the
        /// dictionary starts with three entries.
        /// </summary>
        public Widget(int ownerID, bool isBuiltIn, string widgetID, string widgetName, int presentAreaID,
            string description, string title, string titleUrl,
            bool titleUrlTargetBlank) {

            this.ownerID = ownerID;
            this.isBuiltIn = isBuiltIn;
            this.widgetID = widgetID;
            this.widgetName = widgetName;
            this.presentAreaID = presentAreaID;
            this.description = description;

            this.Title = title;
            this.TitleUrl = titleUrl;
            this.TitleUrlTargetBlank = titleUrlTargetBlank;
        }

        #region Properties
        public string WidgetID
        {
            get { return widgetID; }
            set { widgetID = value; }
        }

        public int OwnerID
        {
            get { return ownerID; }
            set { ownerID = value; }
        }

        public bool IsBuiltIn
        {
            get { return isBuiltIn; }
            set { isBuiltIn = value; }
        }

        public string WidgetName
        {
            get { return widgetName; }
            set { widgetName = value; }
        }

        public int ApplicationID
        {
            get { return applicationID; }
            set { applicationID = value; }
        }

        public int PresentAreaID
        {
            get { return presentAreaID; }
            set { presentAreaID = value; }
        }

        /// <summary>
        /// Has no setter; only the XML constructor can assign it.
        /// </summary>
        public WidgetTypes WidgetType
        {
            get { return widgetType; }
        }

        public bool ReadOnly
        {
            get { return readOnly; }
        }

        public bool IsFrozen
        {
            get { return isFrozen; }
            set { isFrozen = value; }
        }

        public bool IsRepeatableInPage
        {
            get { return isRepeatableInPage; }
        }

        public WidgetVisibleRoles VisibleRole
        {
            get { return visibleRole; }
        }

        public string Description
        {
            get { return description; }
        }

        public string Author
        {
            get { return author; }
        }

        public string AuthorEmail
        {
            get { return authorEmail; }
        }

        public string LogoUrl
        {
            get { return logoUrl; }
        }

        public string ConfigFile
        {
            get { return configFile; }
        }

        public MvcActionEntity MvcAction
        {
            get { return mvcAction; }
        }

        #region Properties stored in UserPref
        /*
             0	 	 	 title	 	 	
             1	 	    titleUrl	 	
             2	 	    titleUrlTargetBlank	 	
             3	 	    titleToolTips	 	
             4	 	    shortcutName	 	
             5	 	    shortcutVisibleRole	 	
             6	 	    shortcutUrl	 	
             7	 	    shortcutUrlTargetBlank	 	
             8	 	    shortcutToolTips	 	
            */

        public string Title
        {
            // Title is the DefaultValue of the "title" user preference; when that entry is absent
            // the result is empty, not null.
            get
            {
                if (this.UserPrefDictionary.ContainsKey("title"))
                    return this.UserPrefDictionary["title"].DefaultValue;
                else
                    return string.Empty;
            }
            // An existing entry is updated in place. Otherwise a required String preference is
            // created, with its display name from the resource manager, so the title is written by
            // ToXmlString.
            set
            {
                if (this.UserPrefDictionary.ContainsKey("title"))
                    this.UserPrefDictionary["title"].DefaultValue = value;
                else
                {
                    UserPrefEntity userPref = new UserPrefEntity("title", ResourceManager.GetString("Widget_UserPref_Title_DisplayName"),
                            WidgetUserPrefDataTypes.String, true);
                    userPref.DefaultValue = value;
                    this.UserPrefDictionary["title"] = userPref;
                }
               
            }
        }

        public string TitleUrl
        {
            get
            {
                if (this.UserPrefDictionary.ContainsKey("titleUrl"))
                    return this.UserPrefDictionary["titleUrl"].DefaultValue;
                else
                    return string.Empty;
            }
            // Follows the same pattern as Title, with key "titleUrl".
            set
            {
                if (this.UserPrefDictionary.ContainsKey("titleUrl"))
                    this.UserPrefDictionary["titleUrl"].DefaultValue = value;
                else
                {
                    UserPrefEntity userPref = new UserPrefEntity("titleUrl", ResourceManager.GetString("Widget_UserPref_TitleUrl_DisplayName"),
                            WidgetUserPrefDataTypes.String, true);
                    userPref.DefaultValue = value;
                    this.UserPrefDictionary["titleUrl"] = userPref;
                }
            }
        }

        public bool TitleUrlTargetBlank
        {
            // Reads the stored string with bool.TryParse. Both "True" from the setter and "true"
            // from XML give true; a missing entry or text such as "1" gives false.
            get
            {
                bool result = false;

                if (this.UserPrefDictionary.ContainsKey("titleUrlTargetBlank"))
                    bool.TryParse(this.UserPrefDictionary["titleUrlTargetBlank"].DefaultValue, out result);

                return result;
            }
            // The flag is stored as "True" or "False" via bool.ToString. The entry is created as a
            // Bool preference that is not required.
            set
            {
                if (this.UserPrefDictionary.ContainsKey("titleUrlTargetBlank"))
                    this.UserPrefDictionary["titleUrlTargetBlank"].DefaultValue = value.ToString();
                else
                {
                    UserPrefEntity userPref = new UserPrefEntity("titleUrlTargetBlank",  ResourceManager.GetString("Widget_UserPref_TitleUrlTargetBlank_DisplayName"),
                            WidgetUserPrefDataTypes.Bool, false);
                    userPref.DefaultValue = value.ToString();
                    this.UserPrefDictionary["titleUrlTargetBlank"] = userPref;
                }
            }
        }

        /// <summary>
        /// This and the shortcut properties are read-only views: the value can only come from a
        /// userPref of that name in the XML or from direct edits to UserPrefDictionary.
        /// </summary>
        public string TitleToolTips
        {
            get
            {
                if (this.UserPrefDictionary.ContainsKey("titleToolTips"))
                    return this.UserPrefDictionary["titleToolTips"].DefaultValue;
                else
                    return string.Empty;
            }
        }

        public string ShortcutName
        {
            get
            {
                if (this.UserPrefDictionary.ContainsKey("shortcutName"))
                    return this.UserPrefDictionary["shortcutName"].DefaultValue;
                else
                    return string.Empty;
            }
        }

        public WidgetVisibleRoles ShortcutVisibleRole
        {
            get
            {
                // Enum.Parse ignores case. A name that doesn't parse, or a null DefaultValue,
                // throws inside the try and falls back to All, the same result as when no entry
                // exists.
                if (this.UserPrefDictionary.ContainsKey("shortcutVisibleRole"))
                {
                    WidgetVisibleRoles visibleRole = WidgetVisibleRoles.All;
                    try
                    {
                        visibleRole = (WidgetVisibleRoles)
                            Enum.Parse(typeof(WidgetVisibleRoles), this.UserPrefDictionary["shortcutVisibleRole"].DefaultValue, true);
                    }
                    catch { }

                    return visibleRole;
                }
                else
                {
                    return WidgetVisibleRoles.All;
                }
            }
        }

        public string ShortcutUrl
        {
            get
            {
                if (this.UserPrefDictionary.ContainsKey("shortcutUrl"))
                    return this.UserPrefDictionary["shortcutUrl"].DefaultValue;
                else
                    return string.Empty;
            }
        }

        public bool ShortcutUrlTargetBlank
        {
            get
            {
                bool result = false;

                // Default false. A present but unparsable value also yields false, since TryParse
                // writes false on failure.
                if (this.UserPrefDictionary.ContainsKey("shortcutUrlTargetBlank"))
                    bool.TryParse(this.UserPrefDictionary["shortcutUrlTargetBlank"].DefaultValue, out result);

                return result;
            }
        }

        public string ShortcutToolTips
        {
            get
            {
                if (this.UserPrefDictionary.ContainsKey("shortcutToolTips"))
                    return this.UserPrefDictionary["shortcutToolTips"].DefaultValue;
                else
                    return string.Empty;
            }
        }

        public bool HasBorder
        {
            get
            {
                // Defaults to true when no "hasBorder" entry exists. If the entry exists but its
                // value does not parse (e.g. "no"), TryParse overwrites result with false, so the
                // border turns off.
                bool result = true;

                if (this.UserPrefDictionary.ContainsKey("hasBorder"))
                    bool.TryParse(this.UserPrefDictionary["hasBorder"].DefaultValue, out result);

                return result;
            }
        }
        #endregion


        /// <summary>
        /// Returns the live dictionary, so callers can add, replace or remove preferences;
        /// ToXmlString emits whatever entries it holds at the time.
        /// </summary>
        public Dictionary<string, UserPrefEntity> UserPrefDictionary
        {
            get 
            { 
                if(userPrefDictionary==null)
                    userPrefDictionary=new Dictionary<string,UserPrefEntity>();
                return userPrefDictionary; 
            }
        }

        #region widget editor
        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        public string WidgetXml
        {
            get { return widgetXml; }
            set { widgetXml = value; }
        }
        #endregion
        #endregion

        #region Methods
        /// <summary>
        /// WidgetID, WidgetName, Description, LogoUrl and every user preference's DefaultValue must
        /// be non-null here, since XAttribute throws ArgumentNullException on a null value. Bool
        /// attributes are written as lowercase "true"/"false", which bool.TryParse in the
        /// constructor reads back.
        /// </summary>
        public string ToXmlString()
        {
            //<modulePrefs ...>
            XName modulePrefsName = "modulePrefs";

            XElement modulePrefs,
                    userPrefs,
                    result;
            modulePrefs = new XElement(modulePrefsName,
                new XAttribute("id", this.WidgetID),
                new XAttribute("name", this.WidgetName),
                new XAttribute("applicationID", this.ApplicationID),
                new XAttribute("presentAreaID", this.PresentAreaID),
                new XAttribute("isBuiltIn", this.IsBuiltIn),
                new XAttribute("widgetType", this.WidgetType.ToString()),
                new XAttribute("readOnly", this.ReadOnly),
                new XAttribute("isFrozen", this.IsFrozen),
                new XAttribute("isRepeatableInPage", this.IsRepeatableInPage),
                new XAttribute("description", this.Description),
                new XAttribute("logoUrl", this.LogoUrl));

            // Default values are left out: a missing visibleRole reads back as All and a missing
            // ownerID as 0. An ownerID of 0 or below is therefore not written.
            if(this.VisibleRole!=WidgetVisibleRoles.All)
                modulePrefs.Add(new XAttribute("visibleRole", this.VisibleRole.ToString()));
            if (this.OwnerID > 0)
                modulePrefs.Add(new XAttribute("ownerID", this.OwnerID));

            // The action element goes inside modulePrefs, which is where the XML constructor looks
            // for it.
            if (this.WidgetType == WidgetTypes.Action && this.MvcAction!=null)
            {
                modulePrefs.Add(this.MvcAction.ToXmlElement());
            }

            //<userPrefs...>
            userPrefs = new XElement("userPrefs");
            // Every preference is written, including ones created by the Title setters, so the
            // title survives a round trip.
            foreach (KeyValuePair<string, UserPrefEntity> item in this.UserPrefDictionary)
            {
                userPrefs.Add(item.Value.ToXmlElement());
            }

            //result
            result = new XElement("module",
                modulePrefs, userPrefs,
                new XElement("content", new XCData(this.Content))
            );

            return result.ToString();
        }

        #region for gadget user prefs
        /// <summary>
        /// Regex.Split with a capture group puts the captured text in the result, so
        /// "a__UP_color__b" splits into ["a","color","b"] and parts[1] is the name. Since .+ is
        /// greedy, "__UP_x__-__UP_y__" captures "x__-__UP_y" as one name. An unknown name returns
        /// the input unchanged.
        /// </summary>
        public string ProcessUserPrefToken(string parameterValue)
        {
            string pattern = "__UP_(.+)__";

            string[] parts = System.Text.RegularExpressions.Regex.Split(parameterValue, pattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // Fewer than two parts means no token matched.
            if (parts.Length > 1)
            {
                string upName = parts[1];
                // The preference's DefaultValue goes in as literal text: its "$" are doubled, so
                // that Regex.Replace reads none of them as a substitution.
                if (this.UserPrefDictionary.ContainsKey(upName))
                    parameterValue = System.Text.RegularExpressions.Regex.Replace(parameterValue, pattern, this.UserPrefDictionary[upName].DefaultValue.Replace("$", "$$"));
            }
            return parameterValue;
        }

        /// <summary>
        /// Works like ProcessUserPrefToken: "t__RES_Hello__" splits to ["t","Hello",""] and the
        /// whole match is replaced with ResourceManager.GetString("Hello", languageCode). This
        /// method has no existence check, so a name that matches is always looked up.
        /// </summary>
        public string ProcessResourceToken(string parameterValue, string languageCode)
        {
            string pattern = "__RES_(.+)__";

            string[] parts = Regex.Split(parameterValue, pattern,
                RegexOptions.IgnoreCase);
            if (parts.Length > 1)
            {
                string resName = parts[1];
                parameterValue = System.Text.RegularExpressions.Regex.Replace(parameterValue, pattern, ResourceManager.GetString(resName, languageCode));
            }
            return parameterValue;
        }
        #endregion
        #endregion

        #region Nested types
        [Serializable]
        public class MvcActionEntity
        {
            private string actionName;
            private string controllerName;
            private Dictionary<string, string> parameters;

            /// <summary>
            /// The name and controller attributes are required, and reading either when absent
            /// throws. A parameter missing name or value is skipped, and a repeated parameter name
            /// makes Parameters.Add throw ArgumentException.
            /// </summary>
            public MvcActionEntity(XElement actionElement)
            {
                XAttribute attribute = actionElement.Attribute("name");
                actionName = attribute.Value;

                attribute = actionElement.Attribute("controller");
                controllerName = attribute.Value;

                IEnumerable<XElement> parameterElements = actionElement.Elements("parameter");
                string name;
                foreach (XElement parameterElement in parameterElements)
                {
                    attribute = parameterElement.Attribute("name");
                    if (attribute != null)
                    {
                        name = attribute.Value;
                        attribute = parameterElement.Attribute("value");
                        if (attribute != null)
                        {
                            Parameters.Add(name, attribute.Value);
                        }                        
                    }
                }
            }

            public MvcActionEntity(string mvcActionExpression)
            {
                if (mvcActionExpression.StartsWith("MvcAction://", StringComparison.InvariantCultureIgnoreCase))
                {
                    mvcActionExpression = mvcActionExpression.Remove(0, 12);

                    string[] segments = mvcActionExpression.Split(new string[] { "||" },
                        StringSplitOptions.RemoveEmptyEntries);

                    // Action and controller segments are required; with fewer, indexing segments[1]
                    // throws IndexOutOfRangeException. Empty segments are removed first, so
                    // "A||||B" still reads as two segments.
                    actionName = segments[0];
                    controllerName = segments[1];

                    // Only the third segment holds parameters; any later segments are ignored.
                    if (segments.Length > 2)
                    {
                        string[] paramStrs = segments[2].Split(new char[] { ',' },
                            StringSplitOptions.RemoveEmptyEntries);
                        string[] paramKeyValues;
                        foreach (var paramStr in paramStrs)
                        {
                            paramKeyValues = paramStr.Split(new char[] { ':' },
                                StringSplitOptions.RemoveEmptyEntries);
                            // Pairs that do not split into exactly two non-empty pieces, such as
                            // "id" or "a:b:c", are dropped. "a::b" becomes ["a","b"] after empty
                            // entries are removed, so it is kept. Later duplicates overwrite
                            // earlier ones.
                            if (paramKeyValues.Length == 2)
                                Parameters[paramKeyValues[0]] = paramKeyValues[1];
                        }
                    }
                }
            }

            public string ActionName
            {
                get { return actionName; }
            }

            public string ControllerName
            {
                get { return controllerName; }
            }

            /// <summary>
            /// Created on first access, so it is never null and can be filled during construction.
            /// </summary>
            public Dictionary<string, string> Parameters
            {
                get {
                    if (parameters == null)
                        parameters = new Dictionary<string, string>();
                    return parameters; }
            }

            /// <summary>
            /// Produces the element read by the XElement constructor, with one parameter child per
            /// entry. ActionName and ControllerName must be non-null, or XAttribute throws.
            /// </summary>
            internal XElement ToXmlElement()
            {
                XName actionName = "action";

                XElement result = new XElement(actionName,
                        new XAttribute("name", this.ActionName),
                        new XAttribute("controller", this.ControllerName)
                    );

                if (this.Parameters != null && this.Parameters.Count > 0)
                {
                    foreach (KeyValuePair<string, string> item in this.Parameters)
                    {
                        result.Add(new XElement("parameter",
                            new XAttribute("name", item.Key),
                            new XAttribute("value", item.Value)));
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// One configurable widget setting: a key, a label, a data type, a current value kept in
        /// DefaultValue, a required flag and, for Enum preferences, the allowed value-to-label
        /// pairs.
        /// </summary>
        [Serializable]
        public class UserPrefEntity
        {
            private string name;
            private string displayName;
            private string defaultValue;
            private WidgetUserPrefDataTypes datatype;
            private Dictionary<string, string> referenceDictionary;
            private bool required = false;

            /// <summary>
            /// The name, displayName and defaultValue attributes are required; a missing one
            /// dereferences null and throws. A missing datatype keeps the enum's zero default, and
            /// an unknown one makes Enum.Parse throw.
            /// </summary>
            public UserPrefEntity(XElement userPrefElement)
            {
                XAttribute attribute = userPrefElement.Attribute("name");
                name = attribute.Value;

                attribute = userPrefElement.Attribute("displayName");
                displayName = attribute.Value;

                attribute = userPrefElement.Attribute("datatype");
                if (attribute != null)
                    datatype = (WidgetUserPrefDataTypes)Enum.Parse(typeof(WidgetUserPrefDataTypes), attribute.Value, true);

                attribute = userPrefElement.Attribute("defaultValue");
                defaultValue = attribute.Value;

                attribute = userPrefElement.Attribute("required");
                if (attribute != null)
                    bool.TryParse(attribute.Value, out required);

                // Choices are read only for Enum preferences; enumValue children of other types
                // are ignored.
                if (datatype == WidgetUserPrefDataTypes.Enum)
                {
                    IEnumerable<XElement> enumValueElements = userPrefElement.Elements("enumValue");
                    string valueStr, displayNameStr;
                    foreach (XElement enumValueElement in enumValueElements)
                    {
                        attribute = enumValueElement.Attribute("value");
                        if (attribute != null)
                        {
                            valueStr = attribute.Value;
                            attribute = enumValueElement.Attribute("displayName");
                            if (attribute != null)
                                displayNameStr = attribute.Value;
                            else
                                displayNameStr = valueStr;
                            // A choice with no displayName shows its own value. A repeated value
                            // replaces the earlier label.
                            this.ReferenceDictionary[valueStr] = displayNameStr;
                        }
                    }
                }
            }
            /// <summary>
            /// Leaves defaultValue null; it must be set before ToXmlElement, as the Widget title
            /// setters do, because a null attribute value throws.
            /// </summary>
            public UserPrefEntity(string name, string displayName, WidgetUserPrefDataTypes datatype, bool required)
            {
                this.name = name;
                this.displayName = displayName;
                this.datatype = datatype;
                this.required = required;
            }

            public string Name
            {
                get { return name; }
            }

            public string DisplayName
            {
                get { return displayName; }
            }

            /// <summary>
            /// The widget's property getters read this as the setting's current value, and the
            /// Title setters write it.
            /// </summary>
            public string DefaultValue
            {
                get { return defaultValue; }
                set { defaultValue = value; }
            }

            public WidgetUserPrefDataTypes Datatype
            {
                get { return datatype; }
            }

            /// <summary>
            /// Created on first access; it is written to XML only for Enum preferences that have at
            /// least one entry.
            /// </summary>
            public Dictionary<string, string> ReferenceDictionary
            {
                get {
                    if (referenceDictionary == null)
                        referenceDictionary = new Dictionary<string, string>();
                    return referenceDictionary; }
            }
            public bool Required
            {
                get { return required; }
                set { required = value; }
            }

            /// <summary>
            /// Mirrors the XML constructor. Datatype is written by enum name and read back with
            /// ignore-case parsing, and Required is written as "true"/"false".
            /// </summary>
            internal XElement ToXmlElement()
            {
                XName userPrefsName = "userPref";

                XElement result = new XElement(userPrefsName,
                        new XAttribute("name", this.Name),
                        new XAttribute("displayName", this.DisplayName),
                        new XAttribute("datatype", this.Datatype.ToString()),
                        new XAttribute("defaultValue", this.DefaultValue),
                        new XAttribute("required", this.Required)
                    );

                if (this.Datatype == WidgetUserPrefDataTypes.Enum && this.ReferenceDictionary.Count>0)
                {
                    foreach (KeyValuePair<string, string> item in this.ReferenceDictionary)
                    {
                        result.Add(new XElement("enumValue",
                            new XAttribute("value", item.Key),
                            new XAttribute("displayName", item.Value)));
                    }
                }

                return result;
            }
        }
        #endregion
    }
}
