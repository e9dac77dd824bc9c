/*
 * Sort keys for article lists by symbol, name or location, each carrying a Polish Description
 * text.
 */
using System.ComponentModel;

namespace MobileAppMvvm.Models
{
    public enum SortArticles
    { 
        [Description("Symbol")]
        Symbol = 0,
        [Description("Nazwa")]
        Name = 1,
        [Description("Lokalizacja")]
        Location = 2
    }
}
