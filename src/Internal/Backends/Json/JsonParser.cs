/*
 * Converts backend HTTP responses into typed result objects for reports, configuration,
 * identification, receipt validation and certificates. Report, receipt and certificate results are
 * chosen from the status code, and receipts also from the parsed body. Configuration parsing
 * checks required keys and fills optional values with defaults, turning any failure into a logged
 * ErrorConfig. Identification responses are routed by status code into ParseGenericResponse, which
 * first lets TryGetError claim any status of 400 or above and only then deserializes the body into
 * the requested JSON type.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Extensions;
using LansaVan.Core.Internal.Backends.Json.ABTests;
using LansaVan.Core.Internal.Backends.Json.Identification;
using LansaVan.Core.Internal.Backends.Responses;
using LansaVan.Core.Internal.Backends.Responses.Certificate;
using LansaVan.Core.Internal.Backends.Responses.Config;
using LansaVan.Core.Internal.Backends.Responses.Identification;
using LansaVan.Core.Internal.Backends.Responses.Report;
using LansaVan.Core.Internal.Backends.Responses.ReceiptValidation;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Networks;
using LansaVan.Core.Internal.Parameters;

namespace LansaVan.Core.Internal.Backends.Json
{
   internal sealed class JsonParser : IJsonParser
    {
       #region ConfigConstants
       /// <summary>
       /// Key names read from the configuration JSON in ParseConfigResponse.
       /// </summary>
       private const string TIMER_FOR_REQUEST = "timeForRequest";
       private const string COUNT_FOR_REQUEST = "countForRequest";
       private const string EVENT_PARAMS_COUNT = "eventParamsCount";
       private const string SESSION_TIMEOUT = "sessionTimeout";
       private const string LANSAVAN_ID_TIMEOUT = "lansavanIdTimeout";
       private const string SERVER_TIME = "serverTime";
       private const string ALIVE_TIMEOUT = "aliveTimeout";
       private const string CURRENCY_AGGREGATION_TIMEOUT = "currencyAggregationTimeout";
       private const string NUMBER_OF_CURRENCIES = "numberOfCurrencies";
       private const string USER_CARD_KEY_COUNT = "userCardKeyCount";
       private const string EXCLUDE = "exclude";
       private const string EXCLUDE_EVENTS = "excludeEvents";
       private const string EXCLUDE_VERSION = "version";
       private const string EXCLUDE_ALL = "all";
       private const string USER_COUNTING = "userCounting";
       private const string USER_PROPERTIES = "userProperties";
       #endregion

       private const string IDENTIFICATION_RETRY = "retryAfter";
       private const string IDENTIFICATION_DEVICE_ID = "lansavanId";
       private const string IDENTIFICATION_CROSS_PLATFORM_ID = "crossPlatformLansavanId";
       private const string LANSAVAN_ID_TIMESTAMP = "lansavanIdTimestamp";

       /// <summary>
       /// Decides from the status code alone: Ok yields success and anything else failure, both
       /// carrying code and description; the body is never read.
       /// </summary>
       public BaseReportResult ParseReportResponse(Response response)
        {
            Ensure.ArgumentNotNull(response, "response");

            if (response.StatusCode == ResponseStatusCode.Ok)
            {
                return new SuccessReportResult(response.StatusCodeValue, response.StatusCodeDescription);
            }
            else
            {
                return new FailureReportResult(response.StatusCodeValue, response.StatusCodeDescription);
            }
        }
        
        /// <summary>
        /// Instead of throwing on bad content, a non-Ok status, a missing required key or any
        /// exception while parsing yields a logged ErrorConfig holding the raw body, code and
        /// description.
        /// </summary>
        public BaseConfig ParseConfigResponse(Response response)
        {
            Ensure.ArgumentNotNull(response, "response");

            // Read before the status check so that error results can carry the raw body too.
            var responseString = response.ContentAsString;
            if (response.StatusCode != ResponseStatusCode.Ok)
            {
                var message = String.Format("Response code [{0}] is invalid.", response.StatusCodeValue);
                Log.Error(this, ErrorLogs.CantParseResponseData(message));
                return new ErrorConfig(responseString, message, response.StatusCodeValue, response.StatusCodeDescription);
            }

            try
            {
                // GetKeys lists the top-level keys that the required-key check below tests
                // against.
                var responseJson = JObject.Parse(responseString);
                var responseFields = responseJson.GetKeys();
                // lansavanIdTimeout, numberOfCurrencies, userCardKeyCount, exclude and
                // userProperties are optional; any other key missing here rejects the whole
                // config.
                if (!(responseFields.Contains(TIMER_FOR_REQUEST)
                    && responseFields.Contains(COUNT_FOR_REQUEST)
                    && responseFields.Contains(EVENT_PARAMS_COUNT)
                    && responseFields.Contains(SESSION_TIMEOUT)
                    && responseFields.Contains(SERVER_TIME)
                    && responseFields.Contains(ALIVE_TIMEOUT)
                    && responseFields.Contains(USER_COUNTING)
                    && responseFields.Contains(CURRENCY_AGGREGATION_TIMEOUT)))
                {
                    Log.Error(this, ErrorLogs.CantParseResponseData("Required keys have not been found."));
                    return new ErrorConfig(responseString, "Required keys have not been found.",
                                                    response.StatusCodeValue, response.StatusCodeDescription);
                }

                // Starts as an empty ExcludeEvents and is replaced only when an exclude object is
                // present, so a config without exclude still gets a non-null value.
                var excludeEvents = new ExcludeEvents();
                JObject excludeJson;
                // Presence is checked with TryGetValue first; SafeValueGetter then hands the
                // object to the callback, which replaces the default.
                if (responseJson.TryGetValue(EXCLUDE, out excludeJson))
                {
                    responseJson.SafeValueGetter(responseString, EXCLUDE, delegate(JObject excludeJsonObject)
                                                            {
                                                                var excludeString = excludeJsonObject.ToString();
                                                                excludeEvents = new ExcludeEvents(excludeString);
                                                            });
                }

                // Stays null when userProperties is absent; otherwise it holds that object
                // re-serialized as a string.
                string userPropertiesJson = null; 
                responseJson.SafeValueGetter<JObject>(responseString, USER_PROPERTIES, (userPropertiesJsonObject) =>
                {
                    userPropertiesJson = userPropertiesJsonObject.ToString();
                    return;
                });

                var timerForRequest = responseJson.GetValue<long>(TIMER_FOR_REQUEST);
                var countForRequest = responseJson.GetValue<int>(COUNT_FOR_REQUEST);
                var eventParamsCount = responseJson.GetValue<int>(EVENT_PARAMS_COUNT);
                var sessionTimeout = responseJson.GetValue<long>(SESSION_TIMEOUT);
                // lansavanIdTimeout is not among the required keys, so its value when absent
                // depends on what GetValue returns for a missing key.
                var lansavanIdTimeout = responseJson.GetValue<long>(LANSAVAN_ID_TIMEOUT);
                var serverTime = responseJson.GetValue<long>(SERVER_TIME);
                var aliveTimeout = responseJson.GetValue<long>(ALIVE_TIMEOUT);
                var userCounting = responseJson.GetValue<bool>(USER_COUNTING);
                var currencyAggregationTimeout = responseJson.GetValue<long>(CURRENCY_AGGREGATION_TIMEOUT);
                // When these nullable reads give no value, the defaults are used: with no
                // numberOfCurrencies, ResultConfig gets
                // ConfigurationParameters.DEFAULT_NUMBER_OF_CURRENCIES, while a value of 5 passes
                // through as 5.
                var numberOfCurrencies = responseJson.GetValue<long?>(NUMBER_OF_CURRENCIES);
                var userCardKeyCount = responseJson.GetValue<long?>(USER_CARD_KEY_COUNT);

                // The raw response string is kept in the result along with the parsed values.
                return new ResultConfig(timerForRequest, countForRequest, eventParamsCount,
                                        sessionTimeout, lansavanIdTimeout, serverTime, aliveTimeout, currencyAggregationTimeout, 
                    !numberOfCurrencies.HasValue ? ConfigurationParameters.DEFAULT_NUMBER_OF_CURRENCIES : numberOfCurrencies.Value,
                    !userCardKeyCount.HasValue ? ConfigurationParameters.DEFAULT_USER_CARD_KEY_COUNT : userCardKeyCount.Value, 
                    excludeEvents, userCounting, responseString, userPropertiesJson);
            }
            catch (Exception ex)
            {
                // Catches malformed JSON and failed value conversions alike, and reports the
                // exception message as the error.
                Log.Error(this, ErrorLogs.CantParseResponseData(ex.Message));
                return new ErrorConfig(responseString, ex.Message, response.StatusCodeValue, response.StatusCodeDescription);
            }
        }

        /// <summary>
        /// Order matters: 422 short-circuits with no parsing, and 202 is parsed as a retry-after
        /// body. Every other status, errors included, goes to ParseGenericResponse as user data,
        /// where any code of 400 or above becomes an ErrorResponse. Example: 500 gives
        /// ErrorResponse, and 200 gives SuccessResponse&lt;UserDataJson&gt;.
        /// </summary>
        public BaseResponse ParseIdentificationResponse(Response response)
        {
            Ensure.ArgumentNotNull(response, "response");

            //if 422 -- do not retry anymore with the same content
            if (response.StatusCodeValue == 422)
            {
                return new IdentificationDoNotRetryResponse();
            }

            // 202 is below 400, so TryGetError lets it through and the body is read as
            // RetryAfterJson.
            if (response.StatusCodeValue == 202)
            {
                return ParseGenericResponse<RetryAfterJson>(response);
            }

            return ParseGenericResponse<UserDataJson>(response);
        }

        /// <summary>
        /// Success needs four checks in order: Ok status, non-empty body, parseable JSON and a
        /// status field readable as int. Failing any one gives a failure result with only code and
        /// description.
        /// </summary>
        public BaseReceiptValidationResponse ParseReceiptValidationResponse(Response response)
        {
            Ensure.ArgumentNotNull(response, "response");

            JObject responseJson;
            int status;
            if (response.StatusCode == ResponseStatusCode.Ok
                && !string.IsNullOrEmpty(response.ContentAsString)
                && JsonHelper.TryParse(response.ContentAsString, out responseJson)
                && responseJson.TryGetValue("status", out status))
            {
                // verificationResult is optional and falls back to null when missing.
                var verificationResult = responseJson.TryGetValue("verificationResult", (string)null);

                return new SuccessReceiptValidationResponse()
                    {
                        StatusCode = response.StatusCodeValue,
                        StatusCodeDescription =  response.StatusCodeDescription,
                        Status = status,
                        VerificationResult = verificationResult
                    };
            }

            return new FailureReceiptValidationResponse()
                {
                    StatusCode = response.StatusCodeValue,
                    StatusCodeDescription =  response.StatusCodeDescription
                };
        }

        /// <summary>
        /// The body bytes are used as the certificate without parsing; an Ok status with a null or
        /// empty body still counts as failure.
        /// </summary>
        public BaseCertificateResponse ParseCertificateResponse(Response response)
        {
            Ensure.ArgumentNotNull(response, "response");

            if (response.StatusCode == ResponseStatusCode.Ok &&
                response.ContentAsBytes != null &&
                response.ContentAsBytes.Length > 0)
            {
                return new SuccessCertificateResponse()
                    {
                        StatusCode = response.StatusCodeValue,
                        StatusCodeDescription = response.StatusCodeDescription,
                        Certificate = response.ContentAsBytes
                    };
            }

            return new FailureCertificateResponse()
                {
                    StatusCode = response.StatusCodeValue,
                    StatusCodeDescription = response.StatusCodeDescription
                };
        }

        /// <summary>
        /// TryGetError handles error statuses first, so TJson is deserialized only for codes below
        /// 400. A body that fails to deserialize yields an ErrorResponse with the raw content and
        /// the exception but no Data, and it keeps its status code, for example 200.
        /// </summary>
        public BaseResponse ParseGenericResponse<TJson>(Response response)
        {
            Ensure.ArgumentNotNull(response, "response");

            ErrorResponse errorResponse;
            if (TryGetError(response, out errorResponse))
            {
                return errorResponse;
            }

            try
            {
                return new SuccessResponse<TJson>()
                    {
                        StatusCode = response.StatusCodeValue,
                        StatusCodeDescription = response.StatusCodeDescription,
                        Json = JsonConvert.DeserializeObject<TJson>(response.ContentAsString)
                    };
            }
            catch (Exception exception)
            {
                return new ErrorResponse()
                    {
                        StatusCode = response.StatusCodeValue,
                        StatusCodeDescription = response.StatusCodeDescription,
                        StringContent = response.ContentAsString,
                        ParsingException = exception
                    };
            }
        }

        /// <summary>
        /// Returns true for every status of 400 or above (400 but not 399), whether or not the body
        /// parses. Parsing the body into ErrorJson is best effort: a bad body leaves Data unset and
        /// records the exception in ParsingException.
        /// </summary>
        private bool TryGetError(Response response, out ErrorResponse errorResponse)
        {
            if (response.StatusCodeValue < 400)
            {
                errorResponse = null;
                return false;
            }

            errorResponse = new ErrorResponse()
                {
                    StatusCode = response.StatusCodeValue,
                    StatusCodeDescription = response.StatusCodeDescription,
                    StringContent = response.ContentAsString,
                };

            try
            {
                errorResponse.Data = JsonConvert.DeserializeObject<ErrorJson>(response.ContentAsString);
            }
            catch (Exception exception)
            {
                errorResponse.ParsingException = exception;
            }

            return true;
        }
    }
}
