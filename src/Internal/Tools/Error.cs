/*
 * Wraps an error description, which ToString returns unchanged.
 */
namespace LansaVan.Core.Internal.Tools
{
    class Error
    {
        private readonly string description;
        public Error(string description)
        {
            this.description = description;
        }
        public override string ToString()
        {
            return description;
        }
    }
}
