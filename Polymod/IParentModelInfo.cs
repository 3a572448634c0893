/*
 * Gives a parent IModel and a member name, as passed to IModelFactory.GetModel.
 */
namespace Polymod
{
    public interface IParentModelInfo
    {
        IModel Parent { get; }
        string MemberName { get; }
    }
}
