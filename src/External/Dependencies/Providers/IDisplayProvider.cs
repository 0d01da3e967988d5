/*
 * Supplies display metrics asynchronously. Pixel density and the two pixel dimensions come back as
 * longs, and the diagonal comes back as a double.
 */
using System.Threading.Tasks;

namespace LansaVan.Core.External.Dependencies.Providers
{
    internal interface IDisplayProvider
    {
        Task<long> GetDisplayPpi();

        Task<long> GetDisplayWidthInPixels();

        Task<long> GetDisplayHeightInPixels();

        Task<double> GetDisplayDiagonal();
    }
}
