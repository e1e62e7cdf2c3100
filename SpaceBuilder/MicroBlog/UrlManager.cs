using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SpaceBuilder.Caching;
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The short links of the URLs that posts hold. Each URL is kept once, under an alias of six
    /// letters and digits, with what the URL parsers found out about it. The parsers are the
    /// IUrlParser types listed in the &lt;urlParsers&gt; section of the site's configuration
    /// (&lt;add type=".."/&gt;), asked in order.
    /// </summary>
    public class UrlManager
    {
        private const string AliasCharacters = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private static readonly UrlManager instance = new UrlManager();
        private readonly Random random = new Random();
        private readonly List<IUrlParser> parsers = new List<IUrlParser>();

        private UrlManager()
        {
            XElement urlParsers = SPBConfig.Instance().XmlRootElement.Element("urlParsers");
            if (urlParsers != null)
            {
                foreach (XElement add in urlParsers.Elements("add"))
                    parsers.Add((IUrlParser)Activator.CreateInstance(Type.GetType(add.Attribute("type").Value, true)));
            }
        }

        public static UrlManager Instance()
        {
            return instance;
        }

        /// <summary>
        /// The short link with this alias, or null.
        /// </summary>
        public UrlInfo GetUrlInfo(string alias)
        {
            string cacheKey = GetCacheKey_UrlInfo(alias);
            UrlInfo urlInfo = CacheRepository.Get(cacheKey, false) as UrlInfo;
            if (urlInfo == null)
            {
                urlInfo = MicroBlogDataProvider.Instance().GetUrlInfo(alias);
                CacheRepository.Add(cacheKey, urlInfo, CachingExpirationTypes.SingleObject);
            }
            return urlInfo;
        }

        /// <summary>
        /// The short link of the URL: the stored one, or a new one with a new alias.
        /// </summary>
        public UrlInfo CreateUrlInfo(string url)
        {
            UrlInfo urlInfo = new UrlInfo() { URL = url, MediaType = MediaTypes.None };
            foreach (IUrlParser parser in parsers)
                parser.ParseUrl(url, ref urlInfo);

            char[] alias = new char[6];
            lock (random)
            {
                for (int i = 0; i < alias.Length; i++)
                    alias[i] = AliasCharacters[random.Next(AliasCharacters.Length)];
            }
            urlInfo.Alias = new string(alias);

            urlInfo = MicroBlogDataProvider.Instance().CreateUrlInfo(urlInfo);
            CacheRepository.Add(GetCacheKey_UrlInfo(urlInfo.Alias), urlInfo, CachingExpirationTypes.SingleObject);
            return urlInfo;
        }

        private static string GetCacheKey_UrlInfo(string alias)
        {
            return "ShortUrl:" + alias;
        }
    }
}
