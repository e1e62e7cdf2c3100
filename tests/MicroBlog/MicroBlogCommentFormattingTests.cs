/*
 * Runs the before-change event chain for microblog comments and checks what it leaves in Body. On
 * create, the expected output has HTML escaped and a listed word turned into asterisks. Mentions
 * of stored members become links to their microblog pages, an unknown name stays plain, and an
 * emoticon code becomes an image. On delete the body is expected back unchanged. Start registers
 * the site routes first, because the mention links are built from them.
 */
using SpaceBuilder.Common;
using SpaceBuilder.MicroBlog;
using Xunit;

namespace SpaceBuilder.Tests.MicroBlog
{
    public class MicroBlogCommentFormattingTests
    {
        [Fact]
        public void ACommentIsEncodedCensoredAndLinked()
        {
            MicroBlogSite.Start();
            Database.StoreUser(12030, "mbCommenter");
            MicroBlogComment comment = new MicroBlogComment() { UserID = 12030, ThreadID = 1, Body = "<b>FUCK</b> @mbCommenter @mbNobody [1:smile]" };

            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogCommentChangeEvents(comment, ObjectState.Create);

            Assert.Equal("&lt;b&gt;****&lt;/b&gt; <a href=\"/MicroBlog/u/mbCommenter/MicroBlogs\" title=\"mbCommenter\">@mbCommenter</a> @mbNobody"
                + " <img src=\"/Emoticons/default/smile.png\" title=\"Smile\" alt=\"Smile\" />", comment.Body);

            Database.StoreUser(24030, "mbHmC");
            Database.StoreUser(24031, "mbHmCd");
            MicroBlogComment twice = new MicroBlogComment() { UserID = 12030, ThreadID = 1, Body = "@mbHmC @mbCommenter @mbHmC @mbHmCd" };
            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogCommentChangeEvents(twice, ObjectState.Create);
            // Repeated and prefix-sharing names: mbHmC is linked in both places. mbHmCd gets its
            // own link rather than mbHmC's link followed by a stray d.
            Assert.Equal("<a href=\"/MicroBlog/u/mbHmC/MicroBlogs\" title=\"mbHmC\">@mbHmC</a> <a href=\"/MicroBlog/u/mbCommenter/MicroBlogs\" title=\"mbCommenter\">@mbCommenter</a>"
                + " <a href=\"/MicroBlog/u/mbHmC/MicroBlogs\" title=\"mbHmC\">@mbHmC</a> <a href=\"/MicroBlog/u/mbHmCd/MicroBlogs\" title=\"mbHmCd\">@mbHmCd</a>", twice.Body);
        }

        [Fact]
        public void ADeletedCommentIsLeftAsItIs()
        {
            MicroBlogComment comment = new MicroBlogComment() { UserID = 12030, ThreadID = 1, Body = "<b>fuck</b>" };

            MicroBlogEventManager.Instance().ExecuteBeforMicroBlogCommentChangeEvents(comment, ObjectState.Delete);

            Assert.Equal("<b>fuck</b>", comment.Body);
        }
    }
}
