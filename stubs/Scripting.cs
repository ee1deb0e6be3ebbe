// Stand-in for the Microsoft Scripting Runtime (Scripting.Dictionary); only the members this plug-in calls.
using System.Collections.Generic;

namespace Scripting
{
    public class Dictionary
    {
        private readonly Dictionary<object, object> _items = new Dictionary<object, object>();

        public int Count
        {
            get { return _items.Count; }
        }

        public void Add(ref object Key, ref object Item)
        {
            _items.Add(Key, Item);
        }

        public bool Exists(ref object Key)
        {
            return _items.ContainsKey(Key);
        }

        /// <summary>
        /// A missing key gives null and adds nothing; Scripting.Dictionary adds the key with an
        /// empty item.
        /// </summary>
        public object get_Item(ref object Key)
        {
            object item;
            return _items.TryGetValue(Key, out item) ? item : null;
        }

        public object Items()
        {
            return new List<object>(_items.Values).ToArray();
        }

        public object Keys()
        {
            return new List<object>(_items.Keys).ToArray();
        }
    }
}
