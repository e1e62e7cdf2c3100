/*
 * Rewrites a microblog thread's text before it is saved, and only on Create. Init hooks
 * em_BeforMicroBlogBodyChange onto BeforMicroBlogBodyChange; the handler copies Body into LinkBody
 * and ForwardBody, then runs SeekUrl, SeekTopic and SeekUserName in that order, each building a
 * dictionary from matched text to replacement and rewriting LinkBody in one regex pass. LinkBody
 * ends as display HTML with links for URLs, #topics# and @names, and ForwardBody gets short URLs.
 * For a thread whose ThreadID is not above zero, Body gets alias URLs, URL records and topics are
 * created, and media flags are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;
using SpaceBuilder.Web;
using System.Text.RegularExpressions;

namespace SpaceBuilder.MicroBlog.Modules
{
    public class MicroBlogBodyReplace : IMicroBlogModule
    {
        #region IMicroBlogModule Members

        public void Init(MicroBlogEventManager em, XElement node)
        {
            em.BeforMicroBlogBodyChange += new MicroBlogBodyEventHandler(em_BeforMicroBlogBodyChange);
        }

        /// <summary>
        /// Returns the IDs of existing users mentioned in a new thread, an empty list when nothing
        /// qualifies, and null when the state is not Create or the thread is null.
        /// </summary>
        public List<int> em_BeforMicroBlogBodyChange(MicroBlogThread thread, GlobalEventArgs e)
        {
            List<int> userIDs = null;

            if (e.State == ObjectState.Create && thread != null)
            {
                thread.LinkBody = thread.ForwardBody = thread.Body;

                // Order matters: SeekUrl rebuilds LinkBody from Body, and for new threads it
                // replaces Body itself. SeekTopic and SeekUserName therefore scan the
                // alias-rewritten Body while editing the LinkBody SeekUrl produced.
                SeekUrl(thread);
                SeekTopic(thread);
                SeekUserName(thread, out userIDs);

                if (SPBConfig.Instance().EnableEmoticon) thread.LinkBody = EmotionManager.Instance().EmoticonTransforms(thread.LinkBody);

                // A ThreadID of zero or below marks a thread not yet stored; only then is
                // UserDataBody set, with the image icon appended when HasPhoto is true.
                if (thread.ThreadID <= 0)
                {
                    thread.UserDataBody = thread.LinkBody;

                    if (thread.HasPhoto)
                        thread.UserDataBody = thread.LinkBody + SPBHtmlHelper.Instance().Icon(IconTypes.Images, "图片微博",new System.Web.Routing.RouteValueDictionary(new { @class = "tn-icon-inline" }));
                }
            }

            return userIDs;
        }

        private void SeekUrl(MicroBlogThread thread)
        {
            List<int> indexList = new List<int>();
            int tempIndex = 0;

            if (thread.Body.Contains("http://"))
            {
                while (tempIndex > -1)
                {
                    tempIndex = thread.Body.IndexOf("http://", tempIndex);
                    if (tempIndex > -1)
                    {
                        indexList.Add(tempIndex);
                        tempIndex = tempIndex + 1;
                    }
                }
            }

            if (indexList.Count <= 0)
                return;

            string tempBody = thread.Body, tempBody2 = thread.Body, tempStr = string.Empty, prevStr = string.Empty, hostStr = string.Empty;
            string hostDomain = string.Empty;
            if (!string.IsNullOrEmpty(SPBConfig.Instance().ShortUrlDomain))
                hostDomain = SPBConfig.Instance().ShortUrlDomain.Remove(0, 7);
            int subLength = 0;
            UrlInfo urlInfo = null;
            Dictionary<string, string[]> replaceStrs = new Dictionary<string, string[]>();
            // Characters allowed in a URL: anything except ideographs in the U+4E00 to U+9FA5
            // range, CR, LF, space, comma, caret, parentheses and a set of full-width punctuation.
            // A link therefore stops at the first such character.
            string urlChars = @"[^\u4e00-\u9fa5^(\r\n)^ ^\,^\u3002^\uff1b^\uff0c^\uff1a^\u201c^\u201d^\uff08^\uff09^\u3001^\uff1f^\u300a^\u300b]";
            Regex urlRegex = new Regex(@"(?<=(http\:\/\/))" + urlChars + "*",
                RegexOptions.Multiline | RegexOptions.Singleline);

            for (int i = 0; i < indexList.Count; i++)
            {
                if (i + 1 < indexList.Count)
                    subLength = indexList[i + 1] - indexList[i];
                else
                    subLength = thread.Body.Length - indexList[i];
                tempStr = urlRegex.Match(thread.Body.Substring(indexList[i], subLength)).Value;

                // Empty matches and a URL equal (ignoring case) to the one just before it are
                // skipped; a repeat that is not adjacent is handled again and overwrites the same
                // dictionary key.
                if (!string.IsNullOrEmpty(tempStr) && !tempStr.Equals(prevStr, StringComparison.CurrentCultureIgnoreCase))
                    prevStr = tempStr;
                else
                    continue;

                // A stored thread only looks up existing records by the scheme-less URL and never
                // creates one; a URL without a record is left as typed.
                if (thread.ThreadID > 0)
                    urlInfo = UrlManager.Instance().GetUrlInfo(tempStr);
                else
                {
                    urlInfo = null;
                    // For a new thread, a URL on the short domain whose last path segment is six
                    // characters long is looked up by that code. With hostDomain empty, StartsWith
                    // always succeeds, so the last segment of any URL is tried.
                    if (tempStr.StartsWith(hostDomain))
                    {
                        string code = tempStr.Substring(tempStr.LastIndexOf('/') + 1);
                        if (code.Length == 6)
                            urlInfo = UrlManager.Instance().GetUrlInfo(code);
                        else
                            urlInfo = null;
                    }

                    if (urlInfo == null)
                    {
                        if (string.IsNullOrEmpty(hostStr))
                            urlInfo = UrlManager.Instance().CreateUrlInfo("http://" + tempStr);
                        else
                            urlInfo = UrlManager.Instance().GetUrlInfo(hostStr);
                    }
                }

                if (urlInfo == null)
                    continue;
                
                // Thumbnail and play URLs are filled only while still empty, so the first URL
                // supplying a value wins.
                if(string.IsNullOrEmpty(thread.ThumbnailUrl))
                     thread.ThumbnailUrl = urlInfo.ThumbnailUrl;

                if(string.IsNullOrEmpty(thread.PlayUrl))
                    thread.PlayUrl=urlInfo.PlayUrl;

                string tempHtml = string.Empty;
                if (urlInfo.MediaType == MediaTypes.Video)
                    tempHtml = "<span class=\"tn-icon tn-icon-movie tn-icon-inline\"></span>";
                else if (urlInfo.MediaType == MediaTypes.Music)
                    tempHtml = "<span class=\"tn-icon tn-icon-music tn-icon-inline\"></span>";

                string shortUrl = string.IsNullOrEmpty(hostDomain) ? WebUtils.FullPath(SiteUrls.Instance().RedirectUrl(urlInfo.Alias))
                    : "http://" + hostDomain.Remove(hostDomain.Length - 1) + SiteUrls.Instance().RedirectUrl(urlInfo.Alias);
                replaceStrs["http://" + tempStr] = new string[] { string.Format("<a href=\"{0}\" target=\"_blank\" type=\"{3}\" playUrl=\"{2}\">{4}{1}</a>", urlInfo.URL,
                    tempHtml,urlInfo.PlayUrl,urlInfo.MediaType.ToString(), shortUrl), shortUrl, "http://" + urlInfo.Alias };

                if (thread.ThreadID <= 0)
                {
                    switch (urlInfo.MediaType)
                    {
                        case MediaTypes.Music:
                            thread.HasMusic = true;
                            break;
                        case MediaTypes.Video:
                            thread.HasVideo = true;
                            break;
                    }
                }

                hostStr = string.Empty;
            }

            Regex linkRegex = new Regex(@"http\:\/\/((?!http\:\/\/)" + urlChars + ")*", RegexOptions.Multiline | RegexOptions.Singleline);
            tempBody = linkRegex.Replace(tempBody, m => replaceStrs.ContainsKey(m.Value) ? replaceStrs[m.Value][0] : m.Value);
            thread.ForwardBody = linkRegex.Replace(thread.ForwardBody, m => replaceStrs.ContainsKey(m.Value) ? replaceStrs[m.Value][1] : m.Value);
            tempBody2 = linkRegex.Replace(tempBody2, m => replaceStrs.ContainsKey(m.Value) ? replaceStrs[m.Value][2] : m.Value);

            // Only unsaved threads have Body replaced; LinkBody is always rebuilt from the Body
            // this method started with.
            if (thread.ThreadID <= 0)
                thread.Body = tempBody2;

            thread.LinkBody = tempBody;
        }

        private void SeekTopic(MicroBlogThread thread)
        {
            List<int> indexList = new List<int>();
            int tempIndex = -1;
            if (!thread.Body.Contains("#")) return;

            User currentUser = Globals.GetCurrentUser();
            string tempBody = thread.LinkBody;
            string tempStr = string.Empty;
            string prevStr = string.Empty;
            Dictionary<string, string> replaceStrs = new Dictionary<string, string>();
            // Matches the text between two '#' marks without consuming them. A '#' preceded by '&'
            // or followed by digits and a semicolon, as in an HTML numeric entity, is not a
            // delimiter.
            Regex urlRegex = new Regex(@"(?<=(?<!\&)(\#)(?!\d\;))[^\#]*(?=(?<!\&)(\#)(?![0-9]+\;))",
                RegexOptions.Multiline | RegexOptions.Singleline);

            Match m = urlRegex.Match(thread.Body);
            if (!m.Success) return;
            // Because delimiters are not consumed, matches alternate between topics and the gaps
            // between them: in "#a# x #b#" the matches are "a", " x " and "b", and isInDom,
            // counted from 0, skips each odd one. Every path that continues the loop advances
            // isInDom, which keeps the alternation aligned.
            int isInDom = 0;
            while (m != null)
            {

                if (isInDom % 2 == 1)
                {
                    m = m.NextMatch();
                    isInDom++;
                    continue;
                }
                // Stops when a match starts at the index of the last one taken; this is how the
                // loop ends after the matches run out.
                if (tempIndex == m.Index)
                {

                    break;
                }

                tempIndex = m.Index;
                tempStr = m.Value;

                if (!tempStr.Equals(prevStr, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(tempStr))
                    prevStr = tempStr;
                else
                {
                    m = m.NextMatch();
                    isInDom++;
                    continue;
                }

                if (!string.IsNullOrEmpty(tempStr))
                {
                    string topicUrl = SiteUrls.Instance().TopicUrl(tempStr, (int)thread.PostMode);
                    // The link text turns each '@' into "@.", so SeekUserName's later pass does
                    // not link names inside a topic; SeekUserName turns "@." back into "@" at the
                    // end.
                    replaceStrs["#" + tempStr + "#"] = string.Format("<a href=\"{0}\" target=\"_blank\">#{1}#</a>", topicUrl, tempStr.Replace("@", "@."));

                    if (thread.ThreadID <= 0)
                    {
                        // Only new threads register topics, and they are attributed to the current
                        // user rather than to the thread's UserID.
                        MicroBlogTopic topic = new MicroBlogTopic() { Body = tempStr, UserID = currentUser.UserID };
                        MicroBlogTopics.CreateTopic(topic);
                    }
                }

                m = m.NextMatch();
                isInDom++;
            }
            // All keys are escaped and joined into one alternation, so each topic is replaced in a
            // single pass over LinkBody. With no keys the pattern is empty, and every empty match
            // maps to itself, leaving LinkBody unchanged.
            tempBody = Regex.Replace(tempBody, string.Join("|", replaceStrs.Keys.Select(key => Regex.Escape(key)).ToArray()), match => replaceStrs.ContainsKey(match.Value) ? replaceStrs[match.Value] : match.Value);
            thread.LinkBody = tempBody;
        }

        private void SeekUserName(MicroBlogThread thread, out List<int> userIDs)
        {
            List<int> indexList = new List<int>();
            userIDs = new List<int>();
            int tempIndex = 0;
            if (thread.Body.Contains("@"))
            {
                while (tempIndex > -1)
                {
                    tempIndex = thread.Body.IndexOf("@", tempIndex);
                    if (tempIndex > -1)
                    {
                        indexList.Add(tempIndex);
                        tempIndex = tempIndex + 1;
                    }
                }
            }

            if (indexList.Count <= 0)
                return;

            string tempBody = thread.LinkBody, tempStr = string.Empty, prevStr = string.Empty;
            int subLength = 0;
            Dictionary<string, string> replaceStrs = new Dictionary<string, string>();
            // A name is the run of ASCII letters, digits and ideographs from 一 to 龥 right after
            // '@'; punctuation or a space ends it.
            Regex userNameRegex = new Regex(@"(?<=(\@))[a-zA-Z一-龥\d]*",
                RegexOptions.Multiline | RegexOptions.Singleline);

            for (int i = 0; i < indexList.Count; i++)
            {
                if (i + 1 < indexList.Count)
                    subLength = indexList[i + 1] - indexList[i];
                else
                    subLength = thread.Body.Length - indexList[i];

                if (string.IsNullOrEmpty(thread.Body))
                    tempStr = userNameRegex.Match(thread.Body.Substring(indexList[i], subLength)).Value;
                else
                    tempStr = userNameRegex.Match(thread.Body.Substring(indexList[i], subLength)).Value;

                // Consecutive repeats of a name (ignoring case) and empty names are skipped;
                // non-adjacent repeats are processed again.
                if (!tempStr.Equals(prevStr, StringComparison.CurrentCultureIgnoreCase) && !string.IsNullOrEmpty(tempStr))
                    prevStr = tempStr;
                else
                    continue;

                string replaceStr = string.Empty;
                User user = Users.GetUser(tempStr, false);

                if (user != null)
                {
                    string displayName = user.DisplayName.HtmlEncode();
                    replaceStr = string.Format("<a href=\"{0}\" title=\"{1}\" target=\"_blank\" >{2}</a>", SiteUrls.Instance().MyMicroBlogs(user.UserID), displayName,
                        "@" + displayName);
                }
                else
                {
                    replaceStr = string.Format("<a href=\"{0}\" title=\"{1}\" target=\"_blank\">{2}</a>", SPBUrlHelper.Action("SearchUsers", "MicroBlog", new { Keyword = tempStr.UrlEncode() }),
                tempStr.HtmlEncode(),
                "@" + tempStr.HtmlEncode());
                }

                replaceStrs["@" + tempStr] = replaceStr;

                // IDs are collected only for new threads and only for names that resolved to a
                // user; a user mentioned twice non-adjacently is added twice.
                if (thread.ThreadID <= 0)
                {
                    if (user != null)
                        userIDs.Add(user.UserID);
                }
            }
            // One pass replaces each "@name" whose exact text is a key; the inserted anchors are
            // not rescanned.
            tempBody = Regex.Replace(tempBody, @"\@[a-zA-Z一-龥\d]*", m => replaceStrs.ContainsKey(m.Value) ? replaceStrs[m.Value] : m.Value);
            // Restores the "@." markers that SeekTopic put into topic link text.
            thread.LinkBody = tempBody.Replace("@.", "@");
        }
        #endregion
    }
}
