/*
 * Photo management menu entries, each with an explicit numeric code.
 */
using System.Collections.Generic;

namespace SpaceBuilder.Photo.Controllers
{
    /// <summary>
    /// Photo Menu List
    /// </summary>
    public enum PhotoSubMenu
    {
        ManagePhotos = 2501,
        ManagePhotoComments = 2506,
        ManagePhotoSiteCategories = 2509,
        /// <summary>
        /// Numeric order differs from declaration order, since 2504 comes after 2506.
        /// </summary>
        ManageGallerys = 2504,
        ManageSiteTags = 2507,
    }

}
