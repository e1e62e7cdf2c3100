/*
 * Names where a link belongs: Site, User or Club, numbered 0 to 2.
 */
namespace SpaceBuilder.Common
{
    public enum LinkPosition
    {
        Site = 0,

        User = 1,

        Club = 2

    }

}
