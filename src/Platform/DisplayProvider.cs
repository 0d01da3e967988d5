// Stand-in: a console host has no display to measure, so every metric is 0, which Platform
// reads as "no resolution".
using System.Threading.Tasks;
using LansaVan.Core.External.Dependencies.Providers;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// A plain stand-in for the display of a host with no screen: every metric is 0.
    /// </summary>
    internal sealed class DisplayProvider : IDisplayProvider
    {
        public Task<long> GetDisplayPpi()
        {
            return Task.FromResult(0L);
        }

        public Task<long> GetDisplayWidthInPixels()
        {
            return Task.FromResult(0L);
        }

        public Task<long> GetDisplayHeightInPixels()
        {
            return Task.FromResult(0L);
        }

        public Task<double> GetDisplayDiagonal()
        {
            return Task.FromResult(0d);
        }
    }
}
