/*
 * Adds a key only when it is absent, so a duplicate key keeps its first value instead of throwing.
 */
using System.Collections.Generic;

namespace obletec.DocumentRecognition.ExtensionMethods;

public static class DictionaryExtensionMethods
{
    public static void AddUnique<T, T2>(this Dictionary<T, T2> dictionary, T key, T2 value)
    {
        if (!dictionary.ContainsKey(key))
            dictionary.Add(key, value);
    }
}
