/*
 * Names six display styles for a share block, numbered 0 to 5 in declaration order.
 */
namespace SpaceBuilder.Share.Controllers
{
    public enum ShareBlockStyle
    {
        First,
        video,
        music,
        Photo,
        Simple,
        Avatar

    }
}
