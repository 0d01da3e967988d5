/*
 * Turns a network Response into typed backend results, one parser for each IBackend result type.
 * ParseGenericResponse takes the JSON shape as a type argument and returns a plain BaseResponse.
 * That matches the BaseResponse return of IBackend's identification and A/B test calls.
 */
using LansaVan.Core.Internal.Backends.Responses;
using LansaVan.Core.Internal.Backends.Responses.Report;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Backends.Responses.Certificate;
using LansaVan.Core.Internal.Backends.Responses.ReceiptValidation;

namespace LansaVan.Core.Internal.Backends.Json
{
    internal interface IJsonParser
    {
        BaseReportResult ParseReportResponse(Networks.Response response);

        BaseConfig ParseConfigResponse(Networks.Response response);

        BaseResponse ParseIdentificationResponse(Networks.Response response);

        BaseReceiptValidationResponse ParseReceiptValidationResponse(Networks.Response response);

        BaseCertificateResponse ParseCertificateResponse(Networks.Response response);

        BaseResponse ParseGenericResponse<TJson>(Networks.Response response);
    }
}
