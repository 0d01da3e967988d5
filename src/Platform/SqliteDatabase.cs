/*
 * Opens one SqliteConnection in Initialize, using the connection string that IStorageSettings
 * prepares for the app key. Every query builds its command through CreateCommand, which throws
 * before Initialize and after Release. Values are bound as @p0, @p1 and so on, numbered by the
 * parameter count. Table and column names are written into the text inside double quotes. The
 * select methods hand their command to a SqliteRecordsReader without disposing it. Insert, update
 * and delete dispose their own commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LansaVan.Core.External.Dependencies.Database;
using LansaVan.Core.External.Dependencies.Settings;
using LansaVan.Core.External.Tools;
using LansaVan.Core.Internal.Storages;
using LansaVan.Core.Internal.Storages.Database;
using Microsoft.Data.Sqlite;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// The record store over one SQLite file per app key. Every value goes in as a parameter; the
    /// schema version is SQLite's user_version.
    /// </summary>
    internal sealed class SqliteDatabase : IDatabase
    {
        private readonly IStorageSettings storageSettings;
        /// <summary>
        /// Null until Initialize, and set back to null by Release.
        /// </summary>
        private SqliteConnection connection;

        public SqliteDatabase(IStorageSettings storageSettings)
        {
            Ensure.ArgumentNotNull(storageSettings, nameof(storageSettings));

            this.storageSettings = storageSettings;
        }

        public bool IsInitialized { get; private set; }

        public async Task Initialize(string appKey)
        {
            Ensure.ArgumentNotNullOrEmpty(appKey, nameof(appKey));

            var connectionString = await storageSettings.PrepareDatabaseConnectionString(appKey).ConfigureAwait(false);
            connection = new SqliteConnection(connectionString);
            connection.Open();
            // Set only after Open succeeds. If Open throws, IsInitialized stays false and
            // CreateCommand keeps refusing.
            IsInitialized = true;
        }

        public IRecordsReader SelectAllRecords(string tableName)
        {
            // The command is passed to the reader and not disposed here.
            return new SqliteRecordsReader(CreateCommand($"select * from \"{tableName}\""));
        }

        public IRecordsReader SelectRecordsByIdentifiers(string tableName, params long[] identifiers)
        {
            // The text is set last because the parameter names are only known once the values are
            // added. For example, identifiers 5 and 9 give "in (@p0, @p1)".
            var command = CreateCommand(string.Empty);
            var names = identifiers.Select(identifier => AddParameter(command, identifier)).ToList();
            command.CommandText = $"select * from \"{tableName}\" where {DbModel.ID_KEY} in ({string.Join(", ", names)})";
            return new SqliteRecordsReader(command);
        }

        public IRecordsReader SelectRecordsByColumnsEquality(string tableName, Dictionary<string, object> parameters)
        {
            var command = CreateCommand(string.Empty);
            // Uses "is" rather than "=" so that a null value matches NULL. {"name": null} gives
            // "\"name\" is @p0", bound to DBNull.
            var conditions = parameters.Select(x => $"\"{x.Key}\" is {AddParameter(command, x.Value)}").ToList();
            // An empty dictionary leaves out the where clause, so every row is selected.
            var where = conditions.Count == 0 ? string.Empty : " where " + string.Join(" and ", conditions);
            command.CommandText = $"select * from \"{tableName}\"{where}";
            return new SqliteRecordsReader(command);
        }

        /// <summary>
        /// The "id" column is left to SQLite, which gives the new row its id.
        /// </summary>
        public long InsertRecord(string tableName, IReadOnlyDictionary<string, object> parameters)
        {
            using (var command = CreateCommand(string.Empty))
            {
                // The ID_KEY column is dropped from the values. With no other columns left, the
                // row is inserted with default values.
                var columns = parameters.Where(x => x.Key != DbModel.ID_KEY).ToList();
                var values = columns.Select(x => AddParameter(command, x.Value)).ToList();
                var insert = columns.Count == 0
                    ? $"insert into \"{tableName}\" default values"
                    : $"insert into \"{tableName}\" ({string.Join(", ", columns.Select(x => $"\"{x.Key}\""))}) values ({string.Join(", ", values)})";
                // last_insert_rowid() runs in the same command on the same connection. The insert
                // returns no rows, so ExecuteScalar gets the new id as a long.
                command.CommandText = insert + "; select last_insert_rowid();";
                return (long)command.ExecuteScalar();
            }
        }

        public bool UpdateRecord(string tableName, long identifier, IReadOnlyDictionary<string, object> parameters)
        {
            using (var command = CreateCommand(string.Empty))
            {
                var assignments = parameters.Where(x => x.Key != DbModel.ID_KEY)
                    .Select(x => $"\"{x.Key}\" = {AddParameter(command, x.Value)}").ToList();
                // When no column besides ID_KEY is given, this returns false without touching the
                // database.
                if (assignments.Count == 0)
                {
                    return false;
                }

                // The identifier is added after the assignments, so with two columns it is @p2.
                command.CommandText = $"update \"{tableName}\" set {string.Join(", ", assignments)} where {DbModel.ID_KEY} = {AddParameter(command, identifier)}";
                // Returns true only if a row with that identifier exists. The same holds for
                // DeleteRecord.
                return command.ExecuteNonQuery() > 0;
            }
        }

        public bool DeleteRecord(string tableName, long identifier)
        {
            using (var command = CreateCommand(string.Empty))
            {
                command.CommandText = $"delete from \"{tableName}\" where {DbModel.ID_KEY} = {AddParameter(command, identifier)}";
                return command.ExecuteNonQuery() > 0;
            }
        }

        public long GetSchemaVersion()
        {
            using (var command = CreateCommand("pragma user_version"))
            {
                // user_version is an SQLite integer, read back as a long.
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// A pragma takes no parameters; the version is a number, written as one.
        /// </summary>
        public void SetSchemaVersion(long version)
        {
            ExecuteNonQueryCommand($"pragma user_version = {version}");
        }

        /// <summary>
        /// Runs every statement of the text in order, as Migrator's scripts need.
        /// </summary>
        public void ExecuteNonQueryCommand(string commandText)
        {
            using (var command = CreateCommand(commandText))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Before Initialize, connection is null and ?. skips the dispose. After Release,
        /// CreateCommand throws until Initialize runs again.
        /// </summary>
        public void Release()
        {
            IsInitialized = false;
            connection?.Dispose();
            connection = null;
        }

        private SqliteCommand CreateCommand(string commandText)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException("The database is not initialized.");
            }

            var command = connection.CreateCommand();
            command.CommandText = commandText;
            return command;
        }

        private static string AddParameter(SqliteCommand command, object value)
        {
            // The name comes from the current parameter count, so it is unique within the command:
            // the third value gets @p2.
            var name = "@p" + command.Parameters.Count;
            // A null value is sent as DBNull.Value so the parameter binds to SQL NULL.
            command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return name;
        }
    }
}
