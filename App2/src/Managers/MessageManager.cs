/*
 * Caches the resident's message list behind one lock that guards the list, the shared fetch task
 * and the personal number it was fetched for. LoadAllMessages starts a fetch only when none is
 * cached or the resident changed. GetMessageList only reads memory, so callers await
 * LoadAllMessages first. SaveMessageAsRead updates the cached copy after the server accepts it,
 * avoiding a refetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;

namespace App2.Managers
{
    /// <summary>
    /// Keeps the resident's messages. The list is fetched once and then read from memory until it
    /// is invalidated or the resident changes; calls made while a fetch runs share that fetch.
    /// </summary>
    public class MessageManager
    {
        private readonly object messageListLock = new object();
        private List<Message> messageList = new List<Message>();
        private Task loadTask;
        private string loadedForPnr;

        public Task LoadAllMessages()
        {
            lock (messageListLock)
            {
                var pnr = App.Current.ResidentProfile?.PersonalNumber;
                // A null personal number is a key like any other. Example: after loading resident
                // A, showing B makes pnr differ, so a new fetch starts and A's unfinished fetch is
                // discarded when it returns.
                if (loadTask == null || loadedForPnr != pnr)
                {
                    loadedForPnr = pnr;
                    loadTask = FetchMessageList(pnr);
                }
                // Concurrent callers get this same task and share one request.
                return loadTask;
            }
        }

        private async Task FetchMessageList(string pnr)
        {
            var request = new GetMessageListRequest { PersonalNumber = pnr };
            var response = await ServiceClient.Post<GetMessageListResponse, GetMessageListRequest>("GetMessageList", request);
            lock (messageListLock)
            {
                // A fetch for a resident no longer shown is dropped.
                if (loadedForPnr != pnr)
                {
                    return;
                }
                if (ServiceClient.IsOk(response))
                {
                    // Until this replacement, GetMessageList still returns the previous list,
                    // which after a resident change is the earlier resident's.
                    messageList = response.MessageList ?? new List<Message>();
                }
                else
                {
                    // A failed fetch is tried again on the next load.
                    loadTask = null;
                }
            }
        }

        public List<Message> GetMessageList()
        {
            lock (messageListLock)
            {
                // Returns a copy of the list, so callers can enumerate it while a fetch swaps the
                // list; the Message objects themselves are shared.
                return messageList.ToList();
            }
        }

        public void InvalidateMessageList()
        {
            lock (messageListLock)
            {
                // Only drops the task; the cached list stays readable until the next load replaces
                // it.
                loadTask = null;
            }
        }

        public async Task SaveMessageAsRead(int messageID)
        {
            var request = new SetMessageReadRequest
            {
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                MessageID = messageID
            };
            var response = await ServiceClient.Post<SetMessageReadResponse, SetMessageReadRequest>("SetMessageRead", request);
            if (ServiceClient.IsOk(response))
            {
                lock (messageListLock)
                {
                    var message = messageList.FirstOrDefault(m => m.MessageID == messageID);
                    if (message != null)
                    {
                        // Marks the cached message read with the phone's time once the server has
                        // confirmed it, so the list stays current without refetching.
                        message.ReadTimestamp = DateTime.Now;
                    }
                }
            }
        }
    }
}
