/*
 * Keeps, for each model type, the names that must be notified again when a given property changes.
 * Each template gets a copy, where NotificationModel looks them up.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Polymod.TemplateBuilders
{
    public class AffectedModelTemplateBuilder : ModelTreeTemplateBuilder, IAffected
    {
        /// <summary>
        /// Maps model type, then changed property, to the names that depend on it.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<string, HashSet<string>>> _affectedProperties = new Dictionary<Type, Dictionary<string, HashSet<string>>>();

        protected override Type GetModelBaseType(ModelTemplateParameters parameters)
        {
            return typeof(NotificationModel<>).MakeGenericType(parameters.ModelType);
        }

        protected override IDictionary<string, object> CreateModelTemplateState(ModelTemplateParameters parameters)
        {
            IDictionary<string, object> state = base.CreateModelTemplateState(parameters);
            // Copies the map into arrays at build time, so Affects calls made after a type's
            // template is built do not reach that template.
            state.Add(Constants.AffectedPropertyRegistry, _affectedProperties.GetOrNew(parameters.ModelType).ToDictionary(
                                                      kp => kp.Key,
                                                      kp => kp.Value.ToArray()));
            return state;
        }
        
        public void Affects(Type modelType, string propertyName,  IEnumerable<string> isAffectedByAny)
        {
            var affectedPropertyDictionary = _affectedProperties.GetOrCreateNew(modelType);

            // The map is inverted: Affects(Order, Total, [Price, Quantity]) maps Price to {Total}
            // and Quantity to {Total}, and the set drops repeats.
            foreach (var affectedProperty in isAffectedByAny)
            {
                var propertySet = affectedPropertyDictionary.GetOrCreateNew(affectedProperty);
                propertySet.Add(propertyName);
            }
        }
    }
}
