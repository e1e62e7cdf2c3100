/*
 * Declares two vote management sub-menu entries with fixed integer values, outside any namespace.
 */
using SpaceBuilder.Common;

public enum VoteSubMenu
{ 
    ManageVote = 24101,
    ManageVoteComment = 24102
}
