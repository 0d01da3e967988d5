using System;
using LansaVan.Core.External.Dependencies.Providers;

namespace LansaVan.Core.Platform
{
    /// <summary>
    /// The lifecycle of a console process: it stops when the process exits. It has no foreground
    /// or background, so those events are never raised; callers use StartActivity and
    /// StopActivity.
    /// </summary>
    internal sealed class LifecycleProvider : ILifecycleProvider
    {
#pragma warning disable 0067
        public event Action OnApplicationStart;
        public event Action OnApplicationEnterForeground;
        public event Action OnApplicationEnterBackground;
#pragma warning restore 0067
        public event Action OnApplicationStop;

        public bool ValidateReadinessForInitialization()
        {
            return true;
        }

        public void Initialize()
        {
            AppDomain.CurrentDomain.ProcessExit += ProcessExitEventHandler;
        }

        public void Release()
        {
            AppDomain.CurrentDomain.ProcessExit -= ProcessExitEventHandler;
        }

        private void ProcessExitEventHandler(object sender, EventArgs e)
        {
            OnApplicationStop?.Invoke();
        }
    }
}
