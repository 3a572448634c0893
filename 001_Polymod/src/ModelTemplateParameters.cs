using System;
using System.Reflection.Emit;

namespace Polymod
{
	/// <summary>
    /// Parameters of model template builder
    /// </summary>
	public class ModelTemplateParameters
	{
        /// <summary>
        /// Plain data holder that the factory fills in and hands to the template builder.
        /// </summary>
        private Type _modelType;
        private ModuleBuilder _moduleBuilder;
        private IModelFactory _modelFactory;
        /// <summary>
        /// Type of model to create
        /// </summary>
	    public Type ModelType
	    {
            get
            {
                return _modelType;
            }
            set
            {
                this._modelType = value;
            }
	    }
        /// <summary>
        /// Module builder
        /// </summary>
	    public ModuleBuilder ModuleBuilder
	    {
            get
            {
                return _moduleBuilder;
            }
            set
            {
                this._moduleBuilder = value;
            }
	    }
        /// <summary>
        /// Model factory
        /// </summary>
	    public IModelFactory ModelFactory
	    {
            get
            {
                return _modelFactory;
            }
            set
            {
                this._modelFactory = value;
            }
	    }
	}
}
