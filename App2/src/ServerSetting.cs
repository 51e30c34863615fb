/*
 * Plain data types describe a server (a name and two URLs) and a login option, whose popup spoken
 * text and authentication service key are computed from its other properties on each read.
 */
using _WELVOTRO.MobileCommon;

namespace App2
{
    public class Server
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string WebUrl { get; set; }
    }
    public class LoginMethod
    {
        public int LoginMethodID { get; set; }
        public int LoginSessionType { get; set; }
        public string Name { get; set; }
        public string ButtonImageSource { get; set; }
        public string PopupImageSource { get; set; }
        public double PopupImageSize { get; set; }
        public string PopupHeader { get; set; }
        public string PopupDescription { get; set; }
        /// <summary>
        /// Joins the header and description with one space, so a null part still leaves the space:
        /// header "A" with a null description gives "A ".
        /// </summary>
        public string PopupVoiceOverName
        {
            get { return PopupHeader + " " + PopupDescription; }
        }
        public bool IsOtherDevice { get; set; }

        /// <summary>
        /// Picks the setting that matches LoginSessionType and reads it from App.Current.Settings
        /// on each access rather than storing it.
        /// </summary>
        public string GrandApiAuthenticateServiceKey
        {
            get
            {
                // Any session type other than the three checked below returns this empty string.
                string key = "";
                if(LoginSessionType == LoginSessionTypes.MobileBankID2)
                {
                    key = App.Current.Settings.GrandIDAuthenticateServiceKey2;
                }
                else if(LoginSessionType == LoginSessionTypes.BankIDOnFile)
                {
                    key = App.Current.Settings.GrandIDBankIDOnFileAuthenticateServiceKey;
                }
                else if (LoginSessionType == LoginSessionTypes.FrejaID)
                {
                    key = App.Current.Settings.GrandIDFrejaAuthenticateServiceKey;
                }
                return key;
            }
        }
    }
}
