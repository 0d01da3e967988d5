using System.Collections.Generic;
using LansaVan.Core.Internal.Storages.Database;
using Microsoft.Data.Sqlite;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// Rows of one query as column name to value: integers as long, reals as double, text as
    /// string and NULL as null.
    /// </summary>
    internal sealed class SqliteRecordsReader : IRecordsReader
    {
        private readonly SqliteCommand command;
        private readonly SqliteDataReader reader;

        public SqliteRecordsReader(SqliteCommand command)
        {
            this.command = command;
            reader = command.ExecuteReader();
        }

        public bool ReadNext()
        {
            return reader.Read();
        }

        public Dictionary<string, object> GetData()
        {
            var data = new Dictionary<string, object>();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                data[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }

            return data;
        }

        public void Dispose()
        {
            reader.Dispose();
            command.Dispose();
        }
    }
}
