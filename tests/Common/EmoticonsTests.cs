using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class EmoticonsTests
    {
        [Fact]
        public void CodesOfTheEmoticonFileBecomeImageTags()
        {
            // Only codes with prefix 1 and a known name become images, each time they occur.
            // [2:smile] and [1:frown] stay as typed.
            string html = EmotionManager.Instance().EmoticonTransforms("hi [1:smile] and [1:wink][1:smile], not [2:smile] [1:frown]");

            Assert.Equal("hi <img src=\"/Emoticons/default/smile.png\" title=\"Smile\" alt=\"Smile\" /> and "
                + "<img src=\"/Emoticons/default/wink.png\" title=\"Wink\" alt=\"Wink\" /><img src=\"/Emoticons/default/smile.png\" title=\"Smile\" alt=\"Smile\" />, "
                + "not [2:smile] [1:frown]", html);
        }
    }
}
