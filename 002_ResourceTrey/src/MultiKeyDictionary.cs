/*
 * Two-level dictionary: reading an outer key through the indexer creates and stores an empty inner
 * dictionary the first time, while the two-key ContainsKey checks both levels without adding
 * anything.
 */
using System.Collections.Generic;
public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2, T3>>
{
    public new Dictionary<T2, T3> this[T1 key]
    {
        get
        {
            if (!base.ContainsKey(key))
                base.Add(key, new Dictionary<T2, T3>());
            Dictionary<T2, T3> value;
            base.TryGetValue(key, out value);
            return value;
        }
    }

    public bool ContainsKey(T1 key1, T2 key2)
    {
        Dictionary<T2, T3> value;
        base.TryGetValue(key1, out value);
        if (value == null)
            return false;
        return value.ContainsKey(key2);
    }
}
