/*
 * Creates a model from a value and the state dictionary passed in.
 */
using System.Collections.Generic;

namespace Polymod
{
    public interface IModelTemplate
    {
        IModel CreateModel(object value, IDictionary<string, object> modelState);
    }
}
