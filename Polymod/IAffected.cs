/*
 * Records that a model type's property is affected by any listed properties.
 */
using System;
using System.Collections.Generic;

namespace Polymod
{
    internal interface IAffected
    {
        void Affects(Type modelType, string propertyName, IEnumerable<string> isAffectedByAny);
    }
}
