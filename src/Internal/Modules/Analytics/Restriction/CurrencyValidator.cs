using System.Collections.Generic;
using LansaVan.Core.Internal.Parameters;


namespace LansaVan.Core.Internal.Modules.Analytics.Restriction
{
    internal class CurrencyValidator
    {
        /// <summary>
        /// The default number of currencies only presizes the list; it sets no limit on the count.
        /// </summary>
        public List<string> ValidCurrencies { get; } = new List<string>(ConfigurationParameters.DEFAULT_NUMBER_OF_CURRENCIES);
    }
}
