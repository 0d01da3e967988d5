/*
 * Offers debug controls for the SDK. Version strings are read and written directly on static
 * VersionParameters, while the test URL overrides on Api and the log checks run as work items on
 * the main task queue. Setters and log checks are queued without a callback, so they return before
 * the work runs. Getters await a queued callback and hand back the value read on the queue.
 */
using LansaVan.Core.External.Modules.Manage;
using LansaVan.Core.External.Resources;
using LansaVan.Core.External.Tools;
using LansaVan.Core.External.Tools.Queue;
using LansaVan.Core.Internal.Backends;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Parameters;

using System;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

namespace LansaVan.Core.Internal.Modules.Manage
{
    internal class ManageModule : IManageModule
    {
        private readonly ITaskQueue mainQueue;

        public ManageModule(ITaskQueue mainQueue)
        {
            Ensure.ArgumentNotNull(mainQueue, nameof(mainQueue));

            this.mainQueue = mainQueue;
        }

        /// <summary>
        /// Unlike the URL members, these version properties bypass the queue and change static
        /// state at once on the caller's thread.
        /// </summary>
        public string SdkVersion
        {
            get { return VersionParameters.SdkVersion; }
            set { VersionParameters.SdkVersion = value; }
        }

        public string ExcludeMigrationVersion
        {
            get { return VersionParameters.ExcludeMigrationVersion; }
            set { VersionParameters.ExcludeMigrationVersion = value; }
        }

        public void SetTestProxyUrl(string url)
        {
            mainQueue.EnqueueWithoutCallback(() =>
            {
                Api.DebugUrlRoot = url;
            });
        }

        public async Task<string> GetTestProxyUrl()
        {
            return await mainQueue.EnqueueWithCallback(() =>
            {
                return Api.DebugUrlRoot;
            }).ConfigureAwait(false);
        }

        public void SetTestCustomUrl(string url)
        {
            mainQueue.EnqueueWithoutCallback(() =>
            {
                Api.DebugUrlSegment = url;
            });
        }

        public async Task<string> GetTestCustomUrl()
        {
            return await mainQueue.EnqueueWithCallback(() =>
            {
                return Api.DebugUrlSegment;
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Emits one message at each of the error, warning, info and debug levels, in that order,
        /// as a single item on the main queue.
        /// </summary>
        public void TestLogs()
        {
            mainQueue.EnqueueWithoutCallback(() =>
            {
                Log.Error(this, TestingLogs.ThisIsErrorMessage());
                Log.Warning(this, TestingLogs.ThisIsWarningMessage());
                Log.Info(this, TestingLogs.ThisIsInfoMessage());
                Log.Debug(this, TestingLogs.ThisIsDebugMessage());
            });
        }

        /// <summary>
        /// Logs a debug dump of the value: its UTF-8 bytes in hex and its Base64 form computed
        /// twice, once with Convert and once with Converter, so the two can be compared; for "é"
        /// the hex line reads C3 A9 and Convert gives w6k=.
        /// </summary>
        public void TestString(string value)
        {
            mainQueue.EnqueueWithoutCallback(() =>
            {
                // Null and empty values are logged as a single note and produce no dump.
                if (string.IsNullOrEmpty(value))
                {
                    Log.Debug(this, "TestString: The value is null or empty!");

                    return;
                }

                var stringBuilder = new StringBuilder("TestString:");
                stringBuilder.AppendLine($"\tOrigin value: {value}");

                var bytes = Encoding.UTF8.GetBytes(value);
                var bytesToHexString = string.Join(" ", bytes.Select(x => string.Format("{0:X2}", x)).ToArray());
                stringBuilder.AppendLine($"\tUTF8 encoded bytes (hex): {bytesToHexString}");

                var convertedWithCode = Convert.ToBase64String(bytes);
                stringBuilder.AppendLine($"\tBase64 based on UTF8 encoded bytes (converted with code): {convertedWithCode}");

                var convertedWithConverter = Converter.ToBase64WithUTF8Encoding(value);
                stringBuilder.AppendLine($"\tBase64 based on UTF8 encoded bytes (converted with converter): {convertedWithConverter}");

                Log.Debug(this, stringBuilder.ToString());
            });
        }
    }
}
