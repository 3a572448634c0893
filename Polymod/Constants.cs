/*
 * String keys for shared entries, such as the property bag NewPropertyInvoker keeps in a model's
 * ModelState dictionary.
 */
namespace Polymod
{
    public static class Constants
    {
        public const string InvokerRegistry = "InvokerRegistry";
        public const string ModelFactory = "ModelFactory";
        public const string AffectedPropertyRegistry = "AffectedPropertyRegistry";
        public const string ParentModelInfo = "ParentModelInfo";
        public const string RulesEngine = "RulesEngine";
        public const string PropertyBag = "PropertyBag";
    }
}
