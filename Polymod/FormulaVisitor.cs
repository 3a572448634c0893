/*
 * Rewrites a one-parameter lambda over a model's wrapped value into a Func<IModel, object> that
 * takes the model instead. Visit records the lambda's parameter on the first call, and VisitLambda
 * swaps that parameter for the new parameter p0. VisitParameter turns each use of the old
 * parameter into p0.GetValue() cast back to its type, and VisitMethodCall replaces calls made on
 * formulas. The recorded parameter is never reset, so each instance serves one expression only.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Polymod
{
    /// <summary>
    /// Converts all formulas found in an expression to the underlying Expression or a call to Get that formula. This
    /// decouples the implementation from any the actual syntax used by polymod.
    /// </summary>
    internal class FormulaVisitor : ExpressionVisitor
    {
        /// <summary>
        /// The outer lambda's parameter, set on the first Visit; later nodes are matched against it
        /// by reference.
        /// </summary>
        private ParameterExpression _parameter;
        private bool _isFirstVisit = true;
        /// <summary>
        /// Parameter of the rebuilt lambda; every rewritten node reads the model through it.
        /// </summary>
        private ParameterExpression _target = Expression.Parameter(typeof(IModel), "p0");

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            IFormula formula;
            FormulaConversionType formulaConversionType;

            if (IsFormula(node, out formula, out formulaConversionType))
            {
                return CallGetOnModel(formula, node.Type, formulaConversionType);
            }

            return base.VisitMethodCall(node);
        }

        public override Expression Visit(Expression node)
        {
            // Only the root node is checked, so nested lambdas and subexpressions reach base.Visit
            // unchecked.
            if (_isFirstVisit)
            {
                var lambda = node as LambdaExpression;
                if (lambda == null)
                    throw new InvalidOperationException("Expected a Lambda Expression.");
                // Single throws if the lambda does not take exactly one parameter.
                _parameter = lambda.Parameters.Single();
                _isFirstVisit = false;
            }
            return base.Visit(node);
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            if (node == _parameter)
            {
                var method = typeof(IModel).GetMethod("GetValue");
                var getValue = Expression.Call(_target, method);
                return Expression.Convert(getValue, node.Type);
            }
            return base.VisitParameter(node);
        }

        private Expression CallGetOnModel(IFormula formula, Type returnType, FormulaConversionType formulaConversionType)
        {
            switch (formulaConversionType)
            {
                case FormulaConversionType.Evaluate:
                    var method = typeof(IModel).GetMethod("Get");
                    // Evaluate becomes model.Get(formulaName) cast to the call's result type, so
                    // the value is fetched from the model by name instead of re-running the
                    // formula's expression.
                    var evaluateFormula = Expression.Call(_target, method, new Expression[] { Expression.Constant(formula.Name) });
                    return Expression.Convert(evaluateFormula, returnType);

                case FormulaConversionType.AsFunc:
                    // AsFunc becomes a constant that holds the formula's compiled delegate, typed
                    // as the call's result type.
                    return Expression.Constant(formula.Expression.Compile(), returnType);

                default:
                    throw new InvalidOperationException();

            }
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            // Only the outer lambda, recognised by its recorded parameter, is rebuilt; any other
            // lambda is visited normally.
            if (node.Parameters.Count == 1 && node.Parameters[0] == _parameter)
            {
                var visited = Visit(node.Body);

                // Value-type bodies are boxed so the lambda fits Func<IModel, object>; for
                // example, an int total becomes Convert(body, object).
                var body = visited.Type.IsClass ? visited : Expression.Convert(visited, typeof(object));
                return Expression.Lambda(typeof(Func<IModel, object>), body, _target);
            }
            return base.VisitLambda(node);
        }

        internal static bool IsFormula(MethodCallExpression node, out IFormula formula, out FormulaConversionType conversionType)
        {
            conversionType = FormulaConversionType.Evaluate;
            formula = null;

            // The method name must parse as a FormulaConversionType member, such as Evaluate or
            // AsFunc.
            if (!Enum.TryParse(node.Method.Name, out conversionType))
                return false;

            // The call must be made on an instance of a closed Formula<,>.
            if (!node.Method.DeclaringType.IsGenericType || node.Method.DeclaringType.GetGenericTypeDefinition() != typeof(Formula<,>))
                return false;

            var memberExpression = node.Object as MemberExpression;
            if(memberExpression == null)
                return false;

            if (memberExpression.NodeType != ExpressionType.MemberAccess)
                return false;
     
            // Only a formula held in a field read off a constant counts, as a captured local is; a
            // static field has no target expression and fails here.
            var constantExpression = memberExpression.Expression as ConstantExpression;
            if (constantExpression == null)
                return false;
       
            // Reads the field from the constant's object, which yields the Formula instance itself
            // at rewrite time.
            formula = (IFormula)((FieldInfo)memberExpression.Member).GetValue(constantExpression.Value);
            return true;
        }
    }
}
