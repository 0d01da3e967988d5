/*
 * Carries device, locale and level values for the audience state. As a struct it is copied by
 * value and cannot be null.
 */
namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal struct AudienceLocalData
    {
        public double? DisplayDiagonal { get; set; }
        public string Country { get; set; }
        public string Language { get; set; }
        public int UserLevel { get; set; }
    }
}
