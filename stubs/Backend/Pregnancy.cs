// Stand-in for the backend's pregnancy items: the resident reads which delivery unit was assigned.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public partial class State
    {
        [Api]
        public SetReadAssignedPartusUnitTimestampResponse SetReadAssignedPartusUnitTimestamp(Call c, SetReadAssignedPartusUnitTimestampRequest r)
        {
            var item = Item<IssueItemPregnancy>(c, int.Parse(r.IssueItemID)).Item;
            if (item.AssignedPartusUnitID == null)
                throw Error("Ingen förlossningsenhet är tilldelad ännu.");
            item.ReadAssignedPartusUnitTimestamp ??= DateTime.Now;
            return new SetReadAssignedPartusUnitTimestampResponse();
        }
    }
}
