/*
 * Maps the nine experiment condition operators between ABTestsExperimentConditionsKeys and their
 * text forms: "IN", "NOT IN", the six comparison symbols and "boolean". TryParse needs an exact,
 * case-sensitive match of the whole string, so "in", "Not In" or " IN" all fail. A null string
 * also falls through to the default branch. GetKey is the reverse mapping and throws
 * ArgumentOutOfRangeException for a value outside the nine members. For each of the nine members,
 * TryParse(GetKey(k)) gives back k and returns true.
 */
using System;

namespace LansaVan.Core.Internal.Domain.Constants.ABTests
{
    internal static class ABTestsExperimentConditionsKeysExtension
    {
        public static bool TryParse(string value, out ABTestsExperimentConditionsKeys result)
        {
            switch (value)
            {
                case "IN":
                {
                    result = ABTestsExperimentConditionsKeys.KeyIn;
                    return true;
                }

                // The single inner space is required: "NOT  IN" or "NOT IN " does not match.
                case "NOT IN":
                {
                    result = ABTestsExperimentConditionsKeys.KeyNotIn;
                    return true;
                }

                // Each case compares the whole string, so "<" never captures "<=" and ">" never
                // captures ">=".
                case "<":
                {
                    result = ABTestsExperimentConditionsKeys.KeyLess;
                    return true;
                }

                case ">":
                {
                    result = ABTestsExperimentConditionsKeys.KeyMore;
                    return true;
                }

                case "==":
                {
                    result = ABTestsExperimentConditionsKeys.KeyEquals;
                    return true;
                }

                case "!=":
                {
                    result = ABTestsExperimentConditionsKeys.KeyNotEquals;
                    return true;
                }

                case ">=":
                {
                    result = ABTestsExperimentConditionsKeys.KeyMoreOrEquals;
                    return true;
                }

                case "<=":
                {
                    result = ABTestsExperimentConditionsKeys.KeyLessOrEquals;
                    return true;
                }

                // This operator is a word rather than a symbol, and it is still matched
                // case-sensitively, so "Boolean" fails.
                case "boolean":
                {
                    result = ABTestsExperimentConditionsKeys.KeyBoolean;
                    return true;
                }

                default:
                {
                    // After a failure result is KeyIn, the same value a successful "IN" parse
                    // gives, so only the returned false tells the two apart.
                    result = ABTestsExperimentConditionsKeys.KeyIn;
                    return false;
                }
            }
        }

        public static string GetKey(this ABTestsExperimentConditionsKeys key)
        {
            switch (key)
            {
                case ABTestsExperimentConditionsKeys.KeyIn:
                {
                    return "IN";
                }

                case ABTestsExperimentConditionsKeys.KeyNotIn:
                {
                    return "NOT IN";
                }

                case ABTestsExperimentConditionsKeys.KeyLess:
                {
                    return "<";
                }

                case ABTestsExperimentConditionsKeys.KeyMore:
                {
                    return ">";
                }

                case ABTestsExperimentConditionsKeys.KeyEquals:
                {
                    return "==";
                }

                case ABTestsExperimentConditionsKeys.KeyNotEquals:
                {
                    return "!=";
                }

                case ABTestsExperimentConditionsKeys.KeyMoreOrEquals:
                {
                    return ">=";
                }

                case ABTestsExperimentConditionsKeys.KeyLessOrEquals:
                {
                    return "<=";
                }

                case ABTestsExperimentConditionsKeys.KeyBoolean:
                {
                    return "boolean";
                }

                default:
                {
                    // Also reached by integers cast to the enum that match none of the nine
                    // members.
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
