/*
 * Extension methods that look up a key and fall back to another value when the key is absent. The
 * GetOr family only returns the fallback, while the GetOrCreate family also stores it under the
 * key. Every overload funnels into the Func-taking GetOr or the five-argument GetOrCreate, and the
 * fallback factory runs only when the key is missing.
 */
using System;
using System.Collections.Generic;

namespace Polymod
{
    internal static class DictionaryHelpers
    {
        
        /// <summary>
        /// For a reference type default(Value) is null, so a fresh instance is built. For a value
        /// type the default is returned, which for a struct equals new Value(). The dictionary is
        /// left unchanged.
        /// </summary>
        public static Value GetOrNew<Key, Value>(this IDictionary<Key, Value> dictionary, Key key)
            where Value : new()
        {
            return dictionary.GetOr(
                key,
                () => default(Value) == null ? new Value() : default(Value)
            );
        }

        /// <summary>
        /// Each miss returns a new zero-length array, and nothing is stored.
        /// </summary>
        public static Value[] GetOrEmpty<Key, Value>(this IDictionary<Key, Value[]> dictionary, Key key)
        {
            return dictionary.GetOr(
                key,
                () => new Value[0]);
        }

        public static Value GetOrDefault<Key, Value>(this IDictionary<Key, Value> dictionary, Key key)
            where Value: class
        {
            return dictionary.GetOr(
                key,
                () => default(Value));
        }

        public static Value GetOr<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Value valueIfNotExist)
        {
            return dictionary.GetOr(
                key,
                () => valueIfNotExist
            );
        }

        public static Value GetOr<Key, Value>(this IDictionary<Key,Value> dictionary, Key key, Func<Value> valueIfNotExist)
        {
            Value value;
            if (!dictionary.TryGetValue(key, out value))
                return valueIfNotExist();
            return value;
        }

        public static Value GetOrCreateNew<Key, Value>(this IDictionary<Key, Value> dictionary, Key key)
            where Value : new()
        {
            return dictionary.GetOrCreate(
                key,
                () => default(Value) == null ? new Value() : default(Value)
            );
        }

        public static Value GetOrCreateNew<Key, Value>(this IDictionary<Key,Value> dictionary, Key key, object synclock)
            where Value : new()
        {
            return dictionary.GetOrCreate(
                key,
                () => default(Value) == null ? new Value() : default(Value),
                synclock
            );
        }

        /// <summary>
        /// On a miss this stores null under the key. Later lookups then find the key and return
        /// null without calling the factory again.
        /// </summary>
        public static Value GetOrCreateDefault<Key, Value>(this IDictionary<Key, Value> dictionary, Key key)
            where Value : class
        {
            return dictionary.GetOrCreate(
                key,
                () => default(Value) // Should be null
            );
        }

        public static Value GetOrCreateDefault<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, object synclock)
            where Value : class
        {
            return dictionary.GetOrCreate(
                key,
                () => default(Value),  // Should be null
                synclock
            );
        }

        /// <summary>
        /// The caller evaluates the value before the call, so it is built even when the key already
        /// exists; the Func overloads avoid that cost.
        /// </summary>
        public static Value GetOrCreate<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Value valueIfNotExist)
        {
            return dictionary.GetOrCreate(
                key,
                () => valueIfNotExist
            );
        }

        public static Value GetOrCreate<Key, Value>(this IDictionary<Key, Value> dictionary, Key key, Value valueIfNotExist, object synclock)
        {
            return dictionary.GetOrCreate(
                key,
                () => valueIfNotExist,
                synclock
            );
        }
        
        /// <summary>
        /// A null synclock selects the unlocked path below.
        /// </summary>
        public static Value GetOrCreate<Key,Value>(this IDictionary<Key,Value> dictionary, Key key, Func<Value> valueIfNotExist)
        {
            return dictionary.GetOrCreate(
                key,
                valueIfNotExist,
                null);
        }

        /// <summary>
        /// With a synclock, the lookup and the Add both run under the lock, so that a read never
        /// meets a concurrent Add and two threads cannot both add the key. Without a synclock there
        /// is no locking at all, and a concurrent Add of the same key throws.
        /// </summary>
        public static Value GetOrCreate<Key,Value>(this IDictionary<Key,Value> dictionary, Key key, Func<Value> valueIfNotExist, object synclock)
        {
            Value value;
            // Without a synclock this read takes no lock, so it is only as safe as the dictionary's
            // own concurrent-read behaviour.
            if (synclock != null || !dictionary.TryGetValue(key, out value))
            {
                if (synclock != null)
                    lock (synclock)
                    {
                        // With a synclock this is the only lookup. The factory runs while the lock
                        // is held, so a slow factory blocks every caller sharing that lock.
                        if (!dictionary.TryGetValue(key, out value))
                        {
                            value = valueIfNotExist();
                            dictionary.Add(key, value);
                        }
                    }
                else
                {
                    value = valueIfNotExist();
                    dictionary.Add(key, value);
                }
            }
            return value;
        }
    }
}
