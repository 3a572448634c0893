/*
 * Wraps each property and field invoker in a ModelInvoker, so member values that the factory
 * treats as model candidates are read back as child models, linked to this model by member name.
 */
using System;
using System.Reflection;

namespace Polymod.TemplateBuilders
{
    public class ModelTreeTemplateBuilder : ModelTemplateBuilder
    {
        protected override Type GetModelBaseType(ModelTemplateParameters parameters)
        {
            return typeof(ModelBase<>).MakeGenericType(parameters.ModelType);
        }

        protected override IInvoker CreateInvoker(FieldInfo fieldInfo)
        {
            return new ModelInvoker(base.CreateInvoker(fieldInfo), ModelFactory);
        }

        protected override IInvoker CreateInvoker(PropertyInfo propertyInfo)
        {
            return new ModelInvoker(base.CreateInvoker(propertyInfo), ModelFactory);
        }
    }
}
