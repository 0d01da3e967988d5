using System.Collections.Generic;


namespace LansaVan.Core.Internal.Modules.Analytics.Restriction
{
    internal class CurrencyValidator
    {
        /// <summary>
        /// Initial capacity 1000 only presizes the list; it sets no limit on the count.
        /// </summary>
        public List<string> ValidCurrencies { get; } = new List<string>(1000);
    }
}
