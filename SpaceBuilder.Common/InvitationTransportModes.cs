/*
 * Lists invitation delivery modes, Instation, Email and Mobile, numbered from 0.
 */
namespace SpaceBuilder.Common
{
    public enum InvitationTransportModes
    {
        Instation = 0,
        Email=1,
        Mobile=2
    }
}
