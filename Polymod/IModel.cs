/*
 * Initialize binds a value and a state dictionary, Get and Set reach named members, and Synclock
 * is the lock for ModelState changes.
 */
using System.Collections.Generic;

namespace Polymod
{
    public interface IModel
    {
        void Initialize(object value, IDictionary<string, object> state);
        object Get(string name);
        void Set(string name, object value);
        object GetValue();
        IDictionary<string, object> ModelState { get; }
        object Synclock { get; }
    }
}
