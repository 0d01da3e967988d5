namespace LansaVan.Core.External.Tools.Inject.Exceptions
{
    using System;

    /// <summary>
    /// Thrown when a binding exists but can't build its instance; TryGet turns it into default.
    /// </summary>
    internal class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }
}
