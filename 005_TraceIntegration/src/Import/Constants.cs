/*
 * Holds the import code's fixed transaction codes and numbered server identifiers. Because each
 * member is const, its value is copied into every assembly that uses it at compile time, so
 * changing a value needs those callers rebuilt.
 */
namespace Trace.Integration.Import
{
    public static class Constants
    {
        #region constants

        public const string TRANSACTION_DOC = "DOC";
        public const string TRANSACTION_IMP = "IMP";
        /// <summary>
        /// The value is not the wording of the name, so any string match must use the value as
        /// written.
        /// </summary>
        public const string TRANSACTION_IMPORT_ACCOUNT = "IMPORT_IMG";
        public const string METADATA_NAMESPACE = "METADATA_NAMESPACE";
    	/// <summary>
    	/// Each server identifier's name carries its own number, so name and value can be checked
    	/// against each other at a glance.
    	/// </summary>
    	public const int SERVER_ID_5_TORRARIO_REGIONAL = 5;
    	public const int SERVER_ID_89_TENET_FENBEDEX_WELVILIA = 89;
        public const int SERVER_ID_102_WESTERN_BAPTIST = 102;
        public const int SERVER_ID_170_BAPTIST_REGIONAL = 170;
        public const int SERVER_ID_276_BAPTIST_HEALTHCARE_SYSTEM = 276;
        public const int SERVER_ID_414_CENTRAL_BAPTIST = 414;
        public const int SERVER_ID_371_SANDBOX = 371;
        public const int SERVER_ID_404_TRACEALPHA = 404;
        public const int SERVER_ID_411_BRAVEREN_LINDA = 411;
        public const int SERVER_ID_340_LORMELOR_REGIONAL = 340;
        public const int SERVER_ID_413_FENTEFEN = 413;
        public const int SERVER_ID_378_UMC_EVTANEX = 378;
        public const int SERVER_ID_166_PELNOTRO = 166;
        public const int SERVER_ID_467_PINNACLE = 467;
        public const int SERVER_ID_495_DRATEVIK = 495;
        public const int SERVER_ID_465_TRACECORP = 465;
        public const int SERVER_ID_31_JACKSON_SOLNOLOR = 31;
        public const int SERVER_ID_540_RESOLUTE = 540;
        public const int SERVER_ID_210_ETCH = 210;
        public const int SERVER_ID_586_ADVENT = 586;
        public const int SERVER_ID_585_ADVENTTEST = 585;
        public const int SERVER_ID_609_ADVENTTEST = 609;
        public const int SERVER_ID_630_ADVENT = 630;
        public const int SERVER_ID_168_QUARANIA = 168;
        #endregion
    }
}
