/*
 * Gates outgoing events on one on/off flag and stamps stored event entries with the current
 * experiment marker. ProcessEvent forwards an entry to EventHandler only while sending is on, and
 * StartReportSending and StopReportSending flip that flag, which starts true. RichEventObjects
 * writes the marker into each entry's JSON under "inExperiments" and calls Update on the entry.
 * Entries at or after an id frozen by FreezeEvent are skipped until ClearFreezedEvent runs. The
 * injection module binds this class as a singleton, so the marker, frozen id and flag are held in
 * one instance.
 */
using System;
using System.Linq;
using LansaVan.Core.Internal.Domain.Entities.ABTests;
using LansaVan.Core.Internal.Logs;
using LansaVan.Core.Internal.Storages.Entries;
using Newtonsoft.Json.Linq;

namespace LansaVan.Core.Internal.Controllers
{
    internal class EventsController : IEventsController
    {
        private ABTestsExperimentMarkerEntity marker;
        /// <summary>
        /// Null means no cutoff, so every entry passed to RichEventObjects is eligible.
        /// </summary>
        private long? freezedEventId;
        private bool sendingStatus = true;

        public Action<EventEntry> EventHandler { get; set; }

        public void ClearFreezedEvent()
        {
            freezedEventId = null;
        }

        public void FreezeEvent(EventEntry eventEntry)
        {
            freezedEventId = eventEntry.Id;
        }

        public bool IsReportSendingEnable()
        {
            return sendingStatus;
        }

        public void ProcessEvent(EventEntry eventEntry)
        {
            if (sendingStatus)
            {
                EventHandler?.Invoke(eventEntry);
            }
        }

        public void RichEventObjects(EventEntry[] eventEntries)
        {
            if (!sendingStatus) return;

            if (freezedEventId.HasValue)
            {
                // Keeps only ids below the frozen one. For example, frozen id 10 keeps ids 1 to 9
                // and drops 10 and everything after it.
                eventEntries = eventEntries.Where(x => x.Id < freezedEventId.Value).ToArray();
            }

            // With no marker set, entries are left untouched and Update is never called.
            if (marker != null)
            {
                foreach (var eventEntry in eventEntries)
                {
                    try
                    {
                        // A fresh one-element array is built for each entry. A failure on one
                        // entry is logged, and the loop goes on to the next entry.
                        var markerJson = marker.ToJson();
                        var arrayMarkerJson = new JArray();
                        arrayMarkerJson.Add(markerJson);
                        
                        // The indexer replaces any existing "inExperiments" value instead of
                        // appending to it.
                        eventEntry.Json["inExperiments"] = arrayMarkerJson;
                        eventEntry.Update();
                    }
                    catch (Exception exception)
                    {
                        Log.Error(this, exception);
                    }
                }
            }
        }

        public void SetExperimentMarker(ABTestsExperimentMarkerEntity experimentMarker)
        {
            marker = experimentMarker;
        }

        public void StartReportSending()
        {
            sendingStatus = true;
            Log.Info(this, "[A/B-Test Module] Report sending is started");
        }

        public void StopReportSending()
        {
            sendingStatus = false;
            Log.Info(this, "[A/B-Test Module] Report sending is stopped");
        }
    }
}
