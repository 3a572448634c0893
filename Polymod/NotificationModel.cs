/*
 * Model that raises PropertyChanged when a set changes a value. It then raises the event again for
 * every name that depends on that value, and forwards each name to a parent model as
 * "member.property". The dependency map comes from the template state in Initialize.
 */
using System.Collections.Generic;

namespace Polymod
{
    public class NotificationModel<T> : ModelBase<T>, System.ComponentModel.INotifyPropertyChanged, INotify
    {
        private IDictionary<string, string[]> _notifications;
        private IParentModelInfo _parent;

        public IParentModelInfo Parent
        {
            get { return _parent; }
        }

        public override void Set(string name, object value)
        {
            // A value equal to the current Get result, judged by object.Equals, is dropped with no
            // set and no event.
            if (!object.Equals(Get(name), value))
            {
                base.Set(name, value);
                OnPropertyChanged(name);
            }
        }

        public override void Initialize(object value, IDictionary<string, object> state)
        {
            base.Initialize(value, state);

            // Maps a changed name to the names that depend on it; the cast needs the key to be
            // present, and AffectedModelTemplateBuilder adds it.
            _notifications = (IDictionary<string, string[]>) state[Constants.AffectedPropertyRegistry];
            _parent = state[Constants.ParentModelInfo] as IParentModelInfo;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string property)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
            // Runs with or without handlers, so a listening parent hears affected names too;
            // affected names recurse, so a dependency cycle would overflow the stack.
            foreach (var affectedProperty in _notifications.GetOrEmpty(property))
            {
                OnPropertyChanged(affectedProperty);
            }

            NotifyParent(property);
        }

        private void NotifyParent(string propertyName)
        {
            if (_parent != null)
            {
                var parentNotify = _parent.Parent as INotify;
                if (parentNotify != null)
                {
                    // Example: a child held under member Order changes Total, so the parent raises
                    // Order.Total and forwards that name in turn to its own parent.
                    parentNotify.NotifyChanged(_parent.MemberName + "." + propertyName);
                }
            }
        }

        void INotify.NotifyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
