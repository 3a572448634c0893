using System;
using System.Collections.Generic;
using System.Linq;

namespace Polymod
{
    /// <summary>
    /// Some dictionary-related helper methods.
    /// </summary>
    internal static class DictionaryHelpers
    {
        /// <summary>
        /// Get existring value from dictiontary or if not exist - return new value
        /// </summary>
        /// <typeparam name="Key">Key Type</typeparam>
        /// <typeparam name="Value">Value type. Must have default constructor</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <returns>Value or new created value</returns>
        public static Value GetOrNew<Key, Value>(this IDictionary<Key, Value> dictionary,Key key) where Value : new()
        {
            return dictionary.GetOr<Key, Value>(key, () =>
            {
                // For a value type default(Value) is non-null and is returned as is; for a
                // reference type a new instance is built. Nothing is stored in the dictionary.
                return default(Value) != null ? default(Value) : new Value();
            });
        }
        /// <summary>
        /// Get existing value or if not exist - return empty array
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Element type in array</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <returns>Array value or empty array</returns>
        public static Value[] GetOrEmpty<Key, Value>(this IDictionary<Key, Value[]> dictionary, Key key)
        {
            return dictionary.GetOr<Key, Value[]>(key, () =>
            {
                // A fresh empty array on each miss; the dictionary is left unchanged.
                return new Value[0];
            });
        }
        /// <summary>
        /// Get value or if not exist - return default(Value) - probably null
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <returns>Value or default(Value)</returns>
        public static Value GetOrDefault<Key, Value>(this IDictionary<Key, Value> dictionary, Key key) where Value : class
        {
            // The class constraint makes the fallback null.
            return dictionary.GetOr(key, () =>
            {
                return default(Value);
            });
        }
        /// <summary>
        /// Get value or if not exist - return default value
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="valueIfNotExist">Value to return if not exist</param>
        /// <returns>Value or default value</returns>
        public static Value GetOr<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Value valueIfNotExist)
        {
            // The fallback value is captured once and returned on every miss without being stored.
            return dictionary.GetOr(key, () =>
            {
                return valueIfNotExist;
            });
        }
        /// <summary>
        /// Get value or if not exist - evaluate delegate
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="valueIfNotExist">Value provider delegate</param>
        /// <returns>Creates</returns>
        public static Value GetOr<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Func<Value> valueIfNotExist)
        {
            Value value;
            // On a miss the delegate runs on every call, since its result is never added to the
            // dictionary.
            if (!dictionary.TryGetValue(key, out value))
            {
                return valueIfNotExist();
            }
            return value;
        }
        /// <summary>
        /// Create new instance of value if not exist and return it.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <returns>Created value</returns>
        public static Value GetOrCreateNew<Key, Value>(this IDictionary<Key, Value> dictionary, Key key) where Value : new()
        {
            return dictionary.GetOrCreate<Key, Value>(key, () =>
            {
                // Same choice of value as GetOrNew, but here the value is also added under the
                // key.
                return default(Value) != null ? default(Value) : new Value();
            });
        }
        /// <summary>
        /// Create new instance of value if not exist and return it.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        ///<param name="synclock">Object to lock on. Provide this argument when dictionary is used in setting-like manner</param>
        /// <returns>Created value</returns>
        public static Value GetOrCreateNew<Key, Value>(this IDictionary<Key, Value> dictionary, Key key,Object synclock) where Value : new()
        {
            // Same as the overload above, with creation serialized on synclock.
            return dictionary.GetOrCreate<Key, Value>(key, () =>
            {
                return default(Value) != null ? default(Value) : new Value();
            },synclock);
        }
        /// <summary>
        /// Assign default value to key if not exist and return it.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <returns>Default value</returns>
        public static Value GetOrCreateDefault<Key, Value>(this IDictionary<Key, Value> dictionary, Key key) where Value : class
        {
            // Stores null under the key, so later lookups find the key present with a null value.
            return dictionary.GetOrCreate<Key, Value>(key, () =>
            {
                return default(Value);
            });
        }
        /// <summary>
        /// Assign default value to key if not exist and return it.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        ///<param name="synclock">Object to lock on. Provide this argument when dictionary is used in setting-like manner</param>
        /// <returns>Default value</returns>
        public static Value GetOrCreateDefault<Key, Value>(this IDictionary<Key, Value> dictionary, Key key,Object synclock) where Value : class
        {
            return dictionary.GetOrCreate<Key, Value>(key, () =>
            {
                return default(Value);
            },synclock);
        }
        /// <summary>
        /// Assign specified value to key if not exist and return assigned value.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="valueIfNotExist">Value if not exists</param>
        /// <returns>Assigned value</returns>
        public static Value GetOrCreate<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Value valueIfNotExist)
        {
            return dictionary.GetOrCreate<Key, Value>(key, () =>
            {
                return valueIfNotExist;
            });
        }
        /// <summary>
        /// Assign specified value to key if not exist and return assigned value.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="valueIfNotExist">Value if not exists</param>
        ///<param name="synclock">Object to lock on. Provide this argument when dictionary is used in setting-like manner</param>
        /// <returns>Assigned value</returns>
        public static Value GetOrCreate<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Value valueIfNotExist,Object synclock)
        {
            return dictionary.GetOrCreate<Key, Value>(key, () =>
            {
                return valueIfNotExist;
            },synclock);
        }
        /// <summary>
        /// Assign specified value to key if not exist and return assigned value.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="valueIfNotExist">Value provider delegate</param>
        /// <returns>Value</returns>
        public static Value GetOrCreate<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Func<Value> valueIfNotExist)
        {
            // A null synclock selects the unlocked path below.
            return dictionary.GetOrCreate<Key, Value>(key, valueIfNotExist, null);
        }
        /// <summary>
        /// Assign specified value to key if not exist and return assigned value.
        /// </summary>
        /// <typeparam name="Key">Key type</typeparam>
        /// <typeparam name="Value">Value type</typeparam>
        /// <param name="dictionary">Dictionary</param>
        /// <param name="key">Key</param>
        /// <param name="valueIfNotExist">Value if not exists</param>
        ///<param name="synclock">Object to lock on. Provide this argument when dictionary is used in setting-like manner</param>
        /// <returns>Assigned value</returns>
        public static Value GetOrCreate<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Func<Value> valueIfNotExist,Object synclock)
        {
            Value value;
            // Given a synclock, every lookup runs under it, since a read concurrent with Add is
            // unsafe; without one the lookup takes no lock.
            if (synclock != null || !dictionary.TryGetValue(key, out value))
            {
                if (synclock != null)
                {
                    lock (synclock)
                    {
                        // Checked inside the lock because another thread may have added the key;
                        // without it Add would throw on a duplicate key.
                        if (!dictionary.TryGetValue(key, out value))
                        {
                            value = valueIfNotExist();
                            dictionary.Add(key, value);
                        }
                    }
                }
                else
                {
                    // Without a lock two concurrent callers can both miss, and the second Add then
                    // throws ArgumentException.
                    value = valueIfNotExist();
                    dictionary.Add(key, value);
                }
            }
            return value;
        }
    }
}
