/*
 * States the drop-in page can be in, from joining the queue to its end.
 */
namespace App2.ViewModels
{
    public enum DropInPageState
    {
        NotInQueue,
        AlreadyInQueue,
        WaitingInQueue,
        MeetingIsStarted,
        MeetingIsHandled,
        CancelledByResident,
        QueueClosed,
    }
}
