using System;
using System.Security.Cryptography;
using System.Text;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Fetches nothing: the salt is the first 16 hex digits of the URL's MD5, and a URL whose file
    /// extension is a music or video one is Music or Video, played at the URL itself.
    /// </summary>
    public class DefaultUrlParser : IUrlParser
    {
        private static readonly string[] musicExtensions = { "mp3", "wma", "wav", "ogg" };
        private static readonly string[] videoExtensions = { "mp4", "flv", "avi", "wmv" };

        public void ParseUrl(string url, ref UrlInfo resource)
        {
            using (MD5 md5 = MD5.Create())
                resource.UrlSalt = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(url)), 0, 8).Replace("-", string.Empty);

            string path = url.Split('?', '#')[0];
            string extension = path.Substring(path.LastIndexOf('.') + 1).ToLowerInvariant();
            if (Array.IndexOf(musicExtensions, extension) >= 0)
                resource.MediaType = MediaTypes.Music;
            else if (Array.IndexOf(videoExtensions, extension) >= 0)
                resource.MediaType = MediaTypes.Video;
            else
                return;
            resource.PlayUrl = url;
        }
    }
}
