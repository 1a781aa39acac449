/*
 * Extension predicates that sort ApplicationEnum transaction types into audio, fax and image
 * groups. Each predicate is a switch that returns true for the members it lists and false for any
 * other value.
 */
namespace LandaRen.Core
{
	public static class Enumerations
	{
        public static bool IsAudio(this ApplicationEnum transactionType)
        {
            switch (transactionType)
            {
                case ApplicationEnum.VoiceOnDemand:
                case ApplicationEnum.AutomatedCall:
                case ApplicationEnum.MonitoredCall:
                case ApplicationEnum.AllCallMonitoring:
                case ApplicationEnum.AllCallOnDemand:
                case ApplicationEnum.VoiCentral:
                case ApplicationEnum.AudioImport:
                case ApplicationEnum.AudioDischarge:
                case ApplicationEnum.AudioFaceToFace:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The three fax members listed here are also listed by IsImage, so every fax type answers
        /// true to both IsFax and IsImage.
        /// </summary>
        public static bool IsFax(this ApplicationEnum transactionType)
        {
            switch (transactionType)
            {
                case ApplicationEnum.FaxCertArchive:
                case ApplicationEnum.FaxCert:
                case ApplicationEnum.FaxCertInbound:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsImage(this ApplicationEnum transactionType)
        {
            switch (transactionType)
            {
                // Image covers documents, forms and PixCert as well as all three fax types. None
                // of the audio types appears here.
                case ApplicationEnum.Document:
                case ApplicationEnum.Forms:
                case ApplicationEnum.PixCert:
                case ApplicationEnum.FaxCert:
                case ApplicationEnum.FaxCertArchive:
                case ApplicationEnum.FaxCertInbound:
                    return true;
                default:
                    return false;
            }
        }

    }
}
