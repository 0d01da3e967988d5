/*
 * Certificate outcome that carries the certificate as raw bytes.
 */
namespace LansaVan.Core.Internal.Backends.Responses.Certificate
{
    internal class SuccessCertificateResponse : BaseCertificateResponse
    {
        public byte[] Certificate { get; set; }
    }
}
