/*
 * Declares an empty class whose constructor takes no arguments and does nothing.
 */
namespace LansaVan.Core.External.Tools.Encryption
{
    internal class Encrypter
    {
        public Encrypter()
        {
        }
    }
}
