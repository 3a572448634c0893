using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Polymod
{
    /// <summary>
    /// Default IModelFactory implementation.
    /// </summary>
    public class ModelFactory : IModelFactory
    {
        private IModelTemplateBuilder _builder;
        private AssemblyBuilder _asmBuilder;
        private ModuleBuilder _moduleBuilder;

        private readonly ConcurrentDictionary<Type, IModelTemplate> _modelTemplates = new ConcurrentDictionary<Type, IModelTemplate>();
        private readonly Object _syncLock = new object();
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="builder">Instance of model builder</param>
        public ModelFactory(IModelTemplateBuilder builder)
        {
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }
            _builder = builder;
            AssemblyName asmName = new AssemblyName("ModelsAssembly");
            // RunAndSave lets the generated model types run in this process and also be written
            // out as ModelsAssembly.dll.
            _asmBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(asmName,AssemblyBuilderAccess.RunAndSave);
            _moduleBuilder = _asmBuilder.DefineDynamicModule(asmName.Name, asmName.Name + ".dll");
        }
        /// <summary>
        /// Get model instance
        /// </summary>
        /// <typeparam name="T">Type of model, typically deduced automatic</typeparam>
        /// <param name="value">Value to model</param>
        /// <returns>Instance of model</returns>
        public IModel<T> GetModel<T>(T value)
        {
            return (IModel<T>)GetModel(null, value);
        }
        /// <summary>
        /// Get model instance
        /// </summary>
        /// <param name="value">Value to model</param>
        /// <returns>Instance of model</returns>
        public IModel GetModel(IParentModelInfo parent,Object value)
        {
            if (value==null)
            {
                throw new ArgumentNullException("value");
            }
            IModelTemplate template;
            // Templates are cached per runtime type of the value, not per the static T, so
            // subclasses each get their own template. The cache is a concurrent dictionary, so this
            // read is safe while another thread adds a template under the lock.
            if (!_modelTemplates.TryGetValue(value.GetType(), out template))
            {
                lock (_syncLock)
                {
                    // Checked again under the lock so that only one thread builds a template for a
                    // given type.
                    if (!_modelTemplates.TryGetValue(value.GetType(), out template))
                    {
                        // Candidates are checked only on a cache miss; a type already cached is
                        // never rechecked.
                        if (!IsModelCandidate(value.GetType()))
                        {
                            throw new InvalidOperationException(String.Format("Cannot create model for type {0}. Is is not a valid model candidate.",value.GetType()));
                        }
                        var parameters = new ModelTemplateParameters()
                        {
                            ModelType = value.GetType(),
                            ModuleBuilder = _moduleBuilder,
                            ModelFactory = this
                        };
                        template = TemplateBuilder.BuildTemplate(parameters);
                        _modelTemplates[value.GetType()] = template;

                    }
                }
            }
            // Per-model state is built for every call; "ParentModelInfo" may be null for a
            // top-level model.
            Dictionary<String, Object> modelState = new Dictionary<string, object>();
            modelState[Constants.ParentModelInfo] = parent;
            return template.CreateModel(value, modelState);
        }
        /// <summary>
        /// Check if a type is a valid reference type.
        /// </summary>
        /// <param name="type">Type to check</param>
        /// <returns>True if type is a valid reference type</returns>
        public virtual bool IsModelCandidate(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            // Excludes value types and String, so primitives and strings are never wrapped as
            // models.
            return type.IsClass && type != typeof(String);
        }
        /// <summary>
        /// Get model template builder
        /// </summary>
        public IModelTemplateBuilder TemplateBuilder
        {
            get
            {
                return _builder;
            }
        }
    }
}
