/*
 * Adds extension methods on Common.AuditingItemKeys, each returning a fixed key string identical
 * to its method name.
 */
using System;
using System.Dynamic;

namespace SpaceBuilder.Vote
{
    public static class AuditingItemKeysExtensions
    {
        public static String VoteThread(this Common.AuditingItemKeys auditingItemKeys)
        {
            return "VoteThread";
        }

        public static String VoteComment(this Common.AuditingItemKeys auditingItemKeys)
        {
            return "VoteComment";
        }
    }
}
