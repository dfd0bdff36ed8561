// Stand-in for the game server's table scans (TableBase): ?tn=Table&hk=HashKey&aid=..&token=..[&lh=lastHash&lr=lastRange], paged.
using System.Collections.Generic;
using System.Linq;

namespace GameServerStandIn
{
	static class TableScripts
	{
		public const int PageSize = 50;

		// Whole table.
		[Script("core/scn")]
		[Script("core/qrcv")]
		[Script("core/tcqy")]
		static void Scan(Request q, Reply r)
		{
			Page(q, r, false);
		}

		// The account's rows.
		[Script("core/qry")]
		[Script("core/aiqy")]
		[Script("core/apqy")]
		static void Query(Request q, Reply r)
		{
			Page(q, r, true);
		}

		static void Page(Request q, Reply r, bool ofAccount)
		{
			Table t = Tables.Get(q["tn"]) ?? Tables.Open(q["tn"], q["hk"], null);
			List<Item> rows = t.Sorted(ofAccount ? t.OfAccount(q.Aid) : t.Items);
			int start = 0;
			if (!string.IsNullOrEmpty(q["lh"]))
				start = rows.FindIndex(i => i.S(t.HashKey) == q["lh"] && (t.RangeKey == null || i.S(t.RangeKey) == q["lr"])) + 1;
			List<Item> page = rows.Skip(start).Take(PageSize).ToList();
			bool hasNext = start + page.Count < rows.Count;
			r["body"] = new Dictionary<string, object> { { "Items", Item.DdbList(page) }, { "Count", page.Count } };
			r["hasNext"] = hasNext;
			if (hasNext)
			{
				Item last = page[page.Count - 1];
				r["lastHash"] = last.S(t.HashKey);
				r["lastRange"] = t.RangeKey == null ? "" : last.S(t.RangeKey);
			}
		}
	}
}
