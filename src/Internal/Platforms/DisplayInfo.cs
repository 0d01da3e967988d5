/*
 * Display snapshot from Platform.GetDisplayInfo; Resolution is width x height, such as
 * "1920x1080", or null.
 */
namespace LansaVan.Core.Internal.Platforms
{
    internal sealed class DisplayInfo
    {
        public long Ppi { get; set; }

        public string Resolution { get; set; }

        public double Diagonal { get; set; }
    }
}
