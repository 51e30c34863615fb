using System;

namespace App2
{
    /// <summary>
    /// For events that regards a specific connection, i.e. that regards someone present in the session.
    /// </summary>
    public class VideoConnectionEventArgs : EventArgs
    {
        public object StreamContainer { get; set; }

        public string ConnectionID { get; private set; }
        
        public OpenTokenConnectionData OpenTokenConnectionData { get; private set; }

        public bool? IsScreenSharing { get; private set; }

        /// <summary>
        /// Data is optional; when blank, OpenTokenConnectionData stays null. Invalid JSON makes the
        /// constructor throw.
        /// </summary>
        public VideoConnectionEventArgs(string data, string connectionID, bool? isScreenSharing = null)
        {
            if (string.IsNullOrWhiteSpace(data) == false)
            {
                data = data.Trim();          // remove whitespaces in beginning and end so it can be parsed

                OpenTokenConnectionData = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenTokenConnectionData>(data);
            }        

            ConnectionID = connectionID;
            IsScreenSharing = isScreenSharing;
        }
    }
}
