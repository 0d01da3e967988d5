using System;
using System.Threading.Tasks;
using LansaVan.Backend.Stub;
using LansaVan.Core.External;
using LansaVan.Core.External.Modules.AntiCheat;
using Xunit;

namespace LansaVan.Core.Tests
{
    /// <summary>
    /// Job 20: VerifyReceipt reads the receipt's certificate id, fetches the certificate, posts
    /// both to v2/verify/payment and maps the answer.
    /// </summary>
    public class AntiCheatTests : CoreTest, IDisposable
    {
        /// <summary>
        /// A minimal receipt whose CertificateId attribute gives the id that VerifyReceipt reads to
        /// fetch the certificate. The same string must come back, base64-decoded, in the posted
        /// body.
        /// </summary>
        private const string Receipt = "<Receipt Version=\"1.0\" CertificateId=\"CERT-42\"><ProductReceipt ProductId=\"gems\" /></Receipt>";

        public void Dispose()
        {
            // Sets the answer back to PaymentInvalid, so a test that switched it to valid leaves
            // nothing behind for the next unpaid check.
            StandIn.Backend.SetPaymentAnswer(BackendStandIn.PaymentInvalid, "not valid");
        }

        private static Task<VerifyResponse> Verify(string receipt)
        {
            return CoreModulesMediator.AntiCheat.VerifyReceipt(receipt);
        }

        [Fact]
        public async Task TheReceiptAndItsCertificateAreSentAndTheAnswerBecomesTheResult()
        {
            await Initialize();

            // Made before the answer is changed, so it gets the invalid answer that Dispose leaves
            // and must map to Invalid.
            var unpaid = await Verify(Receipt);
            StandIn.Backend.SetPaymentAnswer(BackendStandIn.PaymentValid, "verified");
            var paid = await Verify(Receipt);

            Assert.Equal(EReceiptStatus.Invalid, unpaid.ReceiptStatus);
            Assert.Equal((EReceiptStatus.Valid, "verified"), (paid.ReceiptStatus, paid.VerificationResult));
            // Index 0 is the oldest request for this app key, the unpaid one; both calls send the
            // same receipt, so its body serves the checks below.
            var sent = StandIn.Requests(AppKey, "v2/verify/payment")[0];
            Assert.Equal(await CoreModulesMediator.Analytics.GetDeviceId(), (string)sent["headers"]["DeviceId"]);
            // The body carries the receipt as base64 of its UTF-8 bytes, and decoding must give
            // back the exact string.
            Assert.Equal(Receipt, System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)sent["body"]["receipt"])));
            // The key field holds the fetched certificate, also base64-encoded, and only its PEM
            // marker is checked.
            Assert.Contains("BEGIN CERTIFICATE", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)sent["body"]["key"])));
        }

        [Fact]
        public async Task EachBranchGivesItsStatus()
        {
            // Before Initialize, an empty receipt is still refused as Invalid, while a well-formed
            // one gives InternalError.
            Assert.Equal(EReceiptStatus.Invalid, (await Verify("")).ReceiptStatus);
            Assert.Equal(EReceiptStatus.InternalError, (await Verify(Receipt)).ReceiptStatus);

            await Initialize();
            // Text that is not XML, and a Receipt element without a CertificateId, are both
            // Invalid.
            Assert.Equal(EReceiptStatus.Invalid, (await Verify("not xml")).ReceiptStatus);
            Assert.Equal(EReceiptStatus.Invalid, (await Verify("<Receipt Version=\"1.0\" />")).ReceiptStatus);

            // An answer code the mapping does not know comes out as ServerError rather than
            // Invalid.
            StandIn.Backend.SetPaymentAnswer(7, "unknown");
            Assert.Equal(EReceiptStatus.ServerError, (await Verify(Receipt)).ReceiptStatus);

            CoreModulesMediator.Manage.SetTestProxyUrl(StandIn.DeadUrl());
            Assert.Equal(EReceiptStatus.Invalid, (await Verify(Receipt)).ReceiptStatus);
        }
    }
}
