/*
 * Public status codes: Ok and Error carry the HTTP values 200 and 400, and Unexpected is zero.
 */
namespace LansaVan.Core.Internal.Networks
{
    public enum ResponseStatusCode
    {
        Unexpected = 0,
        Ok = 200,
        Error = 400,
    }
}
