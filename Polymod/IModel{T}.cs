/*
 * Typed model whose GetValue returns T, hiding the object-returning IModel.GetValue.
 */
namespace Polymod
{
    public interface IModel<T> : IModel
    {
        T GetValue();
    }
}
