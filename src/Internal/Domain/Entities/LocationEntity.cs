/*
 * Immutable holder for a location: a name, a source, a difficulty that may be null, and a start
 * time in milliseconds, all fixed at construction and read-only afterwards.
 */
namespace LansaVan.Core.Internal.Domain.Entities
{
    internal sealed class LocationEntity
    {
        public string Name { get; }
        public string Source { get; }
        public int? Difficulty { get; }
        public long StartTimestampInMilliseconds { get; }

        public LocationEntity(string name, string source, int? difficulty, long startTimestampInMilliseconds)
        {
            Name = name;
            Source = source;
            Difficulty = difficulty;
            StartTimestampInMilliseconds = startTimestampInMilliseconds;
        }
    }
}
