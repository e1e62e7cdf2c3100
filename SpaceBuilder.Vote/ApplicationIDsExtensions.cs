/*
 * Adds a Vote extension on Common.ApplicationIDs that returns the fixed ID 241.
 */
using System.Dynamic;

namespace SpaceBuilder.Vote
{
    public static class ApplicationIDsExtensions
    {
        public static int Vote(this Common.ApplicationIDs applicationIDs)
        {
            return 241;
        }
    }
}
