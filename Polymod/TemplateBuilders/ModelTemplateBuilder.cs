/*
 * Builds a template for a model type: a non-public type emitted at runtime that derives from the
 * chosen model base, plus a state dictionary the model reads in Initialize. The emitted type
 * exposes each registered name as a typed property. BuildTemplate fixes the factory, then
 * BuildModelType registers an invoker for each public property and field and emits accessors that
 * call IModel.Get and IModel.Set by name. Types that implement IEnumerable<> take a separate path
 * through ObservableCollectionModel<>, with only Count registered. Invokers live in one
 * InvokerRegistry per model type, so subclasses and the formula language can add entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Polymod.TemplateBuilders
{
    public class ModelTemplateBuilder : IModelTemplateBuilder, IRegisterInvoker
    {
        private readonly object _syncLock = new object();
        /// <summary>
        /// One registry per model type, created on first use by SetInvoker or
        /// CreateModelTemplateState.
        /// </summary>
        private readonly ConcurrentDictionary<Type, InvokerRegistry> _invokers = new ConcurrentDictionary<Type, InvokerRegistry>();
        /// <summary>
        /// Set by the first BuildTemplate and fixed from then on.
        /// </summary>
        private IModelFactory _modelFactory;

        protected IModelFactory ModelFactory
        {
            get { return _modelFactory; }
        }

        private Type BuildModelType(ModelTemplateParameters parameters)
        {
            var moduleBuilder = parameters.ModuleBuilder;

            // Define the Type
            var typeBuilder = moduleBuilder.DefineType(parameters.ModelType.Name,
                             TypeAttributes.NotPublic,
                             GetAndValidateModelType(parameters));


            // Add invokers for properties and fields
            foreach (PropertyInfo propertyInfo in parameters.ModelType.GetProperties())
            {
                // Subclasses can replace the invoker here, as ModelTreeTemplateBuilder does;
                // WithCallbacks keeps any WhenChanged callback registered under the same name
                // before the build.
                var invoker = CreateInvoker(propertyInfo);

                // Register Invoker
                SetInvoker(parameters.ModelType, invoker.Name, WithCallbacks(parameters.ModelType, invoker));
            }

            // GetProperties and GetFields return public members only, static ones included.
            foreach (FieldInfo fieldInfo in parameters.ModelType.GetFields())
            {
                var invoker = CreateInvoker(fieldInfo);

                // Register Invoker
                SetInvoker(parameters.ModelType, invoker.Name, WithCallbacks(parameters.ModelType, invoker));
            }

            // Create getter and setter
            foreach (var invoker in GetInvokers(parameters.ModelType))
            {
                // Accessors are emitted for every registered invoker, so formulas and created
                // properties registered before the build get typed properties too; a name
                // registered later is reachable only through Get and Set.
                BuildGetterSetter(invoker.Name, invoker.ReturnType, !invoker.IsReadonly, typeBuilder);
            }

            BuildConstructor(typeBuilder);

            // CreateType completes the type, so no member can be added to it afterwards.
            return typeBuilder.CreateType();
        }

        private IEnumerable<IInvoker> GetInvokers(Type modelType)
        {
            InvokerRegistry registry;
            // A type with nothing registered yields an empty sequence, so no accessors are emitted
            // for it.
            if (_invokers.TryGetValue(modelType, out registry))
                return registry;
            return new IInvoker[] { };
        }

        private Type BuildEnumerableModelType(ModelTemplateParameters parameters)
        {
            // The element type is read from the IEnumerable<> interface that the type implements.
            var enumerableType = parameters.ModelType.GetInterfaces().First(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>));

            // Example: List<Order> gives element type Order, model type
            // ObservableCollectionModel<Order>, and a Count read through ICollection<Order>.
            var elementType = enumerableType.GetGenericArguments()[0];
            var modelType = typeof(ObservableCollectionModel<>).MakeGenericType(elementType);
            // Only Count is registered here; the collection type is used directly instead of an
            // emitted subclass. The invoker is handed the wrapped collection, so Count is read there.
            SetInvoker(parameters.ModelType, "Count", ExpressionHelper.CreateInvoker(typeof(ICollection<>).MakeGenericType(elementType).GetProperty("Count")));
            return modelType;
        }

        private void BuildConstructor(TypeBuilder typeBuilder)
        {
            var noTypes = new Type[] { };
            var ctorBuilder = typeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.HasThis, noTypes);
            var ilgen = ctorBuilder.GetILGenerator();
            ilgen.Emit(OpCodes.Ldarg_0);
            // Calls the base parameterless constructor, which GetAndValidateModelType has shown to
            // exist by creating an instance of the base.
            ilgen.Emit(OpCodes.Call, typeBuilder.BaseType.GetConstructor(noTypes));
            ilgen.Emit(OpCodes.Nop);
            ilgen.Emit(OpCodes.Nop);
            ilgen.Emit(OpCodes.Ret);
        }

        private void BuildGetterSetter(string name, Type returnType, bool isWriteable, TypeBuilder typeBuilder)
        {
            // Call Get and Set
            var propBuilder = typeBuilder.DefineProperty(name, PropertyAttributes.None, returnType, null);
            // The accessors are public, so reflection and data binding reach the typed properties.
            var getSetAttr = MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.Public;

            // Construct getter
            var getterBuilder = typeBuilder.DefineMethod("get_" + name, getSetAttr, returnType, Type.EmptyTypes);
            var getterIl = getterBuilder.GetILGenerator();
            getterIl.Emit(OpCodes.Nop);
            getterIl.Emit(OpCodes.Ldarg_0);
            getterIl.Emit(OpCodes.Ldstr, name);
            getterIl.Emit(OpCodes.Callvirt, typeof(IModel).GetMethod("Get"));
            // Unbox_Any unboxes value types and casts reference types, so a value of the wrong
            // type throws InvalidCastException at the property.
            getterIl.Emit(OpCodes.Unbox_Any, returnType);
            getterIl.Emit(OpCodes.Ret);

            propBuilder.SetGetMethod(getterBuilder);

            if (isWriteable)
            {
                // Construct setter
                var setterBuilder = typeBuilder.DefineMethod("set_" + name, getSetAttr, null, new[] { returnType });
                var setterIl = setterBuilder.GetILGenerator();
                setterIl.Emit(OpCodes.Nop);
                setterIl.Emit(OpCodes.Ldarg_0);
                setterIl.Emit(OpCodes.Ldstr, name);
                setterIl.Emit(OpCodes.Ldarg_1);
                // Box turns a value-type argument into the object that Set expects and leaves a
                // reference unchanged.
                setterIl.Emit(OpCodes.Box, returnType);
                // Callvirt through IModel reaches the most derived Set, such as
                // NotificationModel's change check.
                setterIl.Emit(OpCodes.Callvirt, typeof(IModel).GetMethod("Set"));
                setterIl.Emit(OpCodes.Nop);
                setterIl.Emit(OpCodes.Ret);

                propBuilder.SetSetMethod(setterBuilder);
            }
        }

        private Type GetAndValidateModelType(ModelTemplateParameters parameters)
        {
            // GetModelBaseType is a hook for subclasses, so its result is checked before it
            // becomes the parent of the emitted type.
            var modelType = GetModelBaseType(parameters);
            
            if (modelType == null)
            {
                throw new InvalidOperationException("GetModelBaseType must not return null.");
            }
            
            if (!typeof(IModel).IsAssignableFrom(modelType))
            {
                throw new InvalidOperationException("GetModelBaseType must return a Model type.");
            }

            if (modelType.IsSealed)
            {
                throw new InvalidOperationException("GetModelBaseType must not return sealed type.");
            }
            try
            {
                // A throwaway instance proves the base is not abstract and has a public
                // parameterless constructor, which BuildConstructor depends on.
                Activator.CreateInstance(modelType);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("Cannot derive from '{0}'. Make sure base class is a valid inheritable class.", modelType), ex);
            }
            return modelType;
        }

        protected virtual Type GetModelBaseType(ModelTemplateParameters parameters)
        {
            return typeof(ModelBase<>).MakeGenericType(parameters.ModelType);
        }

        protected virtual IInvoker CreateInvoker(PropertyInfo propertyInfo)
        {
            return ExpressionHelper.CreateInvoker(propertyInfo);
        }

        protected virtual IInvoker CreateInvoker(FieldInfo fieldInfo)
        {
            return ExpressionHelper.CreateInvoker(fieldInfo);
        }

        #region IModelTemplateBuilder Members
        
        public IModelTemplate BuildTemplate(ModelTemplateParameters parameters)
        {
            // The factory is stored before any invoker is created, because
            // ModelTreeTemplateBuilder passes ModelFactory into ModelInvoker, which rejects null.
            if (_modelFactory == null)
            {
                _modelFactory = parameters.ModelFactory;
            }
            else if (_modelFactory != parameters.ModelFactory)
            {
                // Factories are compared by reference, so even an equal second factory object is
                // rejected.
                throw new InvalidOperationException("Cannot use same template from multiple factories.");
            }

            // Return Templates that wraps all artifacts
            if (parameters.ModelType.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>)))
            {
                Type modelType = BuildEnumerableModelType(parameters);
                IDictionary<string, object> state = CreateModelTemplateState(parameters);
                return new ModelTemplate(modelType, state);
            }
            else
            {
                Type modelType = BuildModelType(parameters);
                IDictionary<string, object> state = CreateModelTemplateState(parameters);
                return new ModelTemplate(modelType, state);
            }
        }

        /// <summary>
        /// Subclasses call this base and add their own keys; ModelBase.Initialize requires both
        /// keys added here.
        /// </summary>
        protected virtual IDictionary<string,object> CreateModelTemplateState(ModelTemplateParameters parameters)
        {
            var state = new Dictionary<string, object>();

            // A type with nothing registered gets an empty registry, kept so that later invokers
            // reach its models.
            state.Add(Constants.InvokerRegistry, _invokers.GetOrCreateNew(parameters.ModelType, _syncLock));
            state.Add(Constants.ModelFactory, parameters.ModelFactory);

            return state;
        }
        #endregion

        protected void SetInvoker(Type modelType, string name, IInvoker invoker)
        {
            InvokerRegistry registry;
            // Get invoker Dictionary
            if (!_invokers.TryGetValue(modelType, out registry))
            { 
                // Double-checked locking: the check is repeated inside the lock so two threads
                // cannot each add a registry. The first lookup runs outside the lock, which a
                // concurrent dictionary allows.
                lock (_syncLock)
                {
                    if (!_invokers.TryGetValue(modelType, out registry))
                    {
                        registry = new InvokerRegistry();
                        _invokers[modelType] = registry;
                    }
                }
            }
            // Add Invoker
            registry.SetInvoker(name, invoker);
        }

        void IRegisterInvoker.SetInvoker(Type modelType, string name, IInvoker invoker)
        {
            SetInvoker(modelType, name, invoker);
        }

        IInvoker IRegisterInvoker.GetInvoker(Type modelType, string name)
        {
            InvokerRegistry registry = _invokers.GetOrNew(modelType);
            // Before the template is built a member has no invoker yet: there is none to wrap, and
            // BuildModelType puts the member's own invoker inside what is registered meanwhile.
            if (!registry.GetInvokerNames().Contains(name) && (modelType.GetProperty(name) != null || modelType.GetField(name) != null))
                return null;
            return registry.GetInvoker(name);
        }

        /// <summary>
        /// If a WhenChanged call left an OnSetInvoker under the member's name, that OnSetInvoker
        /// wraps the real invoker so the callback survives; any other earlier entry is not carried
        /// into the invoker returned here.
        /// </summary>
        private IInvoker WithCallbacks(Type modelType, IInvoker invoker)
        {
            InvokerRegistry registry = _invokers.GetOrNew(modelType);
            var callback = registry.GetInvokerNames().Contains(invoker.Name) ? registry.GetInvoker(invoker.Name) as OnSetInvoker : null;
            return callback == null ? invoker : callback.Wrap(invoker);
        }
    }
}
