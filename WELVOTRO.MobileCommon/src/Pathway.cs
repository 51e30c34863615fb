using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class Pathway
    {
        [DataMember]
        public List<PathwayStep> PathwayStepList { get; set; }

        /// <summary>
        /// The first step not yet started that can be opened, or null when there is none.
        /// </summary>
        public PathwayStep GetNextStep()
        {
            return PathwayStepList?.FirstOrDefault(m => m.StepStatus == StepStatusEnum.NotStarted && m.CanBeOpened);
        }
    }
}
