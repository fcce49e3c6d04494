/*
 * Collects COM objects handed out by interop calls so they can all be released at one point.
 * Callers pass each object through Track or list, which return it unchanged, and later call
 * ReleaseAll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
namespace AbstractNorlaniaAddIn
{
    public sealed class ComRegistry
    {
        private readonly List<object> comObjects;

        public ComRegistry()
        {
            comObjects = new List<object>();
        }

        public T Register<T>(T comObject)
        {
            return Track(comObject);
        }

        public T Track<T>(T comObject)
        {
            if (comObject == null)
            {
                return comObject;
            }
            comObjects.Add(comObject);
            return comObject;
        }

        public IEnumerable<T> list<T>(IEnumerable comEnumerable)
        {
            if (comEnumerable == null)
            {
                return null;
            }
            List<T> result = new List<T>();
            IEnumerator enumerator = comEnumerable.GetEnumerator();
            Track(comEnumerable);
            // Throws InvalidCastException when the enumerator does not implement ICustomAdapter.
            // The object behind the adapter is tracked so that it is released as well.
            ICustomAdapter adapter = (ICustomAdapter)enumerator;
            Track(adapter.GetUnderlyingObject());
            while (enumerator.MoveNext())
            {
                result.Add((T)Track(enumerator.Current));
            }
            return result;
        }

        public void ReleaseAll()
        {
            // Releases in reverse order of tracking, so items go before the enumerator and the
            // collection they came from. An object tracked twice is released twice.
            for (int i = comObjects.Count - 1; i >= 0; i--)
            {
                Release(comObjects[i]);
            }
            comObjects.Clear();
        }

        public static void Release(object comObject)
        {
            if (comObject == null)
            {
                return;
            }
            try
            {
                Marshal.ReleaseComObject(comObject);
            }
            catch (Exception exception)
            {
                Log.Warn("" + comObject, exception);
            }
        }
    }
}
