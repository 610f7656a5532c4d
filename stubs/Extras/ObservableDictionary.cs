// Stand-in for the outside library's bindable dictionary: key/value pairs that tell bindings of each change.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SoldeNiaTools.Extras
{
    public class ObservableDictionary<TKey, TValue> : ObservableCollection<KeyValuePair<TKey, TValue>>
    {
        public TValue this[TKey key]
        {
            get => TryGetValue(key, out var value) ? value : throw new KeyNotFoundException(key?.ToString());
            set {
                var index = IndexOf(key);
                if (index < 0) Add(new KeyValuePair<TKey, TValue>(key, value));
                else SetItem(index, new KeyValuePair<TKey, TValue>(key, value));
            }
        }

        /// <summary>Adds a pair; an existing key throws, as in Dictionary.</summary>
        public void Add(TKey key, TValue value)
        {
            if (ContainsKey(key)) throw new System.ArgumentException("The key is already present: " + key);
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public bool ContainsKey(TKey key) => IndexOf(key) >= 0;

        public bool TryGetValue(TKey key, out TValue value)
        {
            var index = IndexOf(key);
            value = index < 0 ? default : Items[index].Value;
            return index >= 0;
        }

        private int IndexOf(TKey key)
        {
            for (var i = 0; i < Items.Count; i++) {
                if (EqualityComparer<TKey>.Default.Equals(Items[i].Key, key)) return i;
            }
            return -1;
        }
    }
}
