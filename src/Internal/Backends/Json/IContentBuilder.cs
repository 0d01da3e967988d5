/*
 * Builds request bodies for the backend calls. The three GetContent overloads differ only in their
 * second argument (attempt, versions or package), mirroring the identification, config and report
 * parameters in IBackend. Receipt validation and the two A/B test bodies have their own named
 * methods.
 */
using LansaVan.Core.Internal.Networks;

namespace LansaVan.Core.Internal.Backends.Json
{
    internal interface IContentBuilder
    {
        BaseRequestContent GetContent(int attempt, Identifiers identifiers);

        BaseRequestContent GetContent(Identifiers identifiers, Versions versions);

        BaseRequestContent GetContent(Identifiers identifiers, Package package);

        BaseRequestContent CreateReceiptValidationRequestContent(string receipt, string certificate, string deviceId);

        BaseRequestContent CreateABTestsConfigRequestContent(Identifiers identifiers, Versions versions);

        BaseRequestContent CreateABTestsInvolvedExperimentsRequestContent(Identifiers identifiers, ABTestsSuitableExperiment[] suitableExperiments);
    }
}
