// Stand-in for the Steamworks (Facepunch) Ugc.ResultPage: one page of query results.
using System.Collections.Generic;

namespace Steamworks.Ugc
{
    public partial struct ResultPage
    {
        public int ResultCount;
        public int TotalCount;
        public IEnumerable<Item> Entries;
    }
}
