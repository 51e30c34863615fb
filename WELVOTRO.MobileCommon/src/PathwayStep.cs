using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class PathwayStep
    {
        /// <summary>
        /// Empty until the step has created an item in the issue.
        /// </summary>
        [DataMember]
        public string IssueItemID { get; set; }

        [DataMember]
        public string Header { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// A StepStatusEnum value: 1 not started, 2 ongoing, 3 done.
        /// </summary>
        [DataMember]
        public int StepStatus { get; set; }

        [DataMember]
        public bool CanBeOpened { get; set; }

        /// <summary>
        /// 5 is an information step.
        /// </summary>
        [DataMember]
        public int BehaviourNodeType { get; set; }

        [DataMember]
        public int? BehaviourNodeID { get; set; }

        [DataMember]
        public int? IssueProcessID { get; set; }

        [DataMember]
        public int IconType { get; set; }

        [DataMember]
        public List<PathwayProduct> PathwayProductList { get; set; }

        /// <summary>
        /// True when the resident has to choose one of the step's products first.
        /// </summary>
        public bool HasMultipleProducts => PathwayProductList?.Count > 1;
    }
}
