/*
 * Media kinds with None as 0, Video as 1 and Music as 2, while Website is 9999.
 */
namespace SpaceBuilder.Common
{
    public enum MediaTypes
    {
        None = 0,

        Video = 1,

        Music = 2,

        Website = 9999

    }

   
}
