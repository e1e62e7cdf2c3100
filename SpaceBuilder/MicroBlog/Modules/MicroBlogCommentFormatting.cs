/*
 * Formats comment text before it is saved on Create or Update. The handler HTML-encodes the body,
 * runs the censor and emoticon transforms when the site settings and SPBConfig enable them, and
 * then replaces "@name" mentions of existing users with links to their microblog lists. Encoding
 * comes first, so markup typed by the user becomes text while the emoticon and mention markup
 * added afterwards stays HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;


namespace SpaceBuilder.MicroBlog.Modules
{
    public class MicroBlogCommentFormatting : IMicroBlogModule
    {
        #region IMicroBlogModule Members

        public void Init(MicroBlogEventManager em, XElement node)
        {
            em.BeforMicroBlogCommentChange += new MicroBlogCommentEventHandler(em_BeforMicroBlogCommentChange);
        }

        void em_BeforMicroBlogCommentChange(MicroBlogComment comment, GlobalEventArgs e)
        {
            // Only Create and Update are handled; other states leave the body as it is.
            if (e.State == ObjectState.Create || e.State == ObjectState.Update)
            {
                comment.Body = comment.Body.HtmlEncode();

                if (SiteSettingsManager.GetSiteSettings().EnableCensorship)
                {
                    comment.Body = Censors.CensorPost(comment.Body);
                }

                if (SPBConfig.Instance().EnableEmoticon) comment.Body = EmotionManager.Instance().EmoticonTransforms(comment.Body);
                comment.Body = SeekUserName(comment.Body);
            }
        }

        /// <summary>
        /// Uses the same scan as the thread version: it slices the body at each '@', takes the
        /// following run of letters, digits and ideographs, and skips empty names and consecutive
        /// case-insensitive repeats. Unlike the thread version, unknown names get no entry and stay
        /// plain text, and the links carry no target attribute.
        /// </summary>
        private string SeekUserName(string body)
        {
            List<int> indexList = new List<int>();
            int tempIndex = 0;
            if (body.Contains("@"))
            {
                while (tempIndex > -1)
                {
                    tempIndex = body.IndexOf("@", tempIndex);
                    if (tempIndex > -1)
                    {
                        indexList.Add(tempIndex);
                        tempIndex = tempIndex + 1;
                    }
                }
            }

            if (indexList.Count <= 0)
                return body;

            string tempBody = body;
            string tempStr = string.Empty;
            string prevStr = string.Empty;
            int subLength = 0;
            Dictionary<string, string> replaceStrs = new Dictionary<string, string>();
            Regex userNameRegex = new Regex(@"(?<=(\@))[a-zA-Z一-龥\d]*",
                RegexOptions.Multiline | RegexOptions.Singleline);

            for (int i = 0; i < indexList.Count; i++)
            {
                if (i + 1 < indexList.Count)
                    subLength = indexList[i + 1] - indexList[i];
                else
                    subLength = body.Length - indexList[i];
                tempStr = userNameRegex.Match(body.Substring(indexList[i], subLength)).Value;

                if (!tempStr.Equals(prevStr, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(tempStr))
                    prevStr = tempStr;
                else
                    continue;

                string replaceStr = string.Empty;
                User user = Users.GetUser(tempStr, false);

                if (user != null)
                {
                    string displayName = user.DisplayName.HtmlEncode();
                    replaceStr = string.Format("<a href=\"{0}\" title=\"{1}\">{2}</a>", SiteUrls.Instance().MyMicroBlogs(user.UserID), displayName,
                        "@" + displayName);

                    replaceStrs["@" + tempStr] = replaceStr;
                }
            }

            // Only "@name" texts that exactly match a key are replaced; with no known users the
            // body comes back unchanged.
            tempBody = Regex.Replace(tempBody, @"\@[a-zA-Z一-龥\d]*", m => replaceStrs.ContainsKey(m.Value) ? replaceStrs[m.Value] : m.Value);
            return tempBody;
        }

        #endregion
    }
}
