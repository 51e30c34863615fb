using System;

namespace App2
{
    /// <summary>
    /// Tells whether the participant with this connection ID raised or lowered a hand.
    /// </summary>
    public class RaisedHandEventArgs : EventArgs
    {
        public bool RaisedHand { get; private set; }
        public string ConnectionID { get; private set; }

        public RaisedHandEventArgs(bool raisedHand, string connectionID)
        {
            this.RaisedHand = raisedHand;
            this.ConnectionID = connectionID;
        }
    }
}
