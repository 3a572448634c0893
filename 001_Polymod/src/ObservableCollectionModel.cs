using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Polymod
{
    /// <summary>
    /// ObservableCollection model. Also updates all child model if array is changed.
    /// </summary>
    /// <typeparam name="T">Element type</typeparam>
    public class ObservableCollectionModel<T>: ObservableCollection<IModel<T>>,IModelCollection<T>,INotify
    {
        /// <summary>
        /// Each action throws until Initialize replaces it, so operations the wrapped type cannot
        /// support stay NotSupportedException.
        /// </summary>
        private Action<int, T> _insertItem = (i,t) => { throw new NotSupportedException(); };
        private Action<int> _removeItem = (i) => { throw new NotSupportedException(); };
        private Action _clearItems = () => { throw new NotSupportedException(); };
        private Action<int, T> _setItem = (i,t) => { throw new NotSupportedException(); };

        private Object _value;
        private T[] _valueAsArray;
        private IList<T> _valueAsList;
        private ICollection<T> _valueAsCollection;

        private InvokerRegistry _registry;
        private IModelFactory _factory;
        private IParentModelInfo _parent;

        /// <summary>
        /// Initialize model
        /// </summary>
        /// <param name="value">Value as model</param>
        public void Initialize(Object value,IDictionary<String,Object> state)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            _value = value;

            // Arrays are fixed size: only replacement is wired, and insert, remove and clear keep
            // throwing.
            if (value.GetType().IsArray)
            {
                _valueAsArray = (T[])_value;
                _setItem = (i, t) =>
                {
                    _valueAsArray[i] = t;
                };
            }
            else if (typeof(IList<T>).IsAssignableFrom(value.GetType()))
            {
                _valueAsList = (IList<T>)_value;
                this._setItem = (i, t) =>
                {
                    _valueAsList[i] = t;
                };
                _insertItem = (i, t) =>
                {
                    _valueAsList.Insert(i, t);
                };
                _removeItem = (i) =>
                {
                    _valueAsList.RemoveAt(i);
                };
                _clearItems = () =>
                {
                    _valueAsList.Clear();
                };
            }
            else if (typeof(ICollection<T>).IsAssignableFrom(value.GetType()))
            {
                _valueAsCollection = (ICollection<T>)_value;
                this._insertItem = (i,t) =>
                {
                    // A plain collection has no positions, so only appending at the end (index
                    // equal to Count) is allowed.
                    if (i != _valueAsCollection.Count)
                    {
                        throw new NotSupportedException();
                    }
                    _valueAsCollection.Add(t);
                };
                _removeItem = (i) =>
                {
                    // Removes the first element equal to the one at position i, which can be a
                    // different instance when duplicates are present.
                    _valueAsCollection.Remove(_valueAsCollection.ElementAt(i));
                };
                _clearItems = () =>
                {
                    _valueAsCollection.Clear();
                };
            }
            // These keys must be present in the state or the indexer throws KeyNotFoundException.
            this._registry = (InvokerRegistry)state[Constants.InvokerRegistry];
            this._factory = (IModelFactory)state[Constants.ModelFactory];
            this._parent = (IParentModelInfo)state[Constants.ParentModelInfo];
            // The wrapped items are added to Items directly, skipping InsertItem, so they are not
            // written back into the original and no change is raised.
            foreach (T t in (IEnumerable<T>)value)
            {
                // "[]" marks each element as belonging to the collection rather than to a named
                // member.
                this.Items.Add((IModel<T>)this._factory.GetModel(new ParentModelInfo(this,"[]"),t));
            }
        }


        /// <summary>
        /// Get manipulator by name and use it to retrive value.
        /// </summary>
        /// <param name="name">Name of manipulator</param>
        /// <returns>Value manipulator retrieved</returns>
        public Object Get(String name)
        {
            return _registry.GetValue(this, name);
        }
        /// <summary>
        /// Get manipulator by name and use it to set value.
        /// </summary>
        /// <param name="name">Name of manipulator</param>
        /// <param name="value">Value to set</param>
        public void Set(String name, Object value)
        {
            _registry.SetValue(this, name, value);
        }
        /// <summary>
        /// Get real model-related value
        /// </summary>
        /// <returns>Original value</returns>
        public object GetValue()
        {
            return _value;
        }
        /// <summary>
        /// Wrap real element to model element
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            base.Add((IModel<T>)_factory.GetModel(new ParentModelInfo(this,"[]"),item));
        }
        /// <summary>
        /// Removes all items from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // The original is changed first; if it throws, the model list is left untouched and
            // stays in step.
            CheckReentrancy();
            _clearItems();
            base.ClearItems();
        }
        /// <summary>
        /// Inserts an item into the collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The object to insert.</param>
        /// <exception cref="System.NotSupportedException">This operation is not supported by the underlying collection</exception>
        protected override void InsertItem(int index, IModel<T> item)
        {
            CheckReentrancy();
            // The write to the original comes before the base insert so that a
            // NotSupportedException leaves both sides unchanged.
            this._insertItem(index, item.GetValue());
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes the item at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        /// <exception cref="System.NotSupportedException">This operation is not supported by the underlying collection</exception>
        protected override void RemoveItem(int index)
        {
            CheckReentrancy();
            this._removeItem(index);
            base.RemoveItem(index);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="item">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, IModel<T> item)
        {
            CheckReentrancy();
            this._setItem(index, item.GetValue());
            base.SetItem(index, item);
        }

        /// <summary>
        /// Occurs when an item is added, removed, changed, moved, or the entire list is refreshed.
        /// </summary>
        /// <param name="e">Even args</param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Every collection change is also reported to the parent under the member name this
            // collection was attached as.
            base.OnCollectionChanged(e);
            ((INotify)this).NotifyChanged("[]");
        }
        /// <summary>
        /// Determines whether the collection contains a specific value.
        /// </summary>
        /// <param name="item">The object to locate in the collection.</param>
        /// <returns><c>true</c> if item is found in the collection; otherwise, <c>false</c>.</returns>
        public bool Contains(T item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // Compares references by reference, so an equal but different instance is not found;
            // value types, boxed apart on each side, are compared by value.
            return AsModels.Any((m) => typeof(T).IsValueType ? Object.Equals(m.GetValue(), item) : (Object)m.GetValue() == (Object)item);
        }
        /// <summary>
        /// Get this collection as collection of models
        /// </summary>
        public ICollection<IModel<T>> AsModels
        {
            get { return this; }
        }

        /// <summary>
        /// Copies the collection to array.
        /// </summary>
        /// <param name="array">Destination array</param>
        /// <param name="arrayIndex">Destination start index</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // Stops at the end of the destination array instead of throwing when it is too short.
            for (int i = 0; i < this.Count && arrayIndex + i < array.Length; i++)
            {
                array[arrayIndex + i] = this[i].GetValue();
            }
        }
        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the enumerator for the collection.
        /// </summary>
        /// <returns>IEnumerator</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return this.AsModels.Select((m) => m.GetValue()).GetEnumerator();
        }
    
        void INotify.NotifyChanged(String propertyName)
        {
            if (_parent != null)
            {
                // Only parents that implement INotify are told; otherwise the change stops here.
                INotify parentNotify = _parent.Parent as INotify;
                if (parentNotify !=null)
                {
                    parentNotify.NotifyChanged(_parent.MemberName);
                }
            }
        }
    }
}
