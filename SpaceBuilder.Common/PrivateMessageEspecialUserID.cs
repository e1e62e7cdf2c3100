/*
 * Gives System and Serve the negative user ID values -101 and -102.
 */
namespace SpaceBuilder.Common
{
    public enum PrivateMessageEspecialUserID
    {
        System=-101,
        Serve=-102
    }

}
