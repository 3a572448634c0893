using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Polymod
{
    /// <summary>
    /// Registry for Invokers
    /// </summary>
    public class InvokerRegistry : IEnumerable<IInvoker>, ICloneable
    {
        /// <summary>
        /// Keyed by property name, so each name maps to exactly one invoker and a later SetInvoker
        /// replaces the earlier one.
        /// </summary>
        private Dictionary<String, IInvoker> _invokers = new Dictionary<string, IInvoker>();
        /// <summary>
        /// Get value from target
        /// </summary>
        /// <param name="target">Target to work with</param>
        /// <param name="name">Name of invoker</param>
        /// <returns></returns>
        public Object GetValue(IModel target, String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            IInvoker invoker;
            // An unknown name throws rather than returning null, so callers can tell a missing
            // invoker from a null property value.
            if (!_invokers.TryGetValue(name,out invoker))
            {
                throw new KeyNotFoundException();
            }
            return invoker.GetValue(target);
        }
        /// <summary>
        /// Set value to target
        /// </summary>
        /// <param name="target">Target to work with</param>
        /// <param name="name">Name of property to work with</param>
        /// <param name="value">Value to set</param>
        public void SetValue(IModel target, String name, Object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            IInvoker invoker;
            if (!_invokers.TryGetValue(name, out invoker))
            {
                throw new KeyNotFoundException();
            }
            // Read-only invokers throw from their own SetValue; this method does not check
            // IsReadonly itself.
            invoker.SetValue(target, value);
        }
        /// <summary>
        /// Set invoker for a concreate property
        /// <remarks>
        /// There can be only one invoker for a property.
        /// </remarks>
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="invoker">Invoker object</param>
        public void SetInvoker(String name, IInvoker invoker)
        {
            if (invoker == null)
            { 
                throw new ArgumentNullException("invoker");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // Indexer assignment overwrites any existing invoker for the name instead of throwing
            // on a duplicate.
            _invokers[name] = invoker;
        }
        /// <summary>
        /// Get invoker by property name
        /// </summary>
        /// <param name="name">Property name</param>
        /// <returns></returns>
        public IInvoker GetInvoker(String name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            IInvoker invoker;
            if (!_invokers.TryGetValue(name, out invoker))
            {
                throw new KeyNotFoundException();
            }
            return invoker;
        }
        /// <summary>
        /// Get all invoker names
        /// </summary>
        /// <returns></returns>
        public String[] GetInvokerNames()
        {
            // Returns a snapshot copy, so later SetInvoker calls do not change an array already
            // handed out.
            return _invokers.Keys.ToArray();
        }
        /// <summary>
        /// Clone invoker
        /// </summary>
        /// <returns></returns>
        public InvokerRegistry Clone()
        {
            // Each invoker is cloned so that a registry copied per model does not share invoker
            // objects with the template's registry.
            Dictionary<String, IInvoker> invs = _invokers.ToDictionary((kp) => kp.Key, (kp) => kp.Value.Clone());
            InvokerRegistry reg = new InvokerRegistry()
            {
                _invokers = invs
            };
            return reg;
        }
        /// <summary>
        /// Get enumerator for invokers
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IInvoker> GetEnumerator()
        {
            // Order follows the dictionary's internal order, which is not guaranteed to match
            // insertion order.
            return _invokers.Values.GetEnumerator();
        }
        /// <summary>
        /// Get enumerator for invokers
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        /// <summary>
        /// Clone registry invoker
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
