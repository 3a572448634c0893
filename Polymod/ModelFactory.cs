/*
 * Wraps arbitrary objects in model objects. Each runtime type gets one template, which the
 * supplied template builder builds on the first request; the template is then cached and reused
 * for that type. All templates share one in-memory dynamic module. Each call creates a new model
 * through the template, with the parent link in its state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Polymod
{
    public class ModelFactory : IModelFactory
    {
        private IModelTemplateBuilder _builder;
        private AssemblyBuilder _asmBuilder;
        private ModuleBuilder _moduleBuilder;
        private readonly ConcurrentDictionary<Type, IModelTemplate> _modelTemplates = new ConcurrentDictionary<Type,IModelTemplate>();
        private readonly object _syncLock = new object();

        public ModelFactory(IModelTemplateBuilder builder)
        {
            if (builder == null)
                throw new ArgumentNullException("builder");

            _builder = builder;
            AssemblyName name = new AssemblyName("ModelsAssembly");
            // Run access keeps the emitted assembly in memory only, so it cannot be saved.
            _asmBuilder = AssemblyBuilder.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
            _moduleBuilder = _asmBuilder.DefineDynamicModule(name.Name);
        }

        

        public IModel<T> GetModel<T>(T value)
        {
            // The model has no parent. The cast throws if the template's model type does not
            // implement IModel<T>.
            return (IModel<T>)GetModel(null, value);
        }

        public IModel GetModel(IParentModelInfo parent, object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            IModelTemplate template;
            // This is an unlocked fast path, safe on a concurrent dictionary. The second lookup
            // under _syncLock makes sure each type's template is built only once.
            if (!_modelTemplates.TryGetValue(value.GetType(), out template))
            {
                lock (_syncLock)
                {
                    if (!_modelTemplates.TryGetValue(value.GetType(), out template))
                    {
                        // The candidate check runs only for a type not yet cached, so a rejected
                        // type is checked again on every request.
                        if (!IsModelCandidate(value.GetType()))
                            throw new InvalidOperationException(string.Format("Cannot create model for type {0}. Is is not a valid model candidate.", value.GetType()));

                        ModelTemplateParameters parameters = new ModelTemplateParameters()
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

            // Each call gets a fresh state dictionary. The parent entry is always present, and it
            // is null for a root model such as one from GetModel<T>.
            return template.CreateModel(
                value,
                new Dictionary<string, object>() { 
                    { Constants.ParentModelInfo, parent}
                }
            );
        }

        /// <summary>
        /// Any class except string qualifies. Value types and interfaces are rejected, and so is a
        /// collection of value types or strings, which stays as it is.
        /// </summary>
        public virtual bool IsModelCandidate(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            return
                type.IsClass
                && type != typeof(string)
                && !IsCollectionOfValues(type);
        }

        private static bool IsCollectionOfValues(Type type)
        {
            // Only the first IEnumerable<> interface that GetInterfaces returns is tested. For
            // List<int> the item type is int, so the list is rejected, while a list of class
            // instances passes.
            var items = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return items != null && (items.GetGenericArguments()[0].IsValueType || items.GetGenericArguments()[0] == typeof(string));
        }

        public IModelTemplateBuilder TemplateBuilder
        {
            get { return _builder; }
        }
    }
}
