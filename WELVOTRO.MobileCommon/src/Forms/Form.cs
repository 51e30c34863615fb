/*
 * Data contract for a product's form: its name, its description and its list of FormItem entries,
 * sent under the keys _1 to _4.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon.Forms
{
    [DataContract]
    public class Form
    {
        [DataMember(Name = "_1")]
        public string Name { get; set; } //from entry_form

        [DataMember(Name = "_2")]
        public string Description { get; set; }  //from entry_form

        [DataMember(Name = "_3")]
        public int ProductID { get; set; } //from entry_form

        /// <summary>
        /// This list is left null if the payload omits _4.
        /// </summary>
        [DataMember(Name = "_4")]
        public List<FormItem> FormItemList { get; set; } //from entry_form
    }
}
