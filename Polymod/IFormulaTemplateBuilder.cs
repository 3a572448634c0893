namespace Polymod
{
    /// <summary>
    /// A template builder that takes declarations for model type T through the fluent language.
    /// </summary>
    public interface IFormulaTemplateBuilder
    {
        ITemplateBuilderLanguage<T> For<T>();
    }
}
