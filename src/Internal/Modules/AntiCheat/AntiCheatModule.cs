/*
 * Verifies a purchase receipt in stages, stopping at the first one that fails. It reads the active
 * application id and device identifier on the main task queue, then parses the receipt as XML to
 * find its certificate id. It asks the backend for that certificate, then sends the receipt and
 * certificate, both Base64-encoded, to the backend for validation. Each early exit maps to a
 * status: bad input or an unknown certificate gives Invalid, missing SDK state gives
 * InternalError, and a failed validation request gives ServerError.
 */
using LansaVan.Core.External.Modules.AntiCheat;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Backends.Responses.Certificate;
using LansaVan.Core.Internal.Backends.Responses.ReceiptValidation;
using LansaVan.Core.Internal.Logs;
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace LansaVan.Core.Internal.Modules.AntiCheat
{
    internal sealed class AntiCheatModule : IAntiCheatModule
    {
        #region Fields
        private readonly Managers.IStateManager stateManager;
        private readonly ITaskQueue mainTaskQueue;
        private readonly IBackend backend;
        #endregion

        #region Constructors
        public AntiCheatModule(Managers.IStateManager stateManager, ITaskQueue mainTaskQueue, IBackend backend)
        {
            Ensure.ArgumentNotNull(stateManager, nameof(stateManager));
            Ensure.ArgumentNotNull(mainTaskQueue, nameof(mainTaskQueue));
            Ensure.ArgumentNotNull(backend, nameof(backend));

            this.stateManager = stateManager;
            this.mainTaskQueue = mainTaskQueue;
            this.backend = backend;
        }
        #endregion

        public async Task<VerifyResponse> VerifyReceipt(string receipt)
        {
            if(string.IsNullOrEmpty(receipt))
            {
                return new VerifyResponse(EReceiptStatus.Invalid, null);
            }

            string appKey = null;
            string deviceId = null;

            // State is read inside a queued callback so the reads run on the main queue; the
            // lambda writes appKey and deviceId through the closure and returns false when no
            // project or device identifiers are active yet.
            var gotDataFromTheQueue = await mainTaskQueue.EnqueueWithCallback(() =>
            {
                if (!stateManager.IsProjectActive || !stateManager.AreDeviceIdentifiersActive)
                {
                    return false;
                }
                appKey = stateManager.GetActiveProject().ApplicationId;
                deviceId = stateManager.GetActiveDeviceIdentifiers().DeviceIdentifier;

                return true;
            }).ConfigureAwait(false);

            if (!gotDataFromTheQueue)
            {
                Log.Error(this, ValidationLogs.SdkIsNotInitializedYet(nameof(VerifyReceipt)));
                return new VerifyResponse(EReceiptStatus.InternalError, null);
            }

            // Active state can still carry a null or empty id, which counts as an internal error
            // rather than a bad receipt.
            if( string.IsNullOrEmpty(appKey) || string.IsNullOrEmpty(deviceId))
            {
                return new VerifyResponse(EReceiptStatus.InternalError, null);
            }

            string certificateId = null;
            try
            {
                // The certificate id comes from a CertificateId attribute on the root element;
                // malformed XML throws and is caught below, leaving certificateId null so the next
                // check returns Invalid.
                certificateId = XDocument.Parse(receipt)
                    .Root?
                    .Attribute("CertificateId")?
                    .Value;
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(certificateId))
            {
                return new VerifyResponse(EReceiptStatus.Invalid, null);
            }

            var certificateResponse = await backend.RequestCertificate(certificateId)
                .ConfigureAwait(false);

            if (certificateResponse is FailureCertificateResponse)
            {
                return new VerifyResponse(EReceiptStatus.Invalid, null);
            }

            if (certificateResponse is SuccessCertificateResponse successCertificateResponse)
            {
                // The receipt text is Base64-encoded from its UTF-8 bytes, while the certificate
                // is encoded as the backend returned it.
                var receiptBase64 = Converter.ToBase64WithUTF8Encoding(receipt);
                var certificateBase64 = Converter.ToBase64(successCertificateResponse.Certificate);
                var receiptValidationResponse = await backend.RequestReceiptValidation(
                    receiptBase64, 
                    certificateBase64, 
                    appKey, 
                    deviceId)
                    .ConfigureAwait(false);

                if (receiptValidationResponse is SuccessReceiptValidationResponse successReceiptValidationResponse)
                {
                    EReceiptStatus status;
                    // The backend reports status as an integer compared with the enum's own
                    // values; any integer other than Valid, Invalid or ServerError, for example
                    // one equal to InternalError or matching no member at all, falls to
                    // ServerError.
                    switch (successReceiptValidationResponse.Status)
                    {
                        case (int)EReceiptStatus.Valid:
                            status = EReceiptStatus.Valid;
                            break;
                        case (int)EReceiptStatus.Invalid:
                            status = EReceiptStatus.Invalid;
                            break;
                        case (int)EReceiptStatus.ServerError:
                            status = EReceiptStatus.ServerError;
                            break;
                        default:
                            status = EReceiptStatus.ServerError;
                            break;
                    }
                    return new VerifyResponse(status, successReceiptValidationResponse.VerificationResult);
                }
                else
                {
                    return new VerifyResponse(EReceiptStatus.ServerError, null);
                }
            }

            // Reached only when the certificate response is neither the failure type nor the
            // success type.
            return new VerifyResponse(EReceiptStatus.InternalError, null);
        }
    }
}
