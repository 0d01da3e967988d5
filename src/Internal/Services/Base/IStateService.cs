/*
 * A releasable holder of a settable flag for whether analytics is initialized.
 */
using LansaVan.Core.External.Tools.Inject;

namespace LansaVan.Core.Internal.Services.Base
{
    internal interface IStateService : IReleasable
    {
        bool IsAnalyticsInitialized { get; set; }
    }
}
