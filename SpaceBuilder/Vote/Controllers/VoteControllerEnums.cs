/*
 * Declares three enums with explicit integer values: a detailed or simple list style, and sub-menu
 * choices for the vote channel and for a user's own domain.
 */
using System.Web.Mvc;
using System.Web.Hosting;
using SpaceBuilder.Common;
using SpaceBuilder.Common.Web;
using SpaceBuilder.Club.Entities;
using SpaceBuilder.Framework.Entities;
using SpaceBuilder.Framework.Services;
using SpaceBuilder.Utility;
using SpaceBuilder.Vote.Entities;
using SpaceBuilder.Vote.Services;
using SpaceBuilder.Utility.Extensions;

namespace SpaceBuilder.Vote.Controllers
{
    public enum ListBlockStyle
    {
        Detailed=0,
        Simple=1,
    }
    public enum VoteChannelSubMenu
    {
        /// <summary>
        /// Starts at 1, so a default VoteChannelSubMenu value is 0 and names no member.
        /// </summary>
        voteHome=1,
        voteSortby=2,
    }
    public enum VoteUserDomainSubMenus
    {
        myCreated=0,
        myFriend=1,
    }
}
