/*
 * Routes event entries through a settable handler. It can freeze a single event and clear it,
 * enrich arrays of entries and attach an A/B experiment marker. Report sending can be stopped,
 * started and queried.
 */
using System;
using LansaVan.Core.Internal.Storages.Entries;
using LansaVan.Core.Internal.Domain.Entities.ABTests;

namespace LansaVan.Core.Internal.Controllers
{
    internal interface IEventsController
    {
        Action<EventEntry> EventHandler { get; set; }

        void FreezeEvent(EventEntry eventEntry);

        void ClearFreezedEvent();

        void ProcessEvent(EventEntry eventEntry);

        void RichEventObjects(EventEntry[] eventEntries);

        void SetExperimentMarker(ABTestsExperimentMarkerEntity experimentMarker);

        void StopReportSending();

        void StartReportSending();

        bool IsReportSendingEnable();
    }
}
