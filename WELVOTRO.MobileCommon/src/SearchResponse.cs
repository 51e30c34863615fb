/*
 * Search reply that adds no members to Response.
 */
using System.Runtime.Serialization;

namespace _WELVOTRO.MobileCommon
{
    [DataContract]
    public class SearchResponse : Response
    {

    }
}
