/*
 * Bounds string input to a maximum length, identified by method and argument names, and removes
 * non-printing characters.
 */
namespace LansaVan.Core.Internal.Restrictions
{
    internal interface IBounder
    {
        string MaxStringLength(string method, string argument, string value, int max);

        string DeleteNonPrintCharacters(string value);
    }
}
