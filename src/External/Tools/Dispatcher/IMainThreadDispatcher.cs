/*
 * Runs a function on the main thread and returns its result as a Task.
 */
using System;
using System.Threading.Tasks;

namespace LansaVan.Core.External.Tools.Dispatcher
{
    internal interface IMainThreadDispatcher
    {
        Task<T> InvokeInMainThread<T>(Func<T> method);
    }
}
