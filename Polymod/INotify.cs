/*
 * Internal hook that reports a change to one named property.
 */
namespace Polymod
{
    internal interface INotify
    {
        void NotifyChanged(string propertyName);
    }
}
