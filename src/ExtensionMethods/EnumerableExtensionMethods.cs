/*
 * Appends items that are not yet in the list, compared by Equals. Repeats within items are skipped
 * as well.
 */
using System;
using System.Collections.Generic;

namespace obletec.DocumentRecognition.ExtensionMethods;

public static class EnumerableExtensionMethods
{
    public static void AddUnique<T>(this IList<T> self, IEnumerable<T> items)
    {
        foreach (T item in items)
            if (!self.Contains(item))
                self.Add(item);
    }
}
