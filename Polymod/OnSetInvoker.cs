/*
 * Decorates another invoker so each SetValue runs a callback with the target model, after writing
 * through when the inner invoker is writable. Reads, type, name and the read-only flag pass
 * straight to the inner invoker, and Wrap rebuilds a chain of these around a new innermost
 * invoker.
 */
using System;

namespace Polymod
{
    internal class OnSetInvoker : IInvoker
    {
        private readonly IInvoker _inner;
        private readonly Delegate _action;

        public object GetValue(IModel target)
        {
            return _inner.GetValue(target);
        }

        public void SetValue(IModel target, object value)
        {
            if (!IsReadonly)
            {
                _inner.SetValue(target, value);
            }

            // Runs even for read-only members, with the model as the only argument; DynamicInvoke
            // wraps any callback exception in a TargetInvocationException.
            _action.DynamicInvoke(new object[] { target });
        }

        public Type ReturnType
        {
            get
            {
                return _inner.ReturnType;
            }
        }

        public bool IsReadonly
        {
            get
            {
                return _inner.IsReadonly;
            }
        }

        public string Name
        {
            get { return _inner.Name; }
        }

        public OnSetInvoker(IInvoker inner, Delegate action)
        {
            _inner = inner;
            _action = action;
        }

        /// <summary>
        /// The same callbacks around the member's own invoker, for callbacks declared before the
        /// member had one.
        /// </summary>
        public IInvoker Wrap(IInvoker member)
        {
            var inner = _inner as OnSetInvoker;
            return new OnSetInvoker(inner != null ? inner.Wrap(member) : member, _action);
        }

        public IInvoker Clone()
        {
            return new OnSetInvoker(_inner.Clone(), _action);
        }
    }
}
