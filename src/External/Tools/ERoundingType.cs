/*
 * Selects a rounding direction, with None as the zero default.
 */
namespace LansaVan.Core.External.Tools
{
    internal enum ERoundingType
    {
        None,
        Up,
        Down
    }
}
