/*
 * Wraps a delegate that computes a value from a model as a read-only IInvoker with a name and a
 * declared return type.
 */
using System;
using System.Linq.Expressions;

namespace Polymod
{
    internal class FormulaInvoker : IInvoker
    {
        private Func<IModel, Object> _compiledFormula;
        private Type _returnType;
        private String _name;

        public object GetValue(IModel target)
        {
            return _compiledFormula(target);
        }

        public void SetValue(IModel target, Object value)
        {
            // Any write throws NotSupportedException, matching IsReadonly returning true.
            throw new NotSupportedException();
        }

        public System.Type ReturnType
        {
            get { return _returnType; }
        }

        public FormulaInvoker(Func<IModel,Object> compiledFormula, String name,Type returnType)
        {
            // name is required; returnType is stored as given, even if null.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            this._compiledFormula = compiledFormula;
            this._returnType = returnType;
            this._name = name;
        }

        public IInvoker Clone()
        {
            // The clone shares the same delegate and copies the name and return type; nothing else
            // is held.
            return new FormulaInvoker(this._compiledFormula,this._name,this._returnType);
        }

        public bool IsReadonly
        {
            get { return true; }
        }

        public String Name
        {
            get { return _name; }
        }
    }
}
