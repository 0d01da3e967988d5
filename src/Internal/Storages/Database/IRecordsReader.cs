/*
 * Declares a disposable record reader where ReadNext returns a bool and GetData returns a
 * string-keyed dictionary of object values.
 */
using System;
using System.Collections.Generic;

namespace LansaVan.Core.Internal.Storages.Database
{
    internal interface IRecordsReader : IDisposable
    {
        bool ReadNext();

        Dictionary<string, object> GetData();
    }
}
