// Stand-in for UnityScript's Array (UnityScript.Lang.Array): a list of objects with Add and an
// indexer.
using System.Collections.Generic;

namespace UnityScript.Lang
{
    public class Array
    {
        readonly List<object> items = new List<object>();

        public void Add(object value) => this.items.Add(value);

        public object this[int index] => this.items[index];
    }
}
