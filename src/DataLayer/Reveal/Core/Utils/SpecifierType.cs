/*
 * Distinguishes date specifiers from time specifiers.
 */
namespace Infragistics.Reveal.Core.Utils
{
    public enum SpecifierType
    {
        Date,
        Time
    }
}
