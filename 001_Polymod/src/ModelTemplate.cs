/*
 * Creates model instances of one type, giving each a state dictionary built from a shared initial
 * state plus per-call entries. The template's initial state is copied for each model, cloning
 * ICloneable values so they are not shared between models. The caller's modelState then overrides
 * that copy before the model is initialized with the wrapped value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Polymod
{
    /// <summary>
    /// Default model template implementation
    /// </summary>
    public class ModelTemplate : IModelTemplate
    {
        private readonly Type _modelType;
        private readonly IDictionary<String, Object> _state;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="modelType">Model type</param>
        public ModelTemplate(Type modelType, IDictionary<String,Object> initialModelState)
        {
            if (initialModelState == null)
            {
                throw new ArgumentNullException("initialModelState");
            }
            if (modelType == null)
            {
                throw new ArgumentNullException("modelType");
            }
            this._modelType = modelType;
            this._state = initialModelState;
        }
        /// <summary>
        /// Create model instance for specified value
        /// </summary>
        /// <param name="value">Wrapping value</param>
        /// <returns>Instance of model</returns>
        public IModel CreateModel(Object value,IDictionary<String,Object> modelState)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // _modelType must have a public parameterless constructor and implement IModel, or
            // this line throws.
            IModel model = (IModel)Activator.CreateInstance(_modelType);
            Dictionary<String, Object> state = _state.ToDictionary((kp) => kp.Key, (kp) => kp.Value is ICloneable ? ((ICloneable)kp.Value).Clone() : kp.Value);
            foreach(KeyValuePair<String, Object> kp in modelState)
            {
                // Per-call entries win: a key present in both the template state and modelState
                // keeps the caller's value.
                state[kp.Key] = kp.Value;
            }
            model.Initialize(value,state);
            return model;
        }
    }
}
