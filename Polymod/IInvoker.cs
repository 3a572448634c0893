/*
 * Gets and sets one named value on an IModel, exposing its type, read-only flag and Clone.
 */
using System;

namespace Polymod
{
    public interface IInvoker
    {
        object GetValue(IModel target);
        void SetValue(IModel target, object value);

        Type ReturnType { get; }
        bool IsReadonly { get; }
        string Name { get; }
        IInvoker Clone();
    }
}
