/*
 * Result type of RequestCertificate; it adds nothing to the base status fields.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Certificate
{
    internal class BaseCertificateResponse : BaseResponse
    {
    }
}
