using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's texts in each language, from Languages/{language}/Resources.xml under the site
    /// root: &lt;resources&gt;&lt;resource name=".."&gt;text&lt;/resource&gt;&lt;/resources&gt;.
    /// Each file is read once.
    /// </summary>
    public static class ResourceManager
    {
        private static Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
        private static readonly object lockObject = new object();

        /// <summary>
        /// The text in the site's default language.
        /// </summary>
        public static string GetString(string name)
        {
            return GetString(name, SiteSettingsManager.GetSiteSettings().DefaultLanguage);
        }

        /// <summary>
        /// The text in the language, else in the site's default language, else the name itself.
        /// </summary>
        public static string GetString(string name, string languageCode)
        {
            string defaultLanguage = SiteSettingsManager.GetSiteSettings().DefaultLanguage;
            if (string.IsNullOrEmpty(languageCode))
                languageCode = defaultLanguage;

            string text;
            if (GetResources(languageCode).TryGetValue(name, out text))
                return text;
            if (languageCode != defaultLanguage && GetResources(defaultLanguage).TryGetValue(name, out text))
                return text;
            return name;
        }

        /// <summary>
        /// The text of an application: from Languages/{language}/{ApplicationKey}/Resources.xml,
        /// else as GetString(name, languageCode) finds it.
        /// </summary>
        public static string GetString(string name, string languageCode, int applicationID)
        {
            if (string.IsNullOrEmpty(languageCode))
                languageCode = SiteSettingsManager.GetSiteSettings().DefaultLanguage;

            Application application = Applications.GetApplication(applicationID);
            string text;
            if (application != null && GetResources(languageCode + "/" + application.ApplicationKey).TryGetValue(name, out text))
                return text;
            return GetString(name, languageCode);
        }

        /// <summary>
        /// The texts of Languages/{folder}/Resources.xml; folder is a language code, or a language
        /// code and an application key ("zh-CN/Share").
        /// </summary>
        private static Dictionary<string, string> GetResources(string folder)
        {
            lock (lockObject)
            {
                Dictionary<string, string> resources;
                if (languages.TryGetValue(folder, out resources))
                    return resources;

                resources = new Dictionary<string, string>();
                string path = SPBConfig.MapPath(string.Format("Languages/{0}/Resources.xml", folder));
                if (File.Exists(path))
                {
                    foreach (XElement resource in XElement.Load(path).Elements("resource"))
                        resources[resource.Attribute("name").Value] = resource.Value;
                }
                languages[folder] = resources;
                return resources;
            }
        }
    }
}
