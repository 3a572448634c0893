/*
 * Gives callers a formula language bound to this builder, on top of its affected-property
 * tracking.
 */
using Polymod.Language;

namespace Polymod.TemplateBuilders
{
    public class FormulaModelTemplateBuilder : AffectedModelTemplateBuilder, IFormulaTemplateBuilder
    {
        public ITemplateBuilderLanguage<T> For<T>()
        {
            return new TemplateBuilderLanguage<FormulaModelTemplateBuilder, T>(this);
        }
    }
}
