// Stand-in helpers for Office's COM collections: 1-based, and their enumerators implement
// ICustomAdapter as the enumerators of COM collections do (ComRegistry.list casts to it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OfficeStubs
{
    public class ComEnumerator : IEnumerator, ICustomAdapter
    {
        private readonly IEnumerator inner;
        private readonly object owner;

        public ComEnumerator(object owner, IEnumerable items)
        {
            this.owner = owner;
            inner = items.GetEnumerator();
        }

        public object Current { get { return inner.Current; } }
        public bool MoveNext() { return inner.MoveNext(); }
        public void Reset() { inner.Reset(); }
        public object GetUnderlyingObject() { return owner; }
    }

    /// <summary>A 1-based collection over a list, or over a function that lists the items anew.</summary>
    public class ComCollection<T> : IEnumerable
    {
        private readonly Func<List<T>> items;

        public ComCollection(List<T> list) { items = () => list; }
        public ComCollection(Func<List<T>> lister) { items = lister; }

        protected List<T> Items { get { return items(); } }

        public int Count { get { return Items.Count; } }

        public T this[int index]
        {
            get
            {
                if (index < 1 || index > Items.Count) throw new COMException("The requested member of the collection does not exist.");
                return Items[index - 1];
            }
        }

        public IEnumerator GetEnumerator() { return new ComEnumerator(this, Items.ToArray()); }
    }
}
