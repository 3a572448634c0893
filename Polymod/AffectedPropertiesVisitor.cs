/*
 * Collects the dotted member paths an expression tree reads, such as "Address" and "Address.City"
 * for p => p.Address.City, plus the names of formulas it calls. One StringBuilder holds the path
 * being built. Visiting a parameter resets it to the prefix stored for that parameter, each member
 * appends its name, and any other method call clears it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace Polymod
{
    internal class AffectedPropertiesVisitor
        : ExpressionVisitor
    {
        private HashSet<string> _affectedProperties = new HashSet<string>();
        /// <summary>
        /// Each lambda parameter maps to the path that was current when its lambda was visited. In
        /// p =&gt; p.Orders.Select(o =&gt; o.Total), the inner o starts from "Orders" and yields
        /// "Orders.Total". If a parameter is met before its lambda has been visited, the lookup in
        /// VisitParameter throws.
        /// </summary>
        private Dictionary<ParameterExpression, string> _parameters = new Dictionary<ParameterExpression, string>();

        public string[] AffectedProperties
        {
            get { return _affectedProperties.ToArray(); }
        }

        private StringBuilder _current = new StringBuilder();

        protected override Expression VisitMember(MemberExpression node)
        {
            // The base visit walks the inner expression first, so the prefix is built before this
            // member's name is appended. Each level is recorded, giving "Address" and then
            // "Address.City".
            Expression result = base.VisitMember(node);
            // A static member or a captured local is not reached from a parameter, so its path
            // starts afresh.
            if (node.Expression == null || node.Expression is ConstantExpression)
                _current.Clear();
            if (_current.Length > 0)
                _current.Append(".");

            _current.Append(node.Member.Name);
            _affectedProperties.Add(_current.ToString());
            return result;
        }

        protected override Expression VisitMethodCall(MethodCallExpression node)
        {
            IFormula affectedFormula;
            FormulaConversionType conversionType;
            if (FormulaVisitor.IsFormula(node, out affectedFormula, out conversionType))
            {
                // Evaluate reads the formula on the model itself, so its path starts afresh.
                string currentName = conversionType == FormulaConversionType.Evaluate ? "" : _current.ToString();
                if (!string.IsNullOrEmpty(currentName))
                    currentName += ".";
                currentName += affectedFormula.Name;
                _affectedProperties.Add(currentName);
                return node;
            }
            // The call's result starts a fresh path, not one continued from an earlier member.
            _current.Clear();
            return base.VisitMethodCall(node);
        }

        protected override Expression VisitLambda<T>(Expression<T> node)
        {
            foreach (var p in node.Parameters)
                _parameters[p] = _current.ToString();

            return base.VisitLambda<T>(node);
        }

        protected override Expression VisitParameter(ParameterExpression node)
        {
            _current = new StringBuilder(_parameters[node]);
            return base.VisitParameter(node);
        }
    }
}
