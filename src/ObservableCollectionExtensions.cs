/*
 * Adds in-place removal of matching items to ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;

namespace HelloDoor
{
    public static class ObservableCollectionExtensions
    {
        public static void RemoveAll<T>(this ObservableCollection<T> collection,
                                   Func<T, bool> condition)
        {
            // The loop walks from the end so that each removal does not shift indexes still to be
            // checked. Each removal raises its own change notification.
            for (int i = collection.Count - 1; i >= 0; i--)
            {
                if (condition(collection[i]))
                {
                    collection.RemoveAt(i);
                }
            }
        }
    }
}
