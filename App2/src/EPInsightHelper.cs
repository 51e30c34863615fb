/*
 * Builds a fixed lookup of insight result types, each with an ID, a display name, a Prio and a
 * color style from ApplicationHelper.
 */
using System.Collections.Generic;

namespace App2
{
    public static class EPInsightHelper
    {
        public static List<InsightResultType> GetInsightResultTypeList()
        {
                // Each call builds a new list, so changes made by one caller do not reach later
                // calls. Entries are not in ID order: OKColor entries have Prio 10–12,
                // TechErrorColor has 20 and NoKColor entries have 30–32.
                return new List<InsightResultType>()
                {
                    new InsightResultType() { ID = 0, Name = "Bra", Prio = 11, ColorID = (int)ApplicationHelper.ColorStyleID.OKColor },
                    new InsightResultType() { ID = 3, Name = "Bra - Högt", Prio = 12, ColorID = (int)ApplicationHelper.ColorStyleID.OKColor },
                    new InsightResultType() { ID = 4, Name = "Bra - Lågt", Prio = 10, ColorID = (int)ApplicationHelper.ColorStyleID.OKColor },
                    new InsightResultType() { ID = 1, Name = "Dåligt", Prio = 31, ColorID = (int)ApplicationHelper.ColorStyleID.NoKColor },
                    new InsightResultType() { ID = 5, Name = "Dåligt - Högt", Prio = 32, ColorID = (int)ApplicationHelper.ColorStyleID.NoKColor },
                    new InsightResultType() { ID = 6, Name = "Dåligt - Lågt", Prio = 30, ColorID = (int)ApplicationHelper.ColorStyleID.NoKColor },
                    new InsightResultType() { ID = 2, Name = "Tekniskt fel", Prio = 20, ColorID = (int)ApplicationHelper.ColorStyleID.TechErrorColor },
                };
        }

        /// <summary>
        /// Plain mutable holder; ColorID stores the ColorStyleID enum as its integer value.
        /// </summary>
        public class InsightResultType
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public int Prio { get; set; }
            public int ColorID { get; set; }
        }
    }
}
