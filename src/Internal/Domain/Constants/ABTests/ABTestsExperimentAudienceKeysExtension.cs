/*
 * Converts ABTestsExperimentAudienceKeys values to and from the strings "di", "pl" and "backend".
 * GetKey returns the string for each of the three handled members and throws
 * ArgumentOutOfRangeException for any other value, such as an undefined integer cast to the enum.
 * TryParse does the reverse with an exact, case-sensitive match. For a null or unknown string it
 * returns false and sets result to KeyDi, so callers must read the return value, because result
 * holds KeyDi after a failure as well as after parsing "di".
 */
using System;

namespace LansaVan.Core.Internal.Domain.Constants.ABTests
{
    internal static class ABTestsExperimentAudienceKeysExtension
    {
        public static string GetKey(this ABTestsExperimentAudienceKeys key)
        {
            switch (key)
            {
                case ABTestsExperimentAudienceKeys.KeyDi:
                {
                    return "di";
                }

                case ABTestsExperimentAudienceKeys.KeyPl:
                {
                    return "pl";
                }

                case ABTestsExperimentAudienceKeys.KeyBackend:
                {
                    return "backend";
                }

                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }

        public static bool TryParse(string value, out ABTestsExperimentAudienceKeys result)
        {
            switch (value)
            {
                case "di":
                {
                    result = ABTestsExperimentAudienceKeys.KeyDi;
                    return true;
                }

                case "pl":
                {
                    result = ABTestsExperimentAudienceKeys.KeyPl;
                    return true;
                }

                case "backend":
                {
                    result = ABTestsExperimentAudienceKeys.KeyBackend;
                    return true;
                }

                default:
                {
                    result = ABTestsExperimentAudienceKeys.KeyDi;
                    return false;
                }
            }
        }
    }
}
