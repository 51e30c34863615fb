/*
 * Two agent kinds numbered from one, so a default value of zero matches neither of them.
 */
namespace _WELVOTRO.MobileCommon
{
    public enum AgentType
    {
        Guardian = 1,
        Assigned = 2
    }
}
