using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Polymod
{
    /// <summary>
    /// Stores a property that has no backing member in a per-model dictionary held in ModelState.
    /// </summary>
    internal class NewPropertyInvoker : IInvoker
    {
        private readonly string _name;
        private readonly Type _returnType;

        public NewPropertyInvoker(string name, Type returnType)
        {
            _name = name;
            _returnType = returnType;
        }

        public object GetValue(IModel target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            // Reading a never-set property returns its type's default and also stores that default
            // in the bag.
            return GetPropertyBag(target)[_name];
        }

        public void SetValue(IModel target, object value)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            GetPropertyBag(target)[_name] = value;
        }

        private IDictionary<string, object> GetPropertyBag(IModel target)
        {
            EnsureProperty(target);

            return (IDictionary<string, object>)target.ModelState[Constants.PropertyBag];
        }

        /// <summary>
        /// The bag is looked up and created under the model's Synclock, since ModelState is a plain
        /// dictionary, and each entry is added through the bag's own GetOrAdd, so concurrent first
        /// accesses share one bag and one default.
        /// </summary>
        private void EnsureProperty(IModel target)
        {
            object collection = target.ModelState.GetOrCreate(
                Constants.PropertyBag,
                () => new ConcurrentDictionary<string, object>(),
                target.Synclock);

            // The bag must be a ConcurrentDictionary<string, object>, so that reads and sets
            // from several threads are safe; any other type stored under the PropertyBag key
            // makes this cast throw.
            var dictionary = (ConcurrentDictionary<string, object>)collection;
            dictionary.GetOrAdd(_name, name => GetDefault(_returnType));
        }

        /// <summary>
        /// Value types get a zeroed instance (int gives 0); reference types and nullable types give
        /// null.
        /// </summary>
        private static object GetDefault(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }

        public Type ReturnType
        {
            get
            {
                return _returnType;
            }
        }

        /// <summary>
        /// Always writable, since the value lives only in the bag.
        /// </summary>
        public bool IsReadonly
        {
            get
            {
                return false;
            }
        }

        public string Name
        {
            get { return _name; }
        }

        public IInvoker Clone()
        {
            return new NewPropertyInvoker(_name, _returnType);
        }
    }
}
