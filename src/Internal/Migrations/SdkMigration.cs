/*
 * Runs a data migration for an app key in two stages. The writer must first report that no project
 * is stored yet, and the reader must then report that its data is available. After that, the data
 * read by the reader is handed to the writer. A null read result or a false write result is only
 * logged at Debug level.
 */
using System.Threading.Tasks;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Inject;
using LansaVan.Core.Internal.Logs;

namespace LansaVan.Core.Internal.Migrations
{
    internal class SdkMigration : ISdkMigration, IReleasable
    {
        private ISdkMigrationReader sdkMigrationReader;
        private ISdkMigrationWriter sdkMigrationWriter;

        public SdkMigration(ISdkMigrationReader sdkMigrationReader, ISdkMigrationWriter sdkMigrationWriter)
        {
            this.sdkMigrationReader = sdkMigrationReader;
            this.sdkMigrationWriter = sdkMigrationWriter;
        }

        /// <summary>
        /// Drops both references, so calling TryMigrateSdk afterwards throws
        /// NullReferenceException.
        /// </summary>
        public void Release()
        {
            sdkMigrationReader = null;
            sdkMigrationWriter = null;
        }

        public async Task TryMigrateSdk(string appKey)
        {
            Ensure.ArgumentNotNullOrEmpty(appKey, nameof(appKey));

            // The writer check runs first, so the asynchronous reader check is skipped when a
            // project already exists.
            var isMigrate = sdkMigrationWriter.IsReadyToWrite(appKey);
            if (isMigrate)
            {
                isMigrate = await sdkMigrationReader.IsReadyToRead(appKey);
            }

            if (isMigrate)
            {
                Log.Debug(this, "Migration is starting...");

                var deviceMigrationData = await sdkMigrationReader.TryRead(appKey);
                if (deviceMigrationData != null)
                {
                    Log.Debug(this, "Migration reading has been finished");

                    var result = sdkMigrationWriter.TryWrite(appKey, deviceMigrationData);
                    Log.Debug(this, result ? "Migration successful has been finished" : "Migration writing has been failed");
                }
                else
                {
                    Log.Debug(this, "Migration reading has been failed");
                }
            }
        }
    }
}
