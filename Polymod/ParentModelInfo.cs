/*
 * Links a child model to the model that holds it and to the member name it sits under; collection
 * items use "[]". Both values are required and cannot change once set.
 */
using System;

namespace Polymod
{
    internal class ParentModelInfo
        : IParentModelInfo
    {
        public IModel Parent
        {
            get { return _parent; }
        }

        public string MemberName
        {
            get { return _memberName; }
        }

        private IModel _parent;
        private string _memberName;

        public ParentModelInfo(IModel parent, string memberName)
        {
            if (memberName == null)
                throw new ArgumentNullException("memberName");

            if (parent == null)
                throw new ArgumentNullException("parent");

            _parent = parent;
            _memberName = memberName;
        }
    }
}
