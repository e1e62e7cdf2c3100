/*
 * Extension method returning the fixed key string "Application_Photo", ignoring its receiver.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo {
    public static class PrivacyItemKeysExtensions {
        public static string Application_Photo(this PrivacyItemKeys privacyItemKeys) {
            return "Application_Photo";
        }
    }
}
