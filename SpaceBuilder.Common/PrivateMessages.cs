/*
 * Keeps users' private-message inboxes, outboxes, unread counts and threads in the cache in step
 * with the provider that stores them. Reads go through cache-or-load helpers: a user's first
 * CacheablePageCount pages of a box are cut from one cached block loaded as a single large page,
 * while later pages go straight to the provider uncached. Most writes read the affected block and
 * count, edit them in memory and store them back under the same key. The private key builders at
 * the end are shared by every read and patch, so a patch reaches the entry that readers use.
 */
using System.Collections.Generic;

using SpaceBuilder.Common;
using SpaceBuilder.Client;
using SpaceBuilder.Utils;
using SpaceBuilder.Caching;
using SpaceBuilder.BaseProvider;
using SpaceBuilder.ServiceProvider;
using SpaceBuilder.DataProviderFactory;

namespace SpaceBuilder.Common
{
	/// <summary>
	/// Every write calls the provider and patches the cached unfiltered inbox or outbox block and
	/// the unread count in place, so readers see the change without a reload. The read flags and
	/// inbox deletes are stored last, and a reply after the other party's inbox block and count
	/// are read, so that a block or count loaded for the patch still counts the change.
	/// </summary>
	public class PrivateMessages
	{
		/// <summary>
		/// Passed as the first argument of every provider list query below, for the block loads and
		/// the uncached deep pages alike.
		/// </summary>
		static readonly int MaxRecords = 10000;
		static readonly int PageSize = 20;
		/// <summary>
		/// A cached block holds PageSize * CacheablePageCount = 20 * 10 = 200 items, loaded as page
		/// 1 of 200-item pages; page indexes below 10 are cut from it, and higher ones are fetched
		/// 20 at a time.
		/// </summary>
		static readonly int CacheablePageCount = 10;
		
