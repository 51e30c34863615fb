using System.Collections.Generic;

namespace App2.Managers
{
    /// <summary>
    /// What a form step knows before the form is fetched: the issue and product it belongs to and
    /// the units its answers may be sent to.
    /// </summary>
    public class FormInfo
    {
        public int? IssueID { get; set; }

        /// <summary>
        /// Null for a new form; the form item's ID when a submitted form is opened.
        /// </summary>
        public string IssueItemID { get; set; }

        public string PersonalNumber { get; set; }

        public int? ProductID { get; set; }

        public string Header { get; set; }

        /// <summary>
        /// True when the answers are sent to a unit of UnitIDList.
        /// </summary>
        public bool UseUnitIDList { get; set; }

        public List<int> UnitIDList { get; set; }

        public int? CameFromUnitID { get; set; }

        /// <summary>
        /// The user picks the receiving unit only when there is more than one to choose from; a
        /// single unit is used without asking.
        /// </summary>
        public bool UnitMustBeSelected => UseUnitIDList && UnitIDList?.Count != 1;
    }
}
