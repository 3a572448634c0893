using System;
using System.Linq.Expressions;

namespace Polymod
{
    /// <summary>
    /// Formula glue
    /// </summary>
    /// <typeparam name="T">Type of input</typeparam>
    /// <typeparam name="R">Type of ouput</typeparam>
    public sealed class Formula<T, R> : IFormula
    {
        private String _name;
        private Expression<Func<T, R>> _expression;
        
        /// <summary>
        /// Formula name
        /// </summary>
        public String Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Formula expression
        /// </summary>
        public Expression<Func<T, R>> Expression
        {
            get { return _expression; }
        }

        internal Formula(String name, Expression<Func<T, R>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }
            if (name == null)
            {
                throw new ArgumentNullException("propertyName");
            }
            this._name = name;
            this._expression = expression;
        }

        /// <summary>
        /// Evaluate formula without context
        /// </summary>
        /// <returns>Value</returns>
        public R Evaluate()
        {
            // Always returns default(R): for example 0 for int and null for reference types.
            return default(R);
        }

        /// <summary>
        /// Get formula as delegated function
        /// </summary>
        /// <returns></returns>
        public Func<T, R> AsFunc()
        {
            // Always returns null; callers get no delegate from this method.
            return null;
        }

        /// <summary>
        /// Exposes the typed expression through the untyped interface, for use by visitors.
        /// </summary>
        LambdaExpression IFormula.Expression
        {
            get 
            { 
                return Expression;
            }
        }
    }
}
