/*
 * Contract for parsing a URL string into a UrlInfo passed by reference.
 */
using System.Xml.Serialization;

namespace SpaceBuilder.Common
{
    public interface IUrlParser
    {
        void ParseUrl(string url, ref UrlInfo resource);
    }
}
