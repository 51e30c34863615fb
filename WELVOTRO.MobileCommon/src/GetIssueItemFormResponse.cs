/*
 * Returns a form together with the FormAnswer saved for it, so a submitted form item can be shown
 * with its answers.
 */
using _WELVOTRO.MobileCommon.Forms;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class GetIssueItemFormResponse : Response
    {
        [DataMember]
        public Form Form { get; set; }

        [DataMember]
        public FormAnswer FormAnswer { get; set; }

        public GetIssueItemFormResponse()
        {
            Result = new Result();
        }
    }
}
