/*
 * Stores and fetches an IInvoker keyed by model type and member name.
 */
using System;

namespace Polymod
{
    internal interface IRegisterInvoker
    {
        void SetInvoker(Type modelType, string name, IInvoker invoker);
        IInvoker GetInvoker(Type modelType, string name);
    }
}
