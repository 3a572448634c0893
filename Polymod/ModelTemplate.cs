/*
 * Creates model instances of one generated type from a stored starting state. Each model gets its
 * own copy of that state, in which ICloneable values are cloned and other values are shared. The
 * per-call entries are then laid over it, so a key present in both takes the per-call value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;

namespace Polymod
{
    public class ModelTemplate
        : IModelTemplate
    {
        private readonly Type _modelType;

        private readonly IDictionary<string, object> _state;

        public ModelTemplate(Type modelType, IDictionary<string, object> initialModelState)
        {
            if (initialModelState == null)
                throw new ArgumentNullException("initialModelState");

            if (modelType == null)
                throw new ArgumentNullException("modelType");

            _modelType = modelType;
            _state = initialModelState;
        }

        public IModel CreateModel(object value, IDictionary<string, object> modelState)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The model type needs a public parameterless constructor and must implement IModel.
            IModel model = (IModel)Activator.CreateInstance(_modelType);

            var state = _state
                .ToDictionary(
                    kp => kp.Key,
                    kp => kp.Value is ICloneable ? ((ICloneable)kp.Value).Clone() : kp.Value);
            foreach (var kp in modelState)
                state[kp.Key] = kp.Value;
             
            model.Initialize(value, state);
            return model;
        }
    }
}
