/*
 * Extension methods on UserPointItemKeys returning fixed key strings; the receiver is never read,
 * so any instance works.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    public static class UserPointItemKeysExtensions
    {
        public static string RatePhotoThread(this UserPointItemKeys userPointItemKeys)
        {
            return "RatePhotoThread";
        }

        public static string RecommendedPhotoThread(this UserPointItemKeys userPointItemKeys)
        {
            return "RecommendedPhotoThread";
        }
    }
}
