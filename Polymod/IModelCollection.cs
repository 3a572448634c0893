/*
 * A collection of T that is also a list of per-item models and a model itself.
 */
using System.Collections.Generic;

namespace Polymod
{
    public interface IModelCollection<T> : ICollection<T>, IList<IModel<T>>, IModel
    {
        ICollection<IModel<T>> AsModels { get; }
    }
}
