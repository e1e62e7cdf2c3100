/*
 * Checks the vCard string helpers: splitting that keeps empty fields or escaped delimiters,
 * joining lists with a comma or a chosen separator, and stripping whitespace.
 */
using System.Collections;
using MiroVel.VCards.Utils;
using Xunit;

namespace SpaceBuilder.Tests.VCards
{
    public class StringUtilTests
    {
        [Fact]
        public void SplitOnSemicolonKeepsEmptyFields()
        {
            Assert.Equal(new[] { "", "a", "", "b" }, StringUtil.Split(";a;;b", ';'));
            // A trailing delimiter yields a trailing empty field, so "a;;;b;" gives five parts.
            Assert.Equal(new[] { "a", "", "", "b", "" }, StringUtil.Split("a;;;b;", ';'));
        }

        [Fact]
        public void SplitRejoinsEscapedDelimiters()
        {
            // Escaped commas stay in the field with their backslashes, and, unlike Split, the
            // empty field between ",," is dropped.
            Assert.Equal(new[] { "a\\,b\\,c", "d" }, StringUtil.SplitList("a\\,b\\,c,,d"));
        }

        [Fact]
        public void JoinListJoinsWithCommasOrSeparator()
        {
            Assert.Equal("a,b", StringUtil.JoinList(new ArrayList { "a", "b" }));
            // The ArrayList overload joins with a comma; the array overload uses the separator
            // passed.
            Assert.Equal("a;b", StringUtil.JoinList(new[] { "a", "b" }, ';'));
        }

        [Fact]
        public void RemoveWhiteSpaceDropsSpacesTabsAndLineBreaks()
        {
            Assert.Equal("abc", StringUtil.RemoveWhiteSpace(" a\tb\r\nc "));
            // Non-ASCII characters are kept; only the space between them goes.
            Assert.Equal("张三", StringUtil.RemoveWhiteSpace("张 三"));
        }
    }
}
