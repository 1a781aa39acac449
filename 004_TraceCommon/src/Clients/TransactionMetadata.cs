using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Trace.Common.Clients
{
    /// <summary>
    /// Transaction record that is written to and read back from JSON files; the constructor fills
    /// every list, so a fresh instance never has null collections, but an instance loaded from JSON
    /// can still hold null where the file set it to null.
    /// </summary>
    public  class TransactionMetadata
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TransactionMetadata"/> class.
        /// </summary>
        public TransactionMetadata()
        {
            // The constructor creates every list, so callers can add items right away without
            // checking for null.
            DocumentList = new List<TransactionDocument>();
            FaxFields = new Clients.Fax.FaxMetadata();
            PatientList = new List<PatientAssignment>();
            AssignmentList = new List<Trace.Common.Transactions.Models.AssignmentFavoritesDetails>();
            EmailRecipientList = new List<string>();
            // Each new instance gets its own GUID; a deserialized instance has this value
            // overwritten by the one stored in the file.
            TransactionGuid = Guid.NewGuid();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the payload source.
        /// </summary>
        /// <value>
        /// The payload source.
        /// </value>
        public string PayloadSource { get; set; }

        /// <summary>
        /// Gets or sets the type of the payload.
        /// </summary>
        /// <value>
        /// The type of the payload.
        /// </value>
        public string PayloadType { get; set; }

        /// <summary>
        /// Gets or sets the payload date.
        /// </summary>
        /// <value>
        /// The payload date.
        /// </value>
        public DateTime PayloadDate { get; set; }

        /// <summary>
        /// Gets or sets the source version.
        /// </summary>
        /// <value>
        /// The source version.
        /// </value>
        public string SourceVersion { get; set; }

        /// <summary>
        /// Gets or sets the transaction unique identifier.
        /// </summary>
        /// <value>
        /// The transaction unique identifier.
        /// </value>
        public Guid TransactionGuid { get; set; }

        /// <summary>
        /// Gets or sets the transaction date.
        /// </summary>
        /// <value>
        /// The transaction date.
        /// </value>
        public DateTime TransactionDate { get; set; }

        /// <summary>
        /// Gets or sets the tracking number.
        /// </summary>
        /// <value>
        /// The tracking number.
        /// </value>
        public int TrackingNumber { get; set; }

        /// <summary>
        /// Gets or sets the user unique identifier.
        /// </summary>
        /// <value>
        /// The user unique identifier.
        /// </value>
        public string UserID { get; set; }

        /// <summary>
        /// Gets or sets the type of the transaction.
        /// </summary>
        /// <value>
        /// The type of the transaction.
        /// </value>
        public string TransactionType { get; set; }

        /// <summary>
        /// Gets or sets the type of the transaction sub.
        /// </summary>
        /// <value>
        /// The type of the transaction sub.
        /// </value>
        public string TransactionSubType { get; set; }

        /// <summary>
        /// Gets or sets the server unique identifier.
        /// </summary>
        /// <value>
        /// The server unique identifier.
        /// </value>
        public int ServerID { get; set; }

        /// <summary>
        /// Gets or sets the document list.
        /// </summary>
        /// <value>
        /// The document list.
        /// </value>
        public List<TransactionDocument> DocumentList { get; set; }

        /// <summary>
        /// Gets or sets the fax fields.
        /// </summary>
        /// <value>
        /// The fax fields.
        /// </value>
        public Clients.Fax.FaxMetadata FaxFields { get; set; }

        /// <summary>
        /// Gets or sets the email recipient list.
        /// </summary>
        /// <value>
        /// The email recipient list.
        /// </value>
        public List<string> EmailRecipientList { get; set; }

        /// <summary>
        /// Gets or sets the patient list.
        /// </summary>
        /// <value>
        /// The patient list.
        /// </value>
        public List<PatientAssignment> PatientList { get; set; }

        /// <summary>
        /// Gets or sets the assignment list.
        /// </summary>
        /// <value>
        /// The assignment list.
        /// </value>
        public List<Trace.Common.Transactions.Models.AssignmentFavoritesDetails> AssignmentList { get; set; }

        /// <summary>
        /// Gets or sets the standard email send information.
        /// </summary>
        /// <value>
        /// The standard email send information.
        /// </value>
        public StandardEmailSendData StandardEmailSendInformation { get; set; }

        /// <summary>
        /// Gets or sets any extended data to go along with the transaction.
        /// </summary>
        /// <value>
        /// The extended data.
        /// </value>
        public object ExtendedData { get; set; }
        #endregion
        #region Method - GetTotalDocumentLength
        /// <summary>
        /// Gets the total length of the document.
        /// </summary>
        /// <returns></returns>
        public int GetTotalDocumentLength()
        {
            // Throws if DocumentList is null, which a loaded file can cause. The sum is unchecked
            // int, so totals above int.MaxValue wrap to a negative number; for example, two
            // documents of 1,500,000,000 each sum to a negative value.
            return DocumentList.Sum(e => e.Length);
        }
        #endregion
        #region Method - GetTotalDocumentAltLength
        /// <summary>
        /// Gets the total length of the document.
        /// </summary>
        /// <returns></returns>
        public int GetTotalDocumentAltLength()
        {
            // This has the same null and overflow behaviour as GetTotalDocumentLength. AltLength
            // defaults to 0 through AddDocument, so documents added without an alternate length
            // add nothing here.
            return DocumentList.Sum(e => e.AltLength);
        }
        #endregion
        #region Method - AddDocument
        /// <summary>
        /// Adds the document.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="captureType">Type of the capture.</param>
        /// <param name="documentLength">Length of the document.</param>
        /// <param name="altDocumentLength">Length of the alt document.</param>
        /// <returns></returns>
        public Guid AddDocument(string filePath, CaptureTypes captureType, int documentLength, int altDocumentLength = 0)
        {
            // Each call makes a new document ID; use the overload that takes a GUID to keep an ID
            // that already exists.
            var documentGuid = Guid.NewGuid();
            return AddDocument(filePath, documentGuid, captureType, documentLength, altDocumentLength);
        }
        #endregion
        #region Method - AddDocument
        /// <summary>
        /// Adds the document.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="documentGuid">The document unique identifier.</param>
        /// <param name="captureType">Type of the capture.</param>
        /// <param name="documentLength">Length of the document.</param>
        /// <param name="altDocumentLength">Length of the alt document.</param>
        /// <returns></returns>
        public Guid AddDocument(string filePath, Guid documentGuid, CaptureTypes captureType, int documentLength, int altDocumentLength = 0)
        {
            // The list can be null after deserialization, so it is rebuilt here before the add;
            // this lets the add succeed whether the instance was constructed or loaded.
            if (DocumentList == null)
            {
                DocumentList = new List<TransactionDocument>();
            }

            var doc = new TransactionDocument
            {
                DocumentID = documentGuid,
                FileName = filePath,
                CaptureType = captureType,
                Length = documentLength,
                AltLength = altDocumentLength
            };

            // Duplicates are not checked, so adding the same GUID or path twice produces two
            // entries, and both count toward the length totals.
            DocumentList.Add(doc);
            return doc.DocumentID;
        }
        #endregion

        #region Method - LoadFromFile
        /// <summary>
        /// Null values in the JSON and JSON members with no matching property are skipped; with
        /// these settings, files that hold extra or missing fields still load.
        /// </summary>
        private static readonly JsonSerializerSettings JsonConvertSettings = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore,
            MissingMemberHandling = MissingMemberHandling.Ignore
        };

        /// <summary>
        /// Loads the specified file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static TransactionMetadata LoadFromFile(string filePath)
        {
            // Any failure, such as a missing file, a file held by another process, or bad JSON, is
            // logged and reported as a null return; callers must check for null.
            try
            {
                using (var file = new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read)))
                {
                    return JsonConvert.DeserializeObject<TransactionMetadata>(file.ReadToEnd(), JsonConvertSettings);
                }
            }
            catch (Exception ex)
            {
                // Only the file name, not the full path, goes into the log.
                LandaRen.Core.Utilities.Log.LogException(LandaRen.Core.ApplicationEnum.ArcSendClient, "TransactionMetadata.LoadFromFile", "File Name: " + Path.GetFileName(filePath), ex);
                return null;
            }
        }
        #endregion
        #region Method - WriteToFile
        /// <summary>
        /// Writes to file.
        /// </summary>
        /// <param name="transactionMetadata">The transaction metadata.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="overwriteExisting">if set to <c>true</c> [overwrite existing].</param>
        /// <exception cref="System.InvalidOperationException">File already exists.</exception>
        public static void WriteToFile(TransactionMetadata transactionMetadata, string filePath, bool overwriteExisting = true)
        {
            // Deleting and then recreating the file means a failure partway through the write
            // leaves no file, or only part of one, rather than the old contents.
            if (File.Exists(filePath))
            {
                if (overwriteExisting)
                {
                    File.Delete(filePath);
                }
                else
                {
                    // With overwriteExisting false, an existing file makes this throw rather than
                    // return, and the file is left unchanged.
                    throw new InvalidOperationException("File already exists.");
                }
            }

            using (var file = new StreamWriter(filePath))
            {
                // These are default serializer settings, so null properties are written out;
                // LoadFromFile skips them again on the way back.
                file.Write(JsonConvert.SerializeObject(transactionMetadata, Formatting.Indented));
                file.Flush();
            }
        }
        #endregion
    }
}
