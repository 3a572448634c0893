/*
 * Walks a lambda expression tree and collects the dotted member paths it reads, such as "A" and
 * "A.B", into a set with no duplicates. Each lambda parameter is bound to the path built when its
 * lambda is reached, member accesses extend the running path in _current, and calls that
 * FormulaVisitor.IsFormula recognises add the formula's name instead of being walked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Polymod
{
    internal class AffectedPropertiesVisitor : ExpressionVisitor
    {
        private HashSet<String> _affectedProperties = new HashSet<string>();
        private Dictionary<ParameterExpression, String> _parameters = new Dictionary<ParameterExpression, string>();
        private System.Text.StringBuilder _current = new System.Text.StringBuilder();

        public String[] AffectedProperties
        {
            get { return _affectedProperties.ToArray(); }
        }

        /// <summary>
        /// base.VisitMember runs first, so the inner expression, down to a parameter, sets the
        /// prefix before this name is appended; for x =&gt; x.A.B it adds "A", then "A.B".
        /// </summary>
        protected override Expression VisitMember(MemberExpression node)
        {
            Expression expr = base.VisitMember(node);
            // A static member or a captured local is not reached from a parameter, so its path
            // starts afresh.
            if (node.Expression == null || node.Expression is ConstantExpression)
            {
                _current.Clear();
            }
            if (_current.Length > 0)
            {
                _current.Append(".");
            }
            _current.Append(node.Member.Name);
            _affectedProperties.Add(_current.ToString());
            return expr;
        }


        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            IFormula formula;
            FormulaConversionType conversionType;
            if (FormulaVisitor.IsFormula(node,out formula,out conversionType))
            {
                // Evaluate reads the formula on the model itself, so its path starts afresh.
                String path = conversionType == FormulaConversionType.Evaluate ? "" : _current.ToString();
                if (!string.IsNullOrEmpty(path))
                {
                    path += ".";
                }
                path += formula.Name;
                _affectedProperties.Add(path);
                return node;
            }
            // The call's result starts a fresh path, not one continued from an earlier member.
            _current.Clear();
            return base.VisitMethodCall(node);
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            foreach(ParameterExpression pe in node.Parameters)
            {
                // Binds each parameter to the path reached so far, so a nested lambda's parameter
                // continues the path of the expression visited just before it.
                _parameters[pe] = _current.ToString();
            }
            return base.VisitLambda<T>(node);
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            // Throws KeyNotFoundException for a parameter whose lambda was not visited first.
            _current = new System.Text.StringBuilder(_parameters[node]);
            return base.VisitParameter(node);
        }
    }
}
