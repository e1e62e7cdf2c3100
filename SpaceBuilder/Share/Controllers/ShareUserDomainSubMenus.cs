/*
 * Explicit values 1 and 2 keep both entries away from the default 0.
 */
namespace SpaceBuilder.Share.Controllers
{
    public enum ShareUserDomainSubMenus
    {
        myCreated = 1,
        myFriend = 2
    }
}
