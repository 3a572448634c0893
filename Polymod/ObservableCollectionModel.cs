/*
 * Presents a wrapped collection of T as an observable list of child models and keeps the two in
 * step. Initialize chooses, from the wrapped object's shape, delegates that apply each edit to it.
 * Every override runs the delegate before updating the model list, so an unsupported edit throws
 * and leaves both sides unchanged. Each change then raises the usual collection events and tells
 * the parent model, under its member name, that it changed. Initialize must run before any other
 * member.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Polymod
{
    public class ObservableCollectionModel<T>
        : ObservableCollection<IModel<T>>
        , IModelCollection<T>
        , INotify

        where T:class
    {
        private object _value;
        private T[] _valueAsArray;
        private IList<T> _valueAsList;
        private ICollection<T> _valueAsCollection;

        private InvokerRegistry _registry;

        private IModelFactory _factory;

        private IParentModelInfo _parent;
        private readonly object _synclock = new object();
        private IDictionary<string, object> _modelState;
        
        /// <summary>
        /// Until Initialize replaces them, and for shapes that lack an edit, these throw
        /// NotSupportedException. An array supports only SetItem, and an IList&lt;T&gt; supports
        /// all four. An ICollection&lt;T&gt; supports appending, removal and clearing but not
        /// SetItem, and any other type keeps all four throwing.
        /// </summary>
        private Action<int, T> _insertItem = (i,t)=>{throw new NotSupportedException();}; //Set based on value type
        private Action<int> _removeItem = (i) => { throw new NotSupportedException(); }; //Set based on value type
        private Action _clearItems = () => { throw new NotSupportedException(); }; //Set based on value type
        private Action<int, T> _setItem = (i, t)=>{throw new NotSupportedException();}; // Set based on value type

        public void Initialize(object value, IDictionary<string, object> modelState)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            _value = value;

            if (value.GetType().IsArray)
            {
                _valueAsArray = (T[])_value;
                this._setItem = (i, t) => { _valueAsArray[i] = t; };
            }
            else if (typeof(IList<T>).IsAssignableFrom(value.GetType()))
            {
                _valueAsList = (IList<T>)_value;
                this._setItem = (i, t) => { _valueAsList[i] = t; };
                this._insertItem = (i, t) => { _valueAsList.Insert(i, t); };
                this._removeItem = i => { _valueAsList.RemoveAt(i); };
                this._clearItems = () => { _valueAsList.Clear(); };
            }
            else if (typeof(ICollection<T>).IsAssignableFrom(value.GetType()))
            {
                _valueAsCollection = (ICollection<T>)_value;
                this._insertItem = (i, t) => 
                {
                    // A plain collection has no positions, so only an insert at index Count, which
                    // is an append, is allowed.
                    if(i != _valueAsCollection.Count) throw new NotSupportedException();
                    _valueAsCollection.Add(t);
                };
                this._removeItem = i => { 
                    // The element is found by its position in enumeration order and then removed
                    // by value.
                    _valueAsCollection.Remove(_valueAsCollection.ElementAt(i));
                };
                this._clearItems = () => { _valueAsCollection.Clear(); };
            }
            

            // These keys must be present in the state, or the indexer throws KeyNotFoundException.
            _registry = (InvokerRegistry)modelState[Constants.InvokerRegistry];
            _factory = (IModelFactory)modelState[Constants.ModelFactory];
            _parent = (IParentModelInfo)modelState[Constants.ParentModelInfo];

            // A copy, so entries later added to the caller's dictionary do not reach this model.
            _modelState
                = new Dictionary<string, object>(modelState);

            // Children go straight into Items and bypass InsertItem, so nothing is written back to
            // the wrapped value and no events fire. Each child gets this collection as its parent
            // under the name "[]". The wrapped object must be an IEnumerable<T>, or the cast
            // throws.
            foreach (T t in (IEnumerable<T>)value)
                base.Items.Add((IModel<T>)_factory.GetModel(new ParentModelInfo(this, "[]"), t));
        }

        public object Get(string name)
        {
            return _registry.GetValue(this, name);
        }

        public void Set(string name, object value)
        {
            _registry.SetValue(this, name, value);
        }

        public object GetValue()
        {
            return _value;
        }

        public void Add(T item)
        {
            // base.Add goes through InsertItem, so the item is also added to the wrapped
            // collection.
            base.Add((IModel<T>)_factory.GetModel(new ParentModelInfo(this, "[]"), item));
        }

        #region Protected Implementation

        protected override void ClearItems()
        {
            CheckReentrancy();

            _clearItems();
            base.ClearItems();
        }

        protected override void InsertItem(int index, IModel<T> item)
        {
            CheckReentrancy();

            _insertItem(index, item.GetValue());
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            CheckReentrancy();

            _removeItem(index);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, IModel<T> item)
        {
            CheckReentrancy();

            _setItem(index, item.GetValue());
            base.SetItem(index, item);
        }

        #endregion

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The parent is told of the change after the events are raised. The "[]" name is not
            // passed on, since NotifyChanged forwards the parent's member name.
            base.OnCollectionChanged(e);
            ((INotify)this).NotifyChanged("[]");
        }
        #region IModelCollection<T> implementation

        public bool Contains(T item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            // == on a class-constrained T compares references, so an equal but distinct object is
            // not found.
            return AsModels.Any(m => m.GetValue() == item);
        }

        public bool Remove(T item)
        {
            // Removing the item's model removes the item from the wrapped value too.
            var model = AsModels.FirstOrDefault(m => m.GetValue() == item);
            return model != null && base.Remove(model);
        }

        public ICollection<IModel<T>> AsModels
        {
            get { return this; }
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Item i goes to arrayIndex + i. Copying stops at whichever runs out first, Count or
            // array.Length.
            for (int i = 0; i < this.Count && arrayIndex + i < array.Length; ++i)
                array[arrayIndex + i] = this[i].GetValue();
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region ISynchronized Members

        public object Synclock
        {
            get { return _synclock; }
        }

        #endregion

        public System.Collections.Generic.IDictionary<string, object> ModelState
        {
            get { return _modelState; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return 
                AsModels.Select(m => m.GetValue())
                .GetEnumerator();
        }

        #region INotify Members

        /// <summary>
        /// The name passed in is ignored. For a collection held under member "Orders", every change
        /// is reported to the parent as "Orders". A collection with no parent, or whose parent is
        /// not INotify, notifies no one.
        /// </summary>
        void INotify.NotifyChanged(string propertyName)
        {
            if (_parent != null)
            {
                INotify notifyParent = _parent.Parent as INotify;
                if (notifyParent != null)
                    notifyParent.NotifyChanged(_parent.MemberName);
            }
        }

        #endregion
    }
}
