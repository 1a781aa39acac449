using System.Text;
using Trace.Common.Media;
using LandaRen.Core;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using Trace.Integration.Lib.Api.Models;
using Trace.Common.Transactions;
using Trace.Integration.Export.Transactions.DataAccess;

namespace Trace.Integration.Lib.Api.Media
{
    public class MediaService
    {
        MediaManager _mediaManager { get; set; }

        Server _server { get; set; }
        TransactionsDataAccess _transDataAccess { get; set; }

        public MediaService(MediaManager manager, TransactionsDataAccess transDataAccess, Server server)
        {
            _mediaManager = manager;
            _server = server;
            _transDataAccess = transDataAccess;
        }

        /// <summary>
        /// retrieves a transaction associated with the patient and track number
        /// </summary>
        /// <param name="trackNo"></param>
        /// <param name="patientNo"></param>
        /// <returns></returns>
        public Item GetTransactionItem(int trackNo, int patientNo)
        {
            // Audio transactions return the whole file. Other transactions return only the pages
            // belonging to the patient.
            MediaItem item = GetMediaItemForTransactionInfo(trackNo, patientNo);
            Item rtnItem = new Item()
            {
                Data = item?.Data,
                FileName = item?.FileNameWithExtension,
                IsError = item == null ? true : false
            };
            return rtnItem;
        }

        /// <summary>
        /// retrieves a transaction
        /// </summary>
        /// <param name="trackNo"></param>
        /// <returns></returns>
        public Item GetTransactionItem(int trackNo)
        {
            MediaItem item = _mediaManager.GetTransactionFile(trackNo);
            Item rtnItem = new Item()
            {
                Data = item?.Data,
                FileName = item?.FileNameWithExtension,
                IsError = item == null ? true : false
            };
            return rtnItem;
        }

        /// <summary>
        /// checks if the image has changed rotations
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <returns></returns>
        public bool IsRotationActionComplete(int trackingNumber)
        {
            return _transDataAccess.IsRotationActionComplete(trackingNumber);
        }

        /// <summary>
        /// retrieves the voice detection data to generate waveform
        /// </summary>
        /// <param name="trackNo"></param>
        /// <returns></returns>
        public (bool, string) RetrieveAudioWaveform(int trackNo)
        {
            bool foundFile = false;
            string voiceDetectionFileContents;
            // Waveform data is stored as a file with the extension "waveform", written and read as
            // ASCII. Any non-ASCII characters become '?'.
            MediaItem mediaItem = _mediaManager.GetTransactionFileWithExtension(trackNo, "waveform", null, false);

            if (mediaItem == null)
            {
                // The boolean is false when the file is missing, and the content is then empty.
                return (foundFile, string.Empty);
            }

            foundFile = true;
            voiceDetectionFileContents = Encoding.ASCII.GetString(mediaItem.Data);

            return (foundFile, voiceDetectionFileContents);
        }

        /// <summary>
        /// Rotates an image
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="trackingNumber"></param>
        /// <param name="degrees"></param>
        public void RotateImage(string userId, int trackingNumber, int degrees)
        {
            _transDataAccess.RotateImage(userId, trackingNumber, degrees);
        }

        /// <summary>
        /// updates the voice detection file content
        /// </summary>
        /// <param name="trackingNumber"></param>
        /// <param name="fileStringContents"></param>
        public void SaveAudioWaveform(int trackingNumber, string fileStringContents)
        {
            // Uses the same ASCII encoding as RetrieveAudioWaveform, so content written here reads
            // back unchanged as long as it is pure ASCII.
            _mediaManager.WriteTransactionFile(Encoding.ASCII.GetBytes(fileStringContents), trackingNumber, "waveform");
        }

        /// <summary>
        /// Validates a transaction index info object
        /// </summary>
        /// <param name="transactionInfo"></param>
        /// <returns></returns>
        public bool ValidateTransactionIndexInfo(TransactionIndexInformation transactionInfo)
        {
            return true;
        }

        public bool ValidateTransactionInfo(TransactionCreationInformation transactionInfo)
        {
            return true;
        }

        /// <summary>
        /// Creates a new transaction in the Trace Media directory, and in the Trace DB
        /// </summary>
        /// <param name="transInfo"></param>
        /// <returns></returns>
        public int CreateTransaction(TransactionCreationInformation transInfo)
        {
            // The tracking number is reserved first and the database row is written before the
            // file.
            int transactionNumber = Transaction.GetTrackingNumber("trace_api", _server.AldavoDb);

            // Save transaction
            _transDataAccess.CreateTransaction(transactionNumber, transInfo, _server.ServerID);

            // Save file
            if (_mediaManager.WriteTransactionFile(transInfo.FileData, transactionNumber, transInfo.FileExtension) == null)
            {
                Log.LogDetail(ApplicationEnum.ExportEngine, "DocumentTransaction.ProcessImportedFile", "Failed to save file to transaction folder.", transactionNumber, System.Diagnostics.TraceEventType.Error);
                // A failed file write returns 0 but leaves the database row created above in
                // place.
                return 0;
            }
            return transactionNumber;
        }

        /// <summary>
        /// Get's a media item from the media manager for trnasaction info
        /// </summary>
        /// <param name="trackNo"></param>
        /// <param name="patientNo"></param>
        /// <returns></returns>
        private MediaItem GetMediaItemForTransactionInfo(int trackNo, int patientNo)
        {
            // GetTransactionInfo is expected to return a non-null object; if it returns null, this
            // line throws.
            if (_transDataAccess.GetTransactionInfo(trackNo).IsAudio)
            {
                return _mediaManager.GetTransactionFile(trackNo);
            }
            else
            {
                string patPages = _transDataAccess.GetPatientPages(trackNo, patientNo);
                return _mediaManager.GetTransactionFile(trackNo, patPages);
            }
        }
    }
}
