using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    /// <summary>
    /// Outcome is carried by the base Response only.
    /// </summary>
    [DataContract]
    public class UndoLabOrderResponse : Response
    {
    }

}
