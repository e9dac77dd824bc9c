/*
 * Sort orders for document items by symbol, name or location. Each even value sorts ascending, and
 * the odd value after it sorts the same key descending. Each Description holds Polish text.
 */
using System.ComponentModel;

namespace MobileAppMvvm.Models
{
    public enum SortDocItems
    {
        [Description("Symbol rosnąco")]
        Symbol = 0,
        [Description("Symbol malejąco")]
        SymbolDesc = 1,
        [Description("Nazwa rosnąco")]
        Name = 2,
        [Description("Nazwa malejąco")]
        NameDesc = 3,
        [Description("Lokalizacja rosnąco")]
        Location = 4,
        [Description("Lokalizacja malejąco")]
        LocationDesc = 5,
    }
}
