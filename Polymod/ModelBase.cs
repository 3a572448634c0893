/*
 * Base model that wraps one value of T and resolves named members through the invoker registry
 * taken from the template state. Initialize must run before Get or Set, because both use the
 * registry it stores, and an emitted subclass has only a parameterless constructor.
 */
using System.Collections.Generic;

namespace Polymod
{
    public class ModelBase<T> : IModel<T>
    {
        private IModelFactory _factory;
        private InvokerRegistry _registry;
        private T _value;
        private IDictionary<string, object> _modelState;
        private readonly object _synclock = new object();

        #region IModel<T> Members

        public virtual void Initialize(object value, IDictionary<string, object> state)
        {
            if (state == null)
                throw new System.ArgumentNullException("state");
            if (value == null)
                throw new System.ArgumentNullException("value");
            
            // The as-casts turn a key that holds the wrong type into a clear error; the whole
            // state dictionary is kept for ModelState.
            _registry = state[Constants.InvokerRegistry] as InvokerRegistry;
            if (_registry == null)
                throw new System.InvalidOperationException("state does not contain 'Invokers'");

            _factory = state[Constants.ModelFactory] as IModelFactory;
            if (_factory == null)
                throw new System.InvalidOperationException("state does not contain 'ModelFactory'");

            // Throws InvalidCastException when value is not a T.
            _value = (T)value;
            _modelState = state;
        }

        public object Get(string name)
        {
            // Passes this model as the target, so one registry serves every model of the type.
            return _registry.GetValue(this, name);
        }

        public virtual void Set(string name, object value)
        {
            _registry.SetValue(this, name, value);
        }

        object IModel.GetValue()
        {
            return _value;
        }

        public T GetValue()
        {
            return _value;
        }

        public IDictionary<string, object> ModelState
        {
            get { return _modelState; }
        }

        public object Synclock
        {
            get { return _synclock; }
        }
        #endregion
    }
}
