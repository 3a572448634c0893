/*
 * Builds an IModelTemplate from one ModelTemplateParameters object.
 */
namespace Polymod
{
    public interface IModelTemplateBuilder
    {
        IModelTemplate BuildTemplate(ModelTemplateParameters parameters);
    }
}
