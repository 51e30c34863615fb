// Stand-in for the backend's messages to the resident (the data file's Messages per resident).
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public partial class State
    {
        /// <summary>IsGivenOfferAvailable is worked out on the device; ReadTimestamp is kept here.</summary>
        [Api]
        public GetMessageListResponse GetMessageList(Call c, GetMessageListRequest r) => new GetMessageListResponse { MessageList = Resident(c.Subject).Messages };

        [Api]
        public SetMessageReadResponse SetMessageRead(Call c, SetMessageReadRequest r)
        {
            var message = Resident(c.Subject).Messages.FirstOrDefault(m => m.MessageID == r.MessageID) ?? throw Error("Meddelandet finns inte.");
            message.ReadTimestamp ??= DateTime.Now;
            return new SetMessageReadResponse();
        }

        [Api]
        public DeleteMessageResponse DeleteMessage(Call c, DeleteMessageRequest r)
        {
            if (Resident(c.Subject).Messages.RemoveAll(m => m.MessageID == r.MessageID) == 0)
                throw Error("Meddelandet finns inte.");
            return new DeleteMessageResponse();
        }

        [Api]
        public DeleteAllMessagesResponse DeleteAllMessages(Call c, DeleteAllMessagesRequest r)
        {
            Resident(c.Subject).Messages.RemoveAll(m => r.MessageIDList?.Contains(m.MessageID) ?? false);
            return new DeleteAllMessagesResponse();
        }
    }
}
