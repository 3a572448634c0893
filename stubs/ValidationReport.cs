// Stand-in for the rules engine's validation report, a separate library that no registry serves.
// It holds only the members the library and the engine stand-in use.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Polymod.RulesEngine
{
    public enum ValidationReportDepth
    {
        FieldShortCircuit
    }

    /// <summary>
    /// Turns a rule's message and the failing value into the text shown to the user.
    /// </summary>
    public interface IErrorResolver
    {
        string Resolve(string message, object value);
    }

    /// <summary>
    /// Failed rules of one validation run. GetErrorMessage must stay the only member of that name:
    /// ValidationModel finds it by name.
    /// </summary>
    public interface IValidationReport
    {
        void AddError(object value, string member, string message, object memberValue);
        bool HasError(object value, string member);
        string GetErrorMessage<T, R>(T value, Expression<Func<T, R>> member, IErrorResolver resolver);
    }

    public class ValidationReport : IValidationReport
    {
        private readonly List<Tuple<object, string, string, object>> _errors = new List<Tuple<object, string, string, object>>();

        public void AddError(object value, string member, string message, object memberValue)
        {
            _errors.Add(Tuple.Create(value, member, message, memberValue));
        }

        public bool HasError(object value, string member)
        {
            return Find(value, member) != null;
        }

        /// <summary>
        /// Null where the member passed, or was not validated for this value.
        /// </summary>
        public string GetErrorMessage<T, R>(T value, Expression<Func<T, R>> member, IErrorResolver resolver)
        {
            var error = Find(value, GetMemberName(member));
            return error == null ? null : resolver.Resolve(error.Item3, error.Item4);
        }

        private Tuple<object, string, string, object> Find(object value, string member)
        {
            return _errors.Find(e => ReferenceEquals(e.Item1, value) && e.Item2 == member);
        }

        internal static string GetMemberName(LambdaExpression member)
        {
            var body = member.Body as MemberExpression;
            if (body == null)
                throw new ArgumentException(string.Format("Expected a member of the parameter: {0}", member));
            return body.Member.Name;
        }
    }
}
