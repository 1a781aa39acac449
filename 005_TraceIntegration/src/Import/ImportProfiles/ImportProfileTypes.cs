/*
 * Kinds of import profile; an unset value reads as Default.
 */
namespace Trace.Integration.Import.ImportProfiles
{
    #region enums

    public enum ImportProfileTypes
    {
        Default,
        Raw,
        Transcription,
        Custom,
        UserScan,
        GenericBulk
    }
    
    #endregion
}
