/*
 * Implements the formula language by registering invokers and dependency records on the builder it
 * is given. CreateFormula compiles a model-based form of the expression as the formula's invoker
 * and records which names it depends on. The named WhenChanged and CreateProperty register further
 * invokers under a name.
 */
using System;
using System.Linq.Expressions;
using Polymod.TemplateBuilders;

namespace Polymod.Language
{
    internal class TemplateBuilderLanguage<Builder, T> : ITemplateBuilderLanguage<T>
             where Builder : IFormulaTemplateBuilder, IRegisterInvoker, IAffected
    {
        private Builder _builder;

        public TemplateBuilderLanguage(Builder builder)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");
            _builder = builder;
        }

        public Formula<T, R> CreateFormula<R>(string name, Expression<Func<T, R>> expression)
        {
            var visitor = new FormulaVisitor();

            // The visitor returns a lambda built as Func<IModel, object>, so this cast holds.
            var converted = (Expression<Func<IModel, object>>)visitor.Visit(expression);
            _builder.SetInvoker(typeof(T), name, new FormulaInvoker(converted.Compile(), name, typeof(R)));

            var affectedVisitor = new AffectedPropertiesVisitor();
            affectedVisitor.Visit(expression);
            // Each name the visitor collects is recorded, so a change to it also raises a
            // notification for name.
            _builder.Affects(typeof(T), name, affectedVisitor.AffectedProperties);
            return new Formula<T, R>(name, expression);
        }

        public void WhenChanged<R>(Expression<Func<T, R>> expression, Action<T> action)
        {
            throw new NotImplementedException();
        }

        public void WhenChanged(string name, Action<IModel<T>> action)
        {
            // GetInvoker gives null for a member not yet built; BuildModelType later wraps that
            // member's invoker in this OnSetInvoker.
            _builder.SetInvoker(typeof(T), name, new OnSetInvoker(_builder.GetInvoker(typeof(T), name), action));
        }

        public void CreateProperty<R>(string name)
        {
            _builder.SetInvoker(typeof(T), name, new NewPropertyInvoker(name, typeof(R)));
        }
    }
}
