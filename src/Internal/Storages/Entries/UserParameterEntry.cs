/*
 * One keyed user parameter with an updated flag and four nullable typed value columns, for bool,
 * long, double and string. Each typed property writes null through SetNull and checks IsNull
 * before reading. As a result, an unset value reads back as null instead of going through the
 * typed getter.
 */
namespace LansaVan.Core.Internal.Storages.Entries
{
    internal sealed class UserParameterEntry : DbModel
    {
        public long UserId
        {
            get { return GetLong("userId"); }
            set { SetLong("userId", value); }
        }

        public string Key
        {
            get { return GetString("key"); }
            set { SetString("key", value); }
        }

        public bool Updated
        {
            get { return GetBool("updated"); }
            set { SetBool("updated", value); }
        }

        public bool? BoolValue
        {
            // IsNull is checked first, so GetBool is called only when the column holds a value; a
            // stored null reads back as null.
            get { return IsNull("boolValue") ? (bool?) null : GetBool("boolValue"); }
            set
            {
                // A null assignment clears the column with SetNull rather than writing a default
                // such as false.
                if (value == null)
                    SetNull("boolValue");
                else
                    SetBool("boolValue", (bool) value);
            }
        }

        public long? LongValue
        {
            get { return IsNull("longValue") ? (long?) null : GetLong("longValue"); }
            set
            {
                if (value == null)
                    SetNull("longValue");
                else
                    SetLong("longValue", (long) value);
            }
        }

        public double? DoubleValue
        {
            get { return IsNull("doubleValue") ? (double?) null : GetDouble("doubleValue"); }
            set
            {
                if (value == null)
                    SetNull("doubleValue");
                else
                    SetDouble("doubleValue", (double) value);
            }
        }

        public string StringValue
        {
            // The string also goes through IsNull, so its null result comes from that check rather
            // than from whatever GetString returns for a null column.
            get { return IsNull("stringValue") ? null : GetString("stringValue"); }
            set
            {
                if (value == null)
                    SetNull("stringValue");
                else
                    SetString("stringValue", value);
            }
        }
    }
}
