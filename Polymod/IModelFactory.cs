/*
 * Wraps a value in a model under a parent, tests which types qualify, and exposes its template
 * builder.
 */
using System;

namespace Polymod
{
    public interface IModelFactory
    {
        IModel GetModel(IParentModelInfo parent, object value);
        bool IsModelCandidate(Type type);
        IModelTemplateBuilder TemplateBuilder { get; }
    }
}
