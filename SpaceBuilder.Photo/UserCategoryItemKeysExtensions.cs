/*
 * Extension method returning the fixed key string "Photo", ignoring its receiver.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo {
    public static class UserCategoryItemKeysExtensions {
        public static string Photo(this UserCategoryItemKeys userCategoryItemKeys) {
            return "Photo";
        }
    }
}
