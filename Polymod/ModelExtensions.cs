/*
 * Typed helpers over IModel<T>: each takes a lambda such as m => m.Age, pulls the member name out
 * with an expression visitor, and forwards it to the untyped Get or Set, casting the result. Int
 * sequences come back as a plain ICollection<int>, other sequences as IModelCollection<R>, and
 * members that are neither int nor string as IModel<R>.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Polymod
{
    public static class ModelExtensions
    {
        #region Get Collection

        public static IModelCollection<R> GetCollection<T, R>(this IModel<T> model, Expression<Func<T, IEnumerable<R>>> property)
        {
            return (IModelCollection<R>)model.Get(GetPropertyName(property));
        }

        /// <summary>
        /// Preferred over the generic overload for int sequences, since its parameter type is more
        /// specific, so these are cast to ICollection&lt;int&gt; rather than a model collection.
        /// </summary>
        public static ICollection<int> GetCollection<T>(this IModel<T> model, Expression<Func<T, IEnumerable<int>>> property)
        {
            return (ICollection<int>)model.Get(GetPropertyName(property));
        }

        #endregion

        #region Getters

        public static int Get<T>(this IModel<T> model, Expression<Func<T, int>> property)
        {
            return (int)model.Get(GetPropertyName(property));
        }

        public static string Get<T>(this IModel<T> model, Expression<Func<T, string>> property)
        {
            return (string)model.Get(GetPropertyName(property));
        }

        /// <summary>
        /// The catch-all overload casts to IModel&lt;R&gt;, so the value Get returns must already
        /// be a model wrapper or the cast throws.
        /// </summary>
        public static IModel<R> Get<T, R>(this IModel<T> model, Expression<Func<T, R>> property)
        {
            return (IModel<R>)model.Get(GetPropertyName(property));
        }

        #endregion

        #region Setters

        public static void Set<T, R>(this IModel<T> model, Expression<Func<T, R>> property, R value)
        {
            model.Set(GetPropertyName(property), value);
        }

        #endregion

        #region Property name visitor

        /// <summary>
        /// Throws ArgumentNullException on null, and InvalidOperationException when no field or
        /// property access is found, as with m =&gt; 5.
        /// </summary>
        private static string GetPropertyName<T, R>(Expression<Func<T, R>> expression)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");

            var visitor = new PropertyNameVisitor();
            visitor.Visit(expression);

            if (visitor.FieldOrPropertyName == null)
                throw new InvalidOperationException(string.Format("Invalid expression. {0}", expression));

            return visitor.FieldOrPropertyName;
        }

        private class PropertyNameVisitor : ExpressionVisitor
        {
            private string _fieldOrPropertyName;

            public string FieldOrPropertyName
            {
                get
                {
                    return this._fieldOrPropertyName;
                }
            }

            /// <summary>
            /// Stores the name and returns without visiting the inner expression, so for m =&gt;
            /// m.Address.City the outermost member, City, is the one kept.
            /// </summary>
            protected override Expression VisitMember(MemberExpression node)
            {
                if (node.Member.MemberType == System.Reflection.MemberTypes.Property ||
                    node.Member.MemberType == System.Reflection.MemberTypes.Field)
                {
                    this._fieldOrPropertyName = node.Member.Name;
                    return node;
                }

                return base.VisitMember(node);
            }
        }

        #endregion
    }
}
