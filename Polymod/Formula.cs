/*
 * Pairs a name with a typed lambda from T to R and exposes that lambda untyped through IFormula.
 * AffectedPropertiesVisitor records the name when an expression calls a formula.
 */
using System;
using System.Linq.Expressions;

namespace Polymod
{
    public sealed class Formula<T, R> : IFormula
    {
        private string _name;

        private Expression<Func<T, R>> _expression;

        public string Name
        {
            get { return _name; }
        }

        public Expression<Func<T, R>> Expression
        {
            get { return _expression; }
        }

        /// <summary>
        /// Internal, so only code in this assembly creates formulas. Both arguments must be
        /// non-null.
        /// </summary>
        internal Formula(string name, Expression<Func<T, R>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            if (name == null)
                throw new ArgumentNullException("propertyName");

            _name = name;
            _expression = expression;
        }

        public R Evaluate()
        {
            return default(R);
        }

        public Func<T, R> AsFunc()
        {
            return null;
        }

        #region IFormula implementation

        /// <summary>
        /// The explicit implementation returns the same lambda as the typed property.
        /// </summary>
        LambdaExpression IFormula.Expression
        {
            get { return this.Expression; }
        }

        #endregion
    }
}
