/*
 * Extension methods on ActivityItemKeys that each ignore their receiver and return a fixed key
 * string identical to the method's own name.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo {
    public static class ActivityItemKeysExtensions {
        public static string NewPhoto(this ActivityItemKeys activityItemKeys) {
            return "NewPhoto";
        }
        public static string NewPhotoComment(this ActivityItemKeys activityItemKeys) {
            return "NewPhotoComment";
        }
        public static string NewTagUserInPhoto(this ActivityItemKeys activityItemKeys) {
            return "NewTagUserInPhoto";
        }
    }
}
