/*
 * Extension methods on NoticeItemKeys that ignore their receiver and return fixed key strings
 * matching their method names.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo {
    public static class NoticeItemKeysExtensions {
        public static string NewPhotoComment(this NoticeItemKeys noticeItemKeys) {
            return "NewPhotoComment";
        }
        public static string NewTagUserInPhoto(this NoticeItemKeys noticeItemKeys) {
            return "NewTagUserInPhoto";
        }
    }
}
