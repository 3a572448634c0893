// Stand-in for the rules engine that ValidationModel calls, a separate library that no registry
// serves. It holds only the members the library and its callers use.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Polymod.RulesEngine
{
    /// <summary>
    /// Holds rules, each a member of a type, a check on that member's value and an error message,
    /// and runs them on an object's current values.
    /// </summary>
    public class Engine
    {
        private readonly List<Rule> _rules = new List<Rule>();
        private readonly IErrorResolver _defaultErrorResolver = new ErrorResolver();

        public IErrorResolver DefaultErrorResolver
        {
            get { return _defaultErrorResolver; }
        }

        /// <summary>
        /// The message may name the failing value as {0}.
        /// </summary>
        public void AddRule<T, R>(Expression<Func<T, R>> member, Func<R, bool> check, string message)
        {
            Func<T, R> read = member.Compile();
            _rules.Add(new Rule(typeof(T), ValidationReport.GetMemberName(member), v => read((T)v), v => check((R)v), message));
        }

        /// <summary>
        /// FieldShortCircuit: once a member has failed one rule, its later rules are not run.
        /// </summary>
        public void Validate(object value, IValidationReport report, ValidationReportDepth depth)
        {
            foreach (var rule in _rules)
            {
                if (!rule.Type.IsInstanceOfType(value) || report.HasError(value, rule.Member))
                    continue;

                object memberValue = rule.Read(value);
                if (!rule.Check(memberValue))
                    report.AddError(value, rule.Member, rule.Message, memberValue);
            }
        }

        private class Rule
        {
            public readonly Type Type;
            public readonly string Member;
            public readonly Func<object, object> Read;
            public readonly Func<object, bool> Check;
            public readonly string Message;

            public Rule(Type type, string member, Func<object, object> read, Func<object, bool> check, string message)
            {
                Type = type;
                Member = member;
                Read = read;
                Check = check;
                Message = message;
            }
        }

        private class ErrorResolver : IErrorResolver
        {
            public string Resolve(string message, object value)
            {
                return string.Format(message, value);
            }
        }
    }
}
