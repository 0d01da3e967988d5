namespace LansaVan.Core.External.Tools.Inject.Exceptions
{
    using System;

    /// <summary>
    /// Thrown when no binding is registered for a type and key; TryGet lets it through.
    /// </summary>
    internal class InjectException : Exception
    {
        public InjectException(string message) : base(message)
        {
        }
    }
}
