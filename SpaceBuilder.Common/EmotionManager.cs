/*
 * Loads emoticon definitions from an XML file under the configured emoticon path and replaces
 * emoticon codes in text with image tags. One manager is built per file name and kept in a static
 * dictionary shared by all callers. The constructor reads the enabled categories and their
 * emotions, giving each emotion a code of the form "[CategoryID:Code]" and an image URL. It fills
 * a lookup from code to tag, records the longest code length and marks every character that codes
 * use. EmoticonTransforms uses these to test candidate codes after each '[' and then replaces the
 * ones that match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SpaceBuilder.Caching;

using System.Linq;
using System.Xml.Linq;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    public class EmotionManager
    {
        /// <summary>
        /// Replaced whole by a new copy on each addition, never changed in place.
        /// </summary>
        private static Dictionary<string, EmotionManager> emotionManagers = new Dictionary<string, EmotionManager>();
        private static object lockObject = new object();
        private string emoticonXmlPath;
        private List<EmotionCategory> categories = null;
        private Dictionary<string, string> emotionDictionary = new Dictionary<string, string>();
        private char firstCharCheck = '[';
        /// <summary>
        /// One bit per char value; a bit is set for every character that appears in any code.
        /// </summary>
        private BitArray allCharCheck = new BitArray(ushort.MaxValue);
        /// <summary>
        /// Length of the longest code; the scan never looks further than this past a '['.
        /// </summary>
        private int maxWordLength = 0;
        private int minWordLength = int.MaxValue;


        private EmotionManager(string emoticonXmlFileName)
        {
            emoticonXmlPath = System.IO.Path.Combine(SpaceBuilder.Utils.WebUtils.GetPhysicalFilePath(SPBConfig.Instance().EmoticonPath, true), emoticonXmlFileName);

            XElement root = XElement.Load(emoticonXmlPath);
            categories = new List<EmotionCategory>();

            IEnumerable<XElement> cateNodes = root.Elements();

            // Without ResourceSiteRootUrl the resolved emoticon path is used as is; with it, that
            // URL is put in front.
            string siteRootUrl = string.IsNullOrEmpty(SPBConfig.Instance().ResourceSiteRootUrl) ? WebUtils.ResolveUrl(SPBConfig.Instance().EmoticonPath) : SPBConfig.Instance().ResourceSiteRootUrl + WebUtils.ResolveUrl(SPBConfig.Instance().EmoticonPath);

            foreach (XElement cateNode in cateNodes)
            {
                EmotionCategory category = Serializer.ConvertToObject<EmotionCategory>(cateNode.ToString());
                // Disabled or unreadable categories are skipped along with their emotions.
                if (category != null && category.IsEnabled)
                {
                    categories.Add(category);
                    IEnumerable<XElement> eNodes = cateNode.Elements();
                    foreach (XElement eNode in eNodes)
                    {
                        Emotion emo = Serializer.ConvertToObject<Emotion>(eNode.ToString());
                        //[hanibuadj:adj14]
                        emo.FormatedCode = string.Format("[{0}:{1}]", category.CategoryID, emo.Code);
                        // A category directory "face" and file "smile.gif" give
                        // "{root}/face/smile.gif".
                        emo.ImageUrl = string.Format("{0}/{1}/{2}", siteRootUrl, category.Directory, emo.FileName);
                        category.Emotions.Add(emo);
                        // Called after each emotion is added, so every emotion of the category is
                        // in the lookup once the loop finishes.
                        PrepareTransformsInfo(category);
                    }
                }
            }
        }

        public static EmotionManager Instance(string emotionXMlFileName)
        {
            if (emotionManagers.ContainsKey(emotionXMlFileName))
            {
                return emotionManagers[emotionXMlFileName];
            }

            lock (lockObject)
            {
                // A request that waited here finds the manager the first one built. The manager
                // goes into a copy of the dictionary, published whole, so that the reads above,
                // outside the lock, never meet a dictionary being changed.
                if (emotionManagers.ContainsKey(emotionXMlFileName))
                    return emotionManagers[emotionXMlFileName];
                EmotionManager manager = new EmotionManager(emotionXMlFileName);
                Dictionary<string, EmotionManager> managers = new Dictionary<string, EmotionManager>(emotionManagers);
                managers[emotionXMlFileName] = manager;
                emotionManagers = managers;
                return manager;
            }

        }

        /// <summary>
        /// Uses the default file "Emotion.xml".
        /// </summary>
        public static EmotionManager Instance()
        {
            return Instance("Emotion.xml");
        }


        public List<EmotionCategory> Categories
        {
            get { return categories; }
        }

        /// <summary>
        /// Linear search over the loaded categories; null when none has the ID.
        /// </summary>
        public EmotionCategory GetEmotionCategory(int categoryID)
        {
            foreach (EmotionCategory category in Categories)
            {
                if (category.CategoryID == categoryID) return category;
            }
            return null;
        }

        /// <summary>
        /// 準備表情符號的取代對照
        /// </summary>
        private void PrepareTransformsInfo(EmotionCategory emotionCategory)
        {
            if (emotionCategory == null || emotionCategory.Emotions == null)
            {
                return;
            }

            foreach (Emotion emotion in emotionCategory.Emotions)
            {
                //[hanibuadj:adj104]
                string transformed = emotion.FormatedCode;

                //<img src="" alt="可愛臉紅" />
                string replacement = string.Format("<img src=\"{0}\" title=\"{1}\" alt=\"{1}\" />",
                    emotion.ImageUrl,
                    emotion.Description);

                maxWordLength = Math.Max(maxWordLength, transformed.Length);

                minWordLength = Math.Min(minWordLength, transformed.Length);

                //轉換transformed

                foreach (char c in transformed)
                {
                    allCharCheck[c] = true;
                }

                // A code shared by two emotions keeps the replacement written last.
                emotionDictionary[transformed] = replacement;
            }
        }

        public string EmoticonTransforms(string formattedPost)
        {
            SPBConfig config = SPBConfig.Instance();
            // When emoticons are disabled in config, the text comes back unchanged.
            if (!config.EnableEmoticon) return formattedPost;
            //將找到的，可能的表情字符串存放到這個land
            List<string> founded = new List<string>();


            //在formattedPost的文本中，遍歷出可以會發現表情的字符串，這樣定義達到速度提升的目的
            for (int startIndex = 0; startIndex < formattedPost.Length; startIndex++)
            {
                // formattedPost[startIndex] = '['
                if (formattedPost[startIndex] != firstCharCheck) continue;

                //遍歷'['接下來最多maxWordLength個字符，也就是可能為表情體（分類和表情）的字符串
                for (int offset = 1; offset <= Math.Min(maxWordLength, formattedPost.Length - startIndex); offset++)
                {
                    //只處理可能出現在表情字符串中的符號
                    if (!allCharCheck[formattedPost[startIndex + (offset - 1)]])
                        continue;

                    // For each '[', every prefix from length 1 up to maxWordLength is tried, cut
                    // short at the end of the text; a prefix whose last character appears in no
                    // code is passed over. With the code "[3:smile]" of length 9, the text "hi
                    // [3:smile]" matches at index 3 with length 9.
                    string prefix = formattedPost.Substring(startIndex, offset);

                    //dictionary是已經分析完的符合替代儲存結構，為了性能需要這樣劃分
                    if (emotionDictionary.ContainsKey(prefix))
                    {
                        founded.Add(prefix);
                    }
                }
            }

            //把表情符號的處理結果應用于整個文本中
            for (int i = 0; i < founded.Count; i++)
            {
                // Replace acts on every occurrence, so a code found twice is fully replaced on its
                // first pass, and the second pass changes nothing.
                formattedPost = formattedPost.Replace(founded[i], emotionDictionary[founded[i]]);
            }

            return formattedPost;
        }

    }
}