		public static void SendMessage(PrivateMessage pm)
		{
			// The sender's address is set on the message before it is stored, so the provider and
			// the event both see it.
			pm.UserHostAddress = WebUtils.IPAddress;
			int noReadCount = GetNoReadCount(pm.ReceiverUserID);
			PrivateMessageProvider.Instance().CreatePrivateMessage(pm);
			ServiceEvents.NewPrivateMessage(pm);
			// The receiver's unread count, read before the message was stored, is raised by one in
			// place of a reload from the provider.
			CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageCountOfNoRead(pm.ReceiverUserID), 
				(noReadCount + 1).ToString(),CachingExpirationTypes.UntilMinutesElapsed);
			// Read without loading: if the receiver's unfiltered inbox block is not cached there
			// is nothing to patch, and the next read loads it from the provider with the new
			// message already stored.
			string key = GetCacheKey_PrivateMessageInbox(pm.ReceiverUserID, null, null);
			BlockPagingData<PrivateMessageInboxItem> privateMessageInboxItemBlock =
				CacheRepository.Get(key, true) as BlockPagingData<PrivateMessageInboxItem>;
			if (privateMessageInboxItemBlock != null)
			{
				// The new message is put at the front of the block, and the block is stored back
				// under the same key.
				privateMessageInboxItemBlock.InsertIntoFirst(new PrivateMessageInboxItem(pm));
				CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageInbox(pm.ReceiverUserID, null, null),
					privateMessageInboxItemBlock, CachingExpirationTypes.UntilDataUpdated);
			}
			// The sender's outbox block is patched the same way, and only when it is already
			// cached.
			key = GetCacheKey_PrivateMessageOutbox(pm.SenderUserID, null);
			BlockPagingData<PrivateMessageOutboxItem> privateMessageOutboxItemBlock =
				CacheRepository.Get(key, true) as BlockPagingData<PrivateMessageOutboxItem>;
			if (privateMessageOutboxItemBlock != null)
			{
				privateMessageOutboxItemBlock.InsertIntoFirst(new PrivateMessageOutboxItem(pm));
				CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageOutbox(pm.SenderUserID, null),
					privateMessageOutboxItemBlock, CachingExpirationTypes.UntilDataUpdated);
			}
		}

		public static void ReplyMessage(PrivateMessagePost pmPost, PrivateMessage pm)
		{
			// Markup is cleaned before the censor runs, so the stored text and the cached copies
			// below both get the cleaned, censored subject and body.
			pmPost.Subject = HtmlScrubber.Clean(pmPost.Subject, false, true);
			pmPost.Body = HtmlScrubber.Clean(pmPost.Body, false, true);	
			
			pmPost.Subject = Censors.CensorPost(pmPost.Subject);
			pmPost.Body = Censors.CensorPost(pmPost.Body);
			
			// The inbox update goes to the other party. If the replier is the original sender,
			// that is the receiver; otherwise it is the original sender. The outbox update goes to
			// the replier.
			int otherUserID = pm.ReceiverUserID; 
			int replierUserID = pmPost.UserID;
			if (pmPost.UserID == pm.SenderUserID) 
				otherUserID = pm.ReceiverUserID;
			else
				otherUserID = pm.SenderUserID;

			// The other party's inbox block and unread count are read before the reply is stored,
			// so that the patch below counts it.
			BlockPagingData<PrivateMessageInboxItem> pib = GetBlockPagingDataFromInbox(otherUserID, null, null);
			int noReadCount = GetNoReadCount(otherUserID);
			PrivateMessageProvider.Instance().ReplayPrivateMessage(pmPost);
			ServiceEvents.ReplyPrivateMessage(pm, pmPost);
			// The helper loads the block on a cache miss, so this branch is skipped only when the
			// provider gives no block; the unread count is then not stored either.
			if (pib != null)
			{
				// The reply either revives the thread's existing inbox item or, when the thread is
				// not in the cached block (for example, it lies past the first 200 items), adds a
				// new item at the front.
				PrivateMessageInboxItem pmii = pib.GetAll().Find(
					delegate(PrivateMessageInboxItem n) { return n.ThreadID == pm.ThreadID; });

				if (pmii == null)
				{
					pmii = new PrivateMessageInboxItem(pmPost, pm);
					pib.InsertIntoFirst(pmii);
					// A new item is unread, so the count read above goes up by one; for example, 3
					// becomes 4.
					noReadCount++;
				}
				else
				{
					pmii.MostRecentPostSubject = pmPost.Subject;
					pmii.MostRecentPostID = pmPost.PostID;
					pmii.MostRecentPostDate = pmPost.PostDate;
					pmii.MostRecentPostBody = pmPost.Body;

					// An item that is already unread leaves the count alone, and only a read item
					// flipping to unread adds one, so several replies to one unread thread count
					// once.
					if (pmii.IsRead)
					{
						pmii.IsRead = false;
						noReadCount++;
					}
				}

				CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageInbox(otherUserID, null, null), pib,
					CachingExpirationTypes.UntilDataUpdated);
				CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageCountOfNoRead(otherUserID), noReadCount.ToString(),
					CachingExpirationTypes.UntilMinutesElapsed);
			}

			// The replier's outbox is taken from the cache or loaded after the reply is stored;
			// either way, the thread's item ends up with the reply as its most recent post.
			BlockPagingData<PrivateMessageOutboxItem> pob = GetBlockPagingDataFromOutbox(replierUserID, null);
			if (pob != null)
			{
				PrivateMessageOutboxItem pmio = pob.GetAll().Find(
					delegate(PrivateMessageOutboxItem n) { return n.ThreadID == pm.ThreadID; });
				if (pmio == null)
				{
					// A thread new to this outbox is built from the original message, then given
					// the reply's subject, body, date and ID as its most recent post.
					pmio = new PrivateMessageOutboxItem(pm);
					pmio.MostRecentPostBody = pmPost.Body;
					pmio.MostRecentPostDate = pmPost.PostDate;
					pmio.MostRecentPostID = pmPost.PostID;
					pmio.MostRecentPostSubject = pmPost.Subject;
					pob.InsertIntoFirst(pmio);
				}
				else
				{
					pmio.MostRecentPostBody = pmPost.Body;
					pmio.MostRecentPostDate = pmPost.PostDate;
					pmio.MostRecentPostID = pmPost.PostID;
					pmio.MostRecentPostSubject = pmPost.Subject;
				}

				CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageOutbox(replierUserID, null), pob,
					CachingExpirationTypes.UntilDataUpdated);
			}
			
			// The caller's message object gains the reply and is cached again under its thread
			// key, so GetPrivateMessage returns it with the reply included.
			pm.Replies.Add(pmPost);
			CacheRepository.AddOrReplace(GetCacheKey_PrivateMessage(pm.ThreadID), pm, CachingExpirationTypes.UntilChanged);
		}		

		public static PrivateMessage GetPrivateMessage(int threadID)
		{
			string key = GetCacheKey_PrivateMessage(threadID);
			PrivateMessage pm = CacheRepository.Get(key, true) as PrivateMessage;
			if (pm == null)
			{
				pm = PrivateMessageProvider.Instance().GetPrivateMessage(threadID);

				CacheRepository.Add(key, pm, CachingExpirationTypes.UntilChanged);
			}
			if (pm == null) return null;
			// A message flagged as deleted in the database can stay cached but is reported to
			// callers as absent.
			return pm.IsDeletedInDataBase ? null : pm;
		}	
	
		/// <summary>
		/// Passes straight to the provider and returns its result; none of the cache keys built in
		/// this class is touched.
		/// </summary>
		public static int BatchDeletePrivateMessages(int beforeDays)
		{
			return PrivateMessageProvider.Instance().BatchDeletePrivateMessages(beforeDays);

		}
        public static PagingDataSet<PrivateMessageInboxItem> GetPrivateMessagesFromInbox(int userID, PrivateMessageType? messageType, ReadFlag? readFlag, int pageIndex)
        {
            BlockPagingData<PrivateMessageInboxItem> pib = null;
            IList<PrivateMessageInboxItem> paging = null;
            // Page indexes below CacheablePageCount are cut from the cached block for this exact
            // filter pair; deeper pages bypass the cache and ask the provider for a single 20-item
            // page.
            if (pageIndex < CacheablePageCount)
            {
                pib = GetBlockPagingDataFromInbox(userID, messageType, readFlag);
                paging = pib.GetPagingDatas(PageSize, pageIndex);
            }
            else
            {
                pib = PrivateMessageProvider.Instance().GetPrivateMessagesFromInbox(MaxRecords, PageSize, pageIndex,
                    userID, messageType, readFlag);
                paging = pib.GetAll();
            }
            // TotalRecords comes from whichever block was used, so both paths report the total
            // that came with that block.
            return new PagingDataSet<PrivateMessageInboxItem>(paging)
            {
                PageIndex = pageIndex,
                PageSize = PageSize,
                TotalRecords = pib.TotalRecords
            };
        }
		
		/// <summary>
		/// Cache-or-load for one combination of user, message type and read flag; each combination
		/// has its own key, and the write methods here patch only the null/null one.
		/// </summary>
		private static BlockPagingData<PrivateMessageInboxItem> GetBlockPagingDataFromInbox(int userID, PrivateMessageType? messageType, ReadFlag? readFlag)
		{
			string key = GetCacheKey_PrivateMessageInbox(userID, messageType, readFlag);
			// Any non-null entry under the key is returned as is; a miss loads the first 200-item
			// page and caches it.
			BlockPagingData<PrivateMessageInboxItem> pib = CacheRepository.Get(key, true) as BlockPagingData<PrivateMessageInboxItem>;
			if (pib == null)
			{
				pib = PrivateMessageProvider.Instance().GetPrivateMessagesFromInbox(MaxRecords, PageSize * CacheablePageCount,
					1, userID, messageType, readFlag);

				CacheRepository.Add(key, pib, CachingExpirationTypes.UntilDataUpdated);
			}
			return pib;
		}
	
        public static PagingDataSet<PrivateMessageOutboxItem> GetPrivateMessagesFromOutbox(int userID, PrivateMessageType? messageType, int pageIndex)
        {
            BlockPagingData<PrivateMessageOutboxItem> pob = null;
            IList<PrivateMessageOutboxItem> paging = null;
            // Same split as the inbox: page indexes below 10 come from the cached block, and later
            // ones come straight from the provider.
            if (pageIndex < CacheablePageCount)
            {
                pob = GetBlockPagingDataFromOutbox(userID, messageType);
                paging = pob.GetPagingDatas(PageSize, pageIndex);
            }
            else
            {
                pob = PrivateMessageProvider.Instance().GetPrivateMessagesFromOutbox(MaxRecords, PageSize, pageIndex,
                    userID, messageType);
                paging = pob.GetAll();
            }
            return new PagingDataSet<PrivateMessageOutboxItem>(paging)
            {
                PageIndex = pageIndex,
                PageSize = PageSize,
                TotalRecords = pob.TotalRecords
            };			
        }
		
		/// <summary>
		/// Outbox counterpart of GetBlockPagingDataFromInbox, keyed by user and message type only.
		/// </summary>
		private static BlockPagingData<PrivateMessageOutboxItem> GetBlockPagingDataFromOutbox(int userID, PrivateMessageType? messageType)
		{
			string key = GetCacheKey_PrivateMessageOutbox(userID, messageType);
			BlockPagingData<PrivateMessageOutboxItem> pob = CacheRepository.Get(key, true) as BlockPagingData<PrivateMessageOutboxItem>;
			if (pob == null)
			{
				pob = PrivateMessageProvider.Instance().GetPrivateMessagesFromOutbox(MaxRecords, PageSize * CacheablePageCount,
					1, userID, messageType);

				CacheRepository.Add(key, pob, CachingExpirationTypes.UntilDataUpdated);
			}
			return pob;
		}	

		public static int GetNoReadCount(int userID)
		{
			string key = GetCacheKey_PrivateMessageCountOfNoRead(userID);
			int count = 0;
			// The count is cached as a string; a missing or empty entry triggers a provider load,
			// and a string that int.TryParse rejects yields 0.
			string countString = CacheRepository.Get(key, true) as string;
			if (string.IsNullOrEmpty(countString))
			{
				count = PrivateMessageProvider.Instance().GetNoReadCountOfPrivateMessage(userID);

				CacheRepository.Add(key, count.ToString(), CachingExpirationTypes.UntilMinutesElapsed);
			}
			else
				int.TryParse(countString, out count);
			return count;
		}
		
		public static void SetReadFlag(int userID,List<int> threadIDs, bool isRead)
		{
			// A null list is treated as empty: the count and block are stored back unchanged, and
			// the provider gets an empty list.
			if (threadIDs == null)
				threadIDs = new List<int>();
			int noReadCount = GetNoReadCount(userID);
			
			BlockPagingData<PrivateMessageInboxItem> pib = GetBlockPagingDataFromInbox(userID, null, null);
			PrivateMessageInboxItem pmii = null;
			// Only threads found in the cached block whose flag really changes move the count, so
			// a repeated ID counts once. With a count of 5, marking {7, 7, 9} read, where 7 is
			// unread and 9 is already read, gives 4.
			foreach (int threadID in threadIDs)
			{
				pmii = pib.GetAll().Find(
					delegate(PrivateMessageInboxItem n) { return n.ThreadID == threadID; });
				if (pmii != null && pmii.IsRead != isRead)
				{
					pmii.IsRead = isRead;
					if (isRead)
						noReadCount--;
					else
						noReadCount++;
				}
			}
			
			CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageCountOfNoRead(userID), noReadCount.ToString(), CachingExpirationTypes.UntilMinutesElapsed);
			CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageInbox(userID, null, null), pib, CachingExpirationTypes.UntilDataUpdated);
			PrivateMessageProvider.Instance().SetReadFlag(userID, threadIDs, isRead);
		}
		
		public static void SetReadFlag(int userID, int threadID, bool isRead)
		{
			BlockPagingData<PrivateMessageInboxItem> pib = GetBlockPagingDataFromInbox(userID, null, null);
			PrivateMessageInboxItem pmii = pib.GetAll().Find(
				delegate(PrivateMessageInboxItem n) { return n.UserID == userID && n.ThreadID == threadID; });
			if (pmii != null && pmii.IsRead != isRead)
			{
				pmii.IsRead = isRead;
				// The count is read and stored only when the flag actually changes; the block is
				// stored back either way, before the provider call.
				int noReadCount = GetNoReadCount(userID);
				if (isRead)
					noReadCount--;
				else
					noReadCount++;

				CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageCountOfNoRead(userID), noReadCount.ToString(),
					CachingExpirationTypes.UntilMinutesElapsed);
			}
			CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageInbox(userID, null, null), pib, CachingExpirationTypes.UntilDataUpdated);
			PrivateMessageProvider.Instance().SetReadFlag(userID, threadID, isRead);
		}		
		
		public static void DeletePrivateMessageFromInbox(int userID, int threadID)
		{
			BlockPagingData<PrivateMessageInboxItem> pib = GetBlockPagingDataFromInbox(userID, null, null);
			PrivateMessageInboxItem pmii = pib.GetAll().Find(
				delegate(PrivateMessageInboxItem n) {return n.ThreadID == threadID; });
			// The unread count drops by one only for an unread item found in the cached block (for
			// example, 4 becomes 3); deleting a read thread or one outside the block leaves it as
			// is.
			if (pmii != null && pmii.IsRead == false)
				CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageCountOfNoRead(userID),
					(GetNoReadCount(userID) - 1).ToString(), CachingExpirationTypes.UntilMinutesElapsed);
			
			// Every item of the thread is removed from the block, not just the first match.
			pib.RemoveAll(
				delegate(PrivateMessageInboxItem n)	{return n.ThreadID == threadID;});
			
			CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageInbox(userID, null, null), pib, CachingExpirationTypes.UntilDataUpdated);
			PrivateMessageProvider.Instance().DeletePrivateMessageFromMessageBox(userID, threadID, PrivateMessageBoxType.Inbox);
		}
		
		public static void DeletePrivateMessageFromOutbox(int userID, int threadID)
		{
			// Here the provider delete comes first, so a block loaded just after it already lacks
			// the thread, and the RemoveAll changes only a block that was cached before.
			PrivateMessageProvider.Instance().DeletePrivateMessageFromMessageBox(userID, threadID, PrivateMessageBoxType.Outbox);

			BlockPagingData<PrivateMessageOutboxItem> pob = GetBlockPagingDataFromOutbox(userID, null);
			pob.RemoveAll(
				delegate(PrivateMessageOutboxItem n) { return n.ThreadID == threadID; });
			
			CacheRepository.AddOrReplace(GetCacheKey_PrivateMessageOutbox(userID, null), pob, CachingExpirationTypes.UntilDataUpdated);			
		}
		
		public static bool HasOperationPermission(PrivateMessage pm, User user)
		{
			// Returns true for content administrators and for the message's sender or receiver;
			// any other user gets false.
			if (user.IsContentAdministrator)
			{
				return true;
            }

			if (user.UserID == pm.SenderUserID || user.UserID == pm.ReceiverUserID)
				return true;

			return false;
		}
		
		private static string GetCacheKey_PrivateMessageInbox(int userID, PrivateMessageType? messageType, ReadFlag? readFlag)
		{
			// string.Format writes a null filter as empty text, so the unfiltered key for user 5
			// is PrivateMessageInbox::UserID:5-MessageType:-ReadFlag:, the key every write
			// patches.
			return string.Format("PrivateMessageInbox::UserID:{0}-MessageType:{1}-ReadFlag:{2}", userID, messageType,readFlag);
		}
		
		private static string GetCacheKey_PrivateMessageOutbox(int userID, PrivateMessageType? messageType)
		{
			return string.Format("PrivateMessageOutbox::UserID:{0}-MessageType:{1}", userID, messageType);
		}
		
		private static string GetCacheKey_PrivateMessageCountOfNoRead(int userID)
		{
			return "PrivateMessageCountOfNoRead:" + userID;
		}
		
		private static string GetCacheKey_PrivateMessage(int threadID)
		{
			return "PrivateMessage:" + threadID;
		}
		
	}
}
