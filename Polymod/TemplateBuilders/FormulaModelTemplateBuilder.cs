/*
 * Adds For<T>(), which returns a fluent builder language for model type T bound to this template
 * builder.
 */
using Polymod.Language;

namespace Polymod.TemplateBuilders
{
    public class FormulaModelTemplateBuilder
        : AffectedModelTemplateBuilder, IFormulaTemplateBuilder
    {
        public ITemplateBuilderLanguage<T> For<T>()
        {
            return new TemplateBuilderLanguage<FormulaModelTemplateBuilder,T>(this);
        }
    }
}
