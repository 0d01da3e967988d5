/*
 * Declares a record store with async initialization by app key and an IsInitialized flag. Selects
 * take a table name and return an IRecordsReader. Inserts return a long identifier, and updates
 * and deletes by identifier return a bool. It also keeps a stored schema version and runs raw
 * non-query commands, and it extends IReleasable.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Storages.Database;

namespace LansaVan.Core.External.Dependencies.Database
{
    internal interface IDatabase : IReleasable
    {
        bool IsInitialized { get; }

        Task Initialize(string appKey);

        IRecordsReader SelectAllRecords(string tableName);

        IRecordsReader SelectRecordsByIdentifiers(string tableName, params long[] identifiers);

        IRecordsReader SelectRecordsByColumnsEquality(string tableName, Dictionary<string, object> parameters);

        long InsertRecord(string tableName, IReadOnlyDictionary<string, object> parameters);

        bool UpdateRecord(string tableName, long identifier, IReadOnlyDictionary<string, object> parameters);

        bool DeleteRecord(string tableName, long identifier);

        long GetSchemaVersion();

        void SetSchemaVersion(long version);

        void ExecuteNonQueryCommand(string commandText);
    }
}
