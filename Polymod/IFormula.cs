/*
 * Pairs a name with a non-generic LambdaExpression holding a formula.
 */
using System.Linq.Expressions;
namespace Polymod
{
    public interface IFormula
    {
        string Name { get; }
        LambdaExpression Expression { get; }
    }
}
