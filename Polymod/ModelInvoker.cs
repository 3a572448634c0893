using System;

namespace Polymod
{
    /// <summary>
    /// Wraps another invoker so that values whose type the factory accepts come back as models,
    /// with this property recorded as their parent.
    /// </summary>
    public class ModelInvoker : IInvoker
    {
        private IInvoker _innerInvoker;
        private IModelFactory _modelFactory;
        private object    _cachedValue;
       
        public IInvoker InnerInvoker
        {
            get { return _innerInvoker; }
        }

        /// <summary>
        /// Starts true so the first read goes to the inner invoker; only SetValue through this
        /// invoker sets it back to true.
        /// </summary>
        private bool _needsRead = true;
        private readonly object _syncLock = new object();

        public ModelInvoker(IInvoker innerInvoker, IModelFactory modelFactory)
        {
            if (modelFactory == null)
                throw new ArgumentNullException("ModelFactory");
            if (innerInvoker == null)
                throw new ArgumentNullException("innerInvoker");
 
            _innerInvoker = innerInvoker;
            _modelFactory = modelFactory;
        }

	    public object GetValue(IModel target)
	    {
            lock (_syncLock)
            {
                if (_needsRead)
                {
                    object value = _innerInvoker.GetValue(target);
                    if (value == null)
                    {
                        _cachedValue = null;
                    }
                    else if (_modelFactory.IsModelCandidate(value.GetType()))
                    {
                        // The parent info carries the target and this member's name, which the child
                        // uses to report "Name.Child" changes upward.
                        _cachedValue = _modelFactory.GetModel(new ParentModelInfo(target, Name), value);
                    }
                    else
                    {
                        _cachedValue = value;
                    }

                    // Cleared only once the value is cached, so a read that throws is retried. A value
                    // changed on the wrapped object by other means stays cached until the next SetValue.
                    _needsRead = false;
                }

                return _cachedValue;
            }
	    }

	    public void SetValue(IModel target, object value)
	    {
            _innerInvoker.SetValue(target, value);

            // Forces the next GetValue to re-read and re-wrap rather than return the model built
            // from the old value; taken under the lock so that a read in progress cannot clear it.
            lock (_syncLock)
                _needsRead = true;
	    }

	    public Type ReturnType
	    {
            get 
            {
                // Model candidates are exposed as IModel so the emitted property type matches what
                // GetValue returns. A member declared as object or as an interface may hold either a
                // model or a plain value, so it is exposed as object.
                if (_innerInvoker.ReturnType == typeof(object) || _innerInvoker.ReturnType.IsInterface)
                    return typeof(object);
                if (_modelFactory.IsModelCandidate(_innerInvoker.ReturnType))
                    return typeof(IModel);
                else
                    return _innerInvoker.ReturnType; 
            }
	    }

        IInvoker IInvoker.Clone()
        {
             return Clone();
        }

        public ModelInvoker Clone()
        {
             // The clone starts with an empty cache and reads again on first access.
             return new ModelInvoker(_innerInvoker.Clone(), _modelFactory);
        }

	    public bool IsReadonly
	    {
            get { return _innerInvoker.IsReadonly; }
	    }

	    public string Name
	    {
            get { return _innerInvoker.Name; }
	    }
    }
}
