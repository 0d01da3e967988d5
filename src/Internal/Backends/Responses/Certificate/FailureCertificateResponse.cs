/*
 * Certificate outcome with no payload beyond the inherited status fields.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Certificate
{
    internal class FailureCertificateResponse : BaseCertificateResponse
    {
    }
}
