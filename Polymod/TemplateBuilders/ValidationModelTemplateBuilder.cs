/*
 * Extends the formula builder so that every built model derives from ValidationModel<T>. Each
 * model finds the rules engine in its template state, where ValidationModel reads it in
 * Initialize.
 */
using System;
using System.Collections.Generic;
using Polymod.RulesEngine;

namespace Polymod.TemplateBuilders
{
    public class ValidationModelTemplateBuilder : FormulaModelTemplateBuilder
    {
        private readonly Engine _rulesEngine;

        public ValidationModelTemplateBuilder(Engine rulesEngine)
        {
            // The engine is required at construction, since every model's validation uses it.
            if (rulesEngine == null)
                throw new ArgumentNullException("rulesEngine");
            _rulesEngine = rulesEngine;
        }

        protected override IDictionary<string, object> CreateModelTemplateState(ModelTemplateParameters parameters)
        {
            IDictionary<string, object> state = base.CreateModelTemplateState(parameters);
            state.Add(Constants.RulesEngine, _rulesEngine);
            return state;
        }

        protected override Type GetModelBaseType(ModelTemplateParameters parameters)
        {
            return typeof(ValidationModel<>).MakeGenericType(parameters.ModelType);
        }
    }
}
