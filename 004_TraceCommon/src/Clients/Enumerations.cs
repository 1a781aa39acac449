/*
 * Maps enum values to configuration strings: user flag types to flag names, and application types
 * to two-letter application codes. Any value without a mapping gives an empty string.
 */
namespace Trace.Common.Clients
{
    public static class Enumerations
    {
        /// <summary>
        /// CustomTextForFaxFromField and IsFaxFromCustomTextEnabled both return the same flag name,
        /// so they name one setting.
        /// </summary>
        public static string GetFlagNameFromEnumeration(UserFlagTypes flagType, ApplicationTypes applicationType)
        {
            switch (flagType)
            {
                case UserFlagTypes.BaseUri:
                    return "CLIENT_BASE_URI";

                case UserFlagTypes.CustomTextForFaxFromField:
                    return "TrackerFaxDialogFromSelection";

                case UserFlagTypes.IsAllowHomeModeEnabled:
                    return "ALLOWHOMEMODE";    // 2010.12.15 - Deprecated

                case UserFlagTypes.IsDemoModeEnabled:
                    // Demo mode has a flag name only for Tracker; every other application gets the
                    // same empty string as an unmapped flag.
                    return applicationType == ApplicationTypes.Tracker ? "SALESDEMO" : "";

                case UserFlagTypes.IsFaxFromCustomTextEnabled:
                    return "TrackerFaxDialogFromSelection";

                case UserFlagTypes.IsFaxValidationRequired:
                    return "VCT-IsFaxValidationRequired";

                case UserFlagTypes.IsManualFaxEntryEnabled:
                    return "VCT-IsManualFaxEntryAvailable";

                case UserFlagTypes.IsPatientIndexingRequired:
                    return "ISPATIENTINDEXINGREQUIRED";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only PixCert and TVOD have codes, "SK" and "TV"; all other application types return an
        /// empty string.
        /// </summary>
        public static string GetApplicationCodeFromEnumeration(ApplicationTypes applicationType)
        {
            switch (applicationType)
            {
                case ApplicationTypes.PixCert:
                    return "SK";

                case ApplicationTypes.TVOD:
                    return "TV";

                default:
                    return string.Empty;
            }
        }
    }
}
