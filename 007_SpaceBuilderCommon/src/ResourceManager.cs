using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's texts in each language, from Languages/{language}/Resources.xml under the site
    /// root: &lt;resources&gt;&lt;resource name=".."&gt;text&lt;/resource&gt;&lt;/resources&gt;;
    /// an application's own texts are in Languages/{language}/{ApplicationKey}.xml. Each file is
    /// read once.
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
            if (GetResources(languageCode, "Resources").TryGetValue(name, out text))
                return text;
            if (languageCode != defaultLanguage && GetResources(defaultLanguage, "Resources").TryGetValue(name, out text))
                return text;
            return name;
        }

        /// <summary>
        /// The application's own text in the language, else in the site's default language, else
        /// the site's text as GetString(name, languageCode) finds it.
        /// </summary>
        public static string GetString(string name, string languageCode, int applicationID)
        {
            Application application = Applications.GetApplication(applicationID);
            if (application != null)
            {
                string defaultLanguage = SiteSettingsManager.GetSiteSettings().DefaultLanguage;
                string text;
                if (!string.IsNullOrEmpty(languageCode) && GetResources(languageCode, application.ApplicationKey).TryGetValue(name, out text))
                    return text;
                if (GetResources(defaultLanguage, application.ApplicationKey).TryGetValue(name, out text))
                    return text;
            }
            return GetString(name, languageCode);
        }

        private static Dictionary<string, string> GetResources(string languageCode, string fileName)
        {
            lock (lockObject)
            {
                string file = string.Format("Languages/{0}/{1}.xml", languageCode, fileName);
                Dictionary<string, string> resources;
                if (languages.TryGetValue(file, out resources))
                    return resources;

                resources = new Dictionary<string, string>();
                string path = SPBConfig.MapPath(file);
                if (File.Exists(path))
                {
                    foreach (XElement resource in XElement.Load(path).Elements("resource"))
                        resources[resource.Attribute("name").Value] = resource.Value;
                }
                languages[file] = resources;
                return resources;
            }
        }
    }
}
