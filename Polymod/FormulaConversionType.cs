/*
 * Internal choice of formula conversion: either Evaluate or AsFunc.
 */
namespace Polymod
{
    internal enum FormulaConversionType
    {
        Evaluate,
        AsFunc
    }
}
