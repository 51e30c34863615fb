using System;
using _WELVOTRO.MobileCommon;

namespace App2
{
    /// <summary>
    /// The ward relation an ActAsAgentItem row was selected or deleted for.
    /// </summary>
    public class ActAsAgentEventArgs : EventArgs
    {
        public ResidentProfileRelation relation { get; set; }
    }
}
