/*
 * For models of T, declares named formulas from expressions, change callbacks taking IModel<T>,
 * and new properties typed R.
 */
using System;
using System.Linq.Expressions;

namespace Polymod
{
    public interface ITemplateBuilderLanguage<T>
    {
        Formula<T, R> CreateFormula<R>(string name, Expression<Func<T, R>> expression);
        void WhenChanged(string name, Action<IModel<T>> action);
        void CreateProperty<R>(string name);
    }
}
