/*
 * Distinguishes text links, value 1, from image links, value 2.
 */
namespace SpaceBuilder.Common
{
    public enum LinkTypes
    {
        Text = 1,

        Image = 2
    }
}
