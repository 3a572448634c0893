/*
 * Declares a single Clone method whose result is typed as object.
 */
namespace Polymod
{
    public interface ICloneable
    {
        object Clone();
    }
}
