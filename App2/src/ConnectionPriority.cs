/*
 * Pairs a connection ID with an integer weight that is set once at construction; nothing here
 * ranks or compares these pairs.
 */
namespace App2
{
    public class ConnectionPriority
    {
        public string ConnectionID { get; private set; }
        public int PriorityWeightExclIsShowingVideo { get; private set; }

        public ConnectionPriority(string connectionID, int priorityWeightExclIsShowingVideo)
        {
            ConnectionID = connectionID;
            PriorityWeightExclIsShowingVideo = priorityWeightExclIsShowingVideo;
        }
    }
}
