// Stand-in for the maker's MobileControls library, written from TorreVia's calls: a keyed group
// of items for grouped lists (headers bind Key).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MobileControls.Common.Utils
{
    public class Grouping<TKey, TItem> : ObservableCollection<TItem>
    {
        public TKey Key { get; }

        public Grouping(TKey key, IEnumerable<TItem> items) : base(items ?? new TItem[0])
        {
            Key = key;
        }
    }
}
