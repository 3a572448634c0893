/*
 * Model that reports rule violations through IDataErrorInfo. Any property notification marks the
 * model for validation. The next indexer call validates the whole wrapped value once and keeps the
 * report, which later column lookups reuse until another change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using Polymod.RulesEngine;

namespace Polymod
{
    public class ValidationModel<T> : NotificationModel<T>, IDataErrorInfo
    {
        /// <summary>
        /// Starts false, so before the first change the indexer returns null without validating.
        /// </summary>
        private bool _needsValidation;
        private IValidationReport _report;
        private Engine _engine;

        public override void Initialize(object value, IDictionary<string, object> state)
        {
            base.Initialize(value, state);
            _engine = (Engine)state[Constants.RulesEngine];
        }

        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                var report = _report;
                if (!_needsValidation)
                {
                    if (report == null)
                        return null;

                    return GetErrorMessage(report, columnName, _engine.DefaultErrorResolver);
                }
                else
                {
                    _needsValidation = false;
                    report = new ValidationReport();
                    // Validates the wrapped T, not the model, and the report replaces the previous
                    // one.
                    _engine.Validate(GetValue(), report, ValidationReportDepth.FieldShortCircuit);
                    _report = report;
                    return GetErrorMessage(report, columnName, _engine.DefaultErrorResolver);
                }
            }
        }

        private string GetErrorMessage(IValidationReport report, string columnName, IErrorResolver errorResolver)
        {
            // Builds x => x.columnName and calls the generic GetErrorMessage by reflection,
            // because the member's type is known only at runtime; a columnName that is not a
            // property or field of T makes PropertyOrField throw ArgumentException.
            var parameter = Expression.Parameter(typeof(T));
            var accessor = Expression.PropertyOrField(parameter, columnName);
            var lambda = Expression.Lambda(accessor, parameter);
            var method = typeof(IValidationReport).GetMethod("GetErrorMessage").MakeGenericMethod(typeof(T), accessor.Type);
            return method.Invoke(report, new object[] { GetValue(), lambda, errorResolver }) as string;
        }

        protected override void OnPropertyChanged(string property)
        {
            _needsValidation = true;
            base.OnPropertyChanged(property);
        }
    }
}
