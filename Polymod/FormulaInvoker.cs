/*
 * Exposes a computed value as a read-only invoker. Reading calls the compiled delegate with the
 * model itself rather than the wrapped object, and writing always throws NotSupportedException.
 */
using System;

namespace Polymod
{
    internal class FormulaInvoker
        : IInvoker
    {
        private Func<IModel, object> _compiledFormula;
        private Type _returnType;
        private string _name;

        public object GetValue(IModel target)
        {
            return _compiledFormula(target);
        }

        public void SetValue(IModel target, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// ReturnType comes from the caller and is not checked against what the delegate returns.
        /// </summary>
        public Type ReturnType
        {
            get { return _returnType; }
        }

        /// <summary>
        /// Only the name is null-checked.
        /// </summary>
        public FormulaInvoker(Func<IModel,object> compiledFormula, string name, Type returnType)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            _compiledFormula = compiledFormula;
            _returnType = returnType;
            _name = name;
        }

        /// <summary>
        /// The copy shares the same compiled delegate, name and return type.
        /// </summary>
        public IInvoker Clone()
        {
            return new FormulaInvoker(this._compiledFormula, this._name, this._returnType);
        }

        public bool IsReadonly
        {
            get { return true; }
        }

        public string Name
        {
            get { return _name; }
        }
    }
}
