/*
 * Two-state read marker: NoRead is 0 and Read is 1.
 */
namespace SpaceBuilder.Common
{
    public enum ReadFlag
    {
        NoRead=0,
        Read=1
    }
   
}
