/*
 * Per-user state row within a project, covering level, registration, foreground and background
 * times, several ids and the current session id. Every property except IsBalanceSent persists
 * through DbModel accessors keyed by the users column names. IsBalanceSent has no column behind
 * it.
 */
namespace LansaVan.Core.Internal.Storages.Entries
{
    internal class UserEntry : DbModel
    {
        public long ProjectId
        {
            get { return GetLong("projectId"); }
            set { SetLong("projectId", value); }
        }

        public bool IsDefault
        {
            get { return GetBool("isDefault"); }
            set { SetBool("isDefault", value); }
        }

        public bool IsLevelResourcesSuspended
        {
            get { return GetBool("isLevelResourcesSuspended"); }
            set { SetBool("isLevelResourcesSuspended", value); }
        }

        public long Level
        {
            get { return GetLong("level"); }
            set { SetLong("level", value); }
        }

        public bool Registered
        {
            get { return GetBool("registered"); }
            set { SetBool("registered", value); }
        }
        
        /// <summary>
        /// LastForeground and LastBackground are plain integer columns; this class applies no unit
        /// or conversion to them.
        /// </summary>
        public long LastForeground
        {
            get { return GetLong("lastForeground"); }
            set { SetLong("lastForeground", value); }
        }
        
        public long LastBackground
        {
            get { return GetLong("lastBackground"); }
            set { SetLong("lastBackground", value); }
        }
        
        public long LansavanId
        {
            get { return GetLong("lansavanId"); }
            set { SetLong("lansavanId", value); }
        }
        
        public long CrossPlatformLansavanId
        {
            get { return GetLong("crossPlatformLansavanId"); }
            set { SetLong("crossPlatformLansavanId", value); }
        }

        public string CrossPlatformId
        {
            get { return GetString("crossPlatformId"); }
            set { SetString("crossPlatformId", value); }
        }

        /// <summary>
        /// Kept next to CrossPlatformId; both are plain text columns, and nothing here copies one
        /// into the other.
        /// </summary>
        public string PreviousCrossPlatformId
        {
            get { return GetString("previousCrossPlatformId"); }
            set { SetString("previousCrossPlatformId", value); }
        }
        
        public long SessionId
        {
            get { return GetLong("sessionId"); }
            set { SetLong("sessionId", value); }
        }
        
        /// <summary>
        /// Ordinary auto-property with no column behind it. It starts false on each new instance
        /// and is never written through SetBool, so its value is not stored with the row.
        /// </summary>
        public bool IsBalanceSent { get; set; }
        
        /// <summary>
        /// Column added by schema version 2. Users created before that step hold null there until
        /// the value is first written.
        /// </summary>
        public long LansavanIdTimestamp
        {
            get { return GetLong("lansavanIdTimestamp"); }
            set { SetLong("lansavanIdTimestamp", value); }
        }
    }
}
