/*
 * Records which model holds a child model and under which member name, as used when a change is
 * reported up to the parent.
 */
using System;

namespace Polymod
{
    internal class ParentModelInfo : IParentModelInfo
    {
        private IModel _parent;
        private String _memberName;

        public IModel Parent
        {
            get { return _parent; }
        }

        public String MemberName
        {
            get { return _memberName; }
        }

        public ParentModelInfo(IModel parent, String memberName)
        {
            // Both values are required; a collection passes "[]" as the member name for its items.
            if (memberName == null)
            {
                throw new ArgumentNullException("memberName");
            }
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            this._parent = parent;
            this._memberName = memberName;
        }
    }
}
