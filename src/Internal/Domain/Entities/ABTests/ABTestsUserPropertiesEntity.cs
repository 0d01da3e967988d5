/*
 * Holds a country string as the only user property.
 */
namespace LansaVan.Core.Internal.Domain.Entities.ABTests
{
    internal class ABTestsUserPropertiesEntity
    {
        public string Country { get; set; }
    }
}
