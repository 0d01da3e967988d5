namespace LansaVan.Core.Internal.Parameters
{
    /// <summary>
    /// Upper limit on the number of parameters a custom event may carry.
    /// </summary>
    internal static class RestrictionParameters
    {
        public static long CustomEventParametersMaxCount = 20;
    }
}
