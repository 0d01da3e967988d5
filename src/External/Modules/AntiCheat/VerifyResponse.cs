/*
 * Immutable pair of a receipt status and a verification result text, set once in the constructor
 * and exposed through get-only properties.
 */
namespace LansaVan.Core.External.Modules.AntiCheat
{
    internal class VerifyResponse
    {
        public EReceiptStatus ReceiptStatus { get; }
        public string VerificationResult { get; }

        public VerifyResponse(EReceiptStatus receiptStatus, string verificationResult)
        {
            ReceiptStatus = receiptStatus;
            VerificationResult = verificationResult;
        }
    }
}
