/*
 * Returns four fixed lowercase sample messages, one each for the error, warning, info and debug
 * levels, with no arguments or formatting.
 */
namespace LansaVan.Core.External.Resources
{
    internal static class TestingLogs
    {
        #region Internal

        public static string ThisIsErrorMessage()
        {
            return "this is error message";
        }

        public static string ThisIsWarningMessage()
        {
            return "this is warning message";
        }

        public static string ThisIsInfoMessage()
        {
            return "this is info message";
        }

        public static string ThisIsDebugMessage()
        {
            return "this is debug message";
        }

        #endregion
    }
}
