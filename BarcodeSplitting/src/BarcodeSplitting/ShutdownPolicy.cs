namespace BarcodeSplitting
{
    internal static class ShutdownPolicy
    {
        /// <summary>
        /// True when the licence is a trial whose time is over.
        /// </summary>
        internal static bool IsTrialExpired()
        {
            return FeatureFlags.IsTrial && (FeatureFlags.IsExpired || FeatureFlags.RemainingTrialDays <= 0);
        }
    }
}
