/*
 * Carries what a template builder needs to build a template: the type to wrap, the dynamic module
 * to emit into and the factory that asked. The properties are plain and unchecked.
 */
using System;
using System.Reflection.Emit;

namespace Polymod
{
    public class ModelTemplateParameters
    {
        private Type _modelType;
        private ModuleBuilder _moduleBuilder;
        private IModelFactory _modelFactory;

        public Type ModelType
        {
            get { return _modelType; }
            set { _modelType = value; }
        }

        public ModuleBuilder ModuleBuilder
        {
            get { return _moduleBuilder; }
            set { _moduleBuilder = value; }
        }

        public IModelFactory ModelFactory
        {
            get { return _modelFactory; }
            set { _modelFactory = value; }
        }
    }
}
