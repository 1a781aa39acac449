/*
 * Describes one import job loaded from an XML metadata file. Parse resets the three lists, records
 * the server and file path, then calls DoParse. DoParse copies the first ImageFile,
 * TransactionDate, RelatedTrackingNumber, Hospital and Assignment elements into properties, and
 * adds every notification recipient, destination (with an optional coversheet) and patient (with
 * its additional data fields) to the lists. Parse turns any exception into a false result with
 * LastException set. When unset, transaction type, subtype, application code and status read back
 * fixed codes. Subclasses supply SetProfileID and may override DoParse, the defaults and
 * UsesMetadataFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Trace.Common.Transactions.Faxes;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Import.BaseClasses
{
  public abstract class ImportFileInfo
  {
    /// <summary>
    /// These are the attribute names looked up on the metadata elements. LINQ to XML matches names
    /// case-sensitively, so "UserId" would not be found.
    /// </summary>
    const string ATTRIBUTE_USERID = "userid";
    const string ATTRIBUTE_TEAMID = "teamid";
    const string ATTRIBUTE_NAME = "name";
    const string ATTRIBUTE_ID = "id";
    const string ATTRIBUTE_VALUE = "value";
    const string ATTRIBUTE_FACILITY = "facility";
    const string ATTRIBUTE_SITEID = "siteid";
    const string ATTRIBUTE_TYPE = "type";
    const string ATTRIBUTE_NUMBER = "number";

    const string ATTRIBUTE_MRN = "mrn";
    const string ATTRIBUTE_ACCOUNT = "account";
    const string ATTRIBUTE_FIRSTNAME = "firstname";
    const string ATTRIBUTE_LASTNAME = "lastname";
    const string ATTRIBUTE_DOB = "dob";

    /// <summary>
    /// The coversheet reads "to" and "from" into its recipient and sender fields.
    /// </summary>
    const string ATTRIBUTE_RECIPIENT = "to";
    const string ATTRIBUTE_TOLOCATION = "tolocation";
    const string ATTRIBUTE_SENDER = "from";
    const string ATTRIBUTE_SUBJECT = "subject";
    const string ATTRIBUTE_COMPANY = "company";
    const string ATTRIBUTE_MESSAGE = "message";
    const string ATTRIBUTE_DURATION = "duration";


    private readonly string imageFilePath = string.Empty;

    private string infoFilePath = string.Empty;
    private string subTransactionType = string.Empty;
    private string traceApplicationCode = string.Empty;
    private string transactionStatus = string.Empty;
    private string transactionType = string.Empty;

    #region Constructors

    /// <summary>
    /// The lists are created here so a freshly constructed instance never exposes null lists, even
    /// before Parse runs.
    /// </summary>
    protected ImportFileInfo()
    {
      DestinationList = new List<ImportDestination>();
      NotificationList = new List<ImportNotificationRecipient>();
      PatientList = new List<ImportPatient>();

      SetProfileID();
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Called from the base constructor. An override therefore runs after the derived class's field
    /// initializers but before its constructor body, so it cannot rely on anything that body sets.
    /// </summary>
    internal abstract void SetProfileID();

    public Guid ProfileID { get; set; }

    public string ProfileName { get; set; }

    public string ProfileDescription { get; set; }

    public Server CurrentServer { get; set; }
    public string InfoFilePath
    {
      get
      {
        return infoFilePath;
      }
      set
      {
        // InfoFileName is derived on every set so the two stay in step. For example, "in\job1.xml"
        // gives "job1.xml", and null or "" gives "".
        infoFilePath = value;
        InfoFileName = !string.IsNullOrEmpty(infoFilePath) ? Path.GetFileName(infoFilePath) : string.Empty;
      }
    }

    public string InfoFileName { get; private set; } = string.Empty;

    public string ImageFileName { get; private set; } = string.Empty;

    public ImportImageFileTypes ImageFileType { get; private set; }

    protected void SetImageFilePath(string filePath)
    {
      // filePath must not be null, because Trim is called on it before any check.
      var filePathTrimmed = filePath.Trim();

      if( string.IsNullOrWhiteSpace(filePathTrimmed) )
      {
        // A blank or whitespace-only path is marked NotSupported and clears the file name instead
        // of throwing.
        ImageFileType = ImportImageFileTypes.NotSupported;
        ImageFileName = string.Empty;
        return;
      }

      ImageFileName = Path.GetFileName(filePathTrimmed);

      var ext = string.IsNullOrWhiteSpace(filePathTrimmed) ? string.Empty : Path.GetExtension(filePathTrimmed).ToUpper();

      // The extension was upper-cased, so ".pdf" and ".PDF" both map to PDF. Any extension not
      // listed, or no extension at all, falls to AV; "clip.wav", for instance, becomes AV.
      switch( ext )
      {
        case ".PDF":
          ImageFileType = ImportImageFileTypes.PDF;
          break;
        case ".TIF":
          ImageFileType = ImportImageFileTypes.TIFF;
          break;
        case ".CCA":
          ImageFileType = ImportImageFileTypes.CCA;
          break;
        default:
          ImageFileType = ImportImageFileTypes.AV;
          break;
      }
    }

    public string SiteID { get; set; }

    public string SiteName { get; set; }

    public string AssignmentUserID { get; set; }

    public string AssignmentTeamID { get; set; }

    // Audio file source ID.
    public string AudioSourceID { get; set; }

    // Audio file source alternate ID.
    public string AudioSourceAltID { get; set; }

    // Audio duration
    public int RecordingDuration { get; set; }

    // Date when audio was captured or recorded
    public DateTime RecordingDate { get; set; }

    public virtual bool UsesMetadataFile => true;

    public DateTime TransactionDate { get; set; }

    public virtual string TransactionType
    {
      get
      {
        // A null, empty or whitespace-only backing value reads back as the default, so assigning
        // "" or " " restores "DOC" rather than storing a blank type.
        if( !string.IsNullOrWhiteSpace(transactionType) ) return transactionType;

        return "DOC";         // using "DOC" as default value assumes that if there is no metadata (no pre-defined profile), then the imported file is an image, document, or audio file.
                              // This assumes that the type is 'DOC' for image or document files, or 'AV' for audio files.
      }

      set => transactionType = value;
    }

    public virtual string TransactionSubType
    {
      get
      {
        // Same fallback rule as TransactionType: blank values read back as "IMP", and the
        // application code and status below fall back to "DX" and "Complete".
        if( !string.IsNullOrWhiteSpace(subTransactionType) ) return subTransactionType;

        return "IMP";
      }

      set => subTransactionType = value;
    }

    public virtual string TraceApplicationCode
    {
      get
      {
        if( !string.IsNullOrWhiteSpace(traceApplicationCode) ) return traceApplicationCode;

        return "DX";
      }

      set => traceApplicationCode = value;
    }

    public virtual string TransactionStatus
    {
      get
      {
        if( !string.IsNullOrWhiteSpace(transactionStatus) ) return transactionStatus;

        return "Complete";
      }

      set => transactionStatus = value;
    }

    /// <summary>
    /// Related Tracking Number
    /// </summary>
    public virtual int RelatedTrackingNumber { get; set; }

    /// <summary>
    /// Parse replaces these list objects instead of clearing them, so a reference taken before a
    /// later Parse call keeps the old entries.
    /// </summary>
    public List<ImportDestination> DestinationList { get; set; }

    public List<ImportNotificationRecipient> NotificationList { get; set; }

    public List<ImportPatient> PatientList { get; set; }

    public Exception LastException { get; set; }

    #endregion Properties

    #region Methods

    public bool Parse(string metadataFilePath, Server currentServer)
    {
      try
      {
        // Fresh lists stop a reused instance from gathering entries from an earlier file. Scalar
        // properties such as SiteID or ImageFileName are not reset, so they keep earlier values
        // when the new file lacks the element.
        DestinationList = new List<ImportDestination>();
        NotificationList = new List<ImportNotificationRecipient>();
        PatientList = new List<ImportPatient>();

        CurrentServer = currentServer;
        // The path and name are set before parsing, so they are available for reporting even when
        // DoParse throws.
        InfoFilePath = metadataFilePath;

        DoParse(metadataFilePath);
        return true;
      }
      catch( Exception ex )
      {
        // A missing file, malformed XML or a missing image name all end up here. LastException is
        // only assigned, never cleared, so after a success it may still hold an earlier failure.
        LastException = ex;
        return false;
      }
    }

    /// <summary>
    /// Method opens and loads the metadata XML file contetnts into corresponding memory structures.
    /// </summary>
    /// <param name="metadataFilePath"></param>
    internal virtual void DoParse(string metadataFilePath)
    {
      var metadataDocument = XDocument.Load(metadataFilePath);
      // Only the first ImageFile element is used. If the element is absent, ImageFileName keeps
      // its current value. If it is present without a usable name, an exception is thrown, which
      // Parse reports as false.
      var imageFileElements = metadataDocument.Root.Elements("ImageFile").Select(code => code).ToList();

      if( imageFileElements.Any() )
      {
        var imageFilename = imageFileElements.ElementAt(0).Attribute(ATTRIBUTE_NAME) == null ? string.Empty : imageFileElements.ElementAt(0).Attribute(ATTRIBUTE_NAME)?.Value;
        if( string.IsNullOrWhiteSpace(imageFilename) )
        {
          throw new InvalidOperationException("No image file name found in metadata file.");
        }

        // GetFileName drops any directory part, so "scans\a.pdf" is stored as "a.pdf".
        ImageFileName = Path.GetFileName(imageFilename);
      }


      var transDateElements = metadataDocument.Root.Elements("TransactionDate").Select(code => code).ToList();
      if( transDateElements.Any() )
      {
        // One parsed value sets both TransactionDate and RecordingDate. If TryParse fails (parsing
        // uses the current culture), both dates keep their previous values.
        if( DateTime.TryParse(transDateElements.ElementAt(0).Attribute(ATTRIBUTE_VALUE) == null ? string.Empty : transDateElements.ElementAt(0).Attribute(ATTRIBUTE_VALUE)?.Value,
           out DateTime transactionDate) )
        {
          TransactionDate = transactionDate;
          RecordingDate = transactionDate;
        }

        // The duration comes from the same TransactionDate element. A missing attribute passes ""
        // to ToInt with the fallback 0.
        var durationItem = transDateElements.ElementAt(0).Attribute(ATTRIBUTE_DURATION) == null ? string.Empty : transDateElements.ElementAt(0).Attribute(ATTRIBUTE_DURATION)?.Value;
        RecordingDuration = durationItem.ToInt(0);
      }


      var transElements = metadataDocument.Root.Elements("RelatedTrackingNumber").Select(code => code).ToList();
      if( transElements.Any() )
      {
        // A missing value attribute yields 0. Otherwise the text goes through ToInt with the
        // fallback 0.
        RelatedTrackingNumber = transElements.ElementAt(0).Attribute(ATTRIBUTE_VALUE) == null ? 0 : transElements.ElementAt(0).Attribute(ATTRIBUTE_VALUE).Value.ToInt(0);
      }


      var hospitalElements = metadataDocument.Root.Elements("Hospital").Select(code => code).ToList();
      if( hospitalElements.Any() )
      {
        // The facility attribute fills SiteName and siteid fills SiteID. Each falls back to ""
        // when absent.
        SiteName = hospitalElements.ElementAt(0).Attribute(ATTRIBUTE_FACILITY) == null ? string.Empty : hospitalElements.ElementAt(0).Attribute(ATTRIBUTE_FACILITY)?.Value;
        SiteID = hospitalElements.ElementAt(0).Attribute(ATTRIBUTE_SITEID) == null ? string.Empty : hospitalElements.ElementAt(0).Attribute(ATTRIBUTE_SITEID)?.Value;
      }


      var assignmentElements = metadataDocument.Root.Elements("Assignment").Select(code => code).ToList();
      if( assignmentElements.Any() )
      {
        AssignmentUserID = assignmentElements.ElementAt(0).Attribute(ATTRIBUTE_USERID) == null ? string.Empty : assignmentElements.ElementAt(0).Attribute(ATTRIBUTE_USERID)?.Value;
        AssignmentTeamID = assignmentElements.ElementAt(0).Attribute(ATTRIBUTE_TEAMID) == null ? string.Empty : assignmentElements.ElementAt(0).Attribute(ATTRIBUTE_TEAMID)?.Value;
      }


      // Recipients are read only from Notifications/Recipient, so Recipient elements placed
      // directly under the root are ignored.
      var recipientElements = metadataDocument.Root.Elements("Notifications").Elements("Recipient").Select(code => code).ToList();
      if( recipientElements.Any() )
      {
        foreach( var itm in recipientElements )
        {
          var dest = new ImportNotificationRecipient()
          {
            NotificationRecipientType = itm.Attribute(ATTRIBUTE_TYPE)?.Value == "user" ? ImportNotificationRecipientTypes.User : ImportNotificationRecipientTypes.TraceTeam,
            NotificationRecipientID = itm.Attribute(ATTRIBUTE_ID)?.Value
          };

          NotificationList.Add(dest);
        }
      }


      var destinationElements = metadataDocument.Root.Elements("Destinations").Elements("Destination").Select(code => code).ToList();

      if( destinationElements.Any() )
      {
        foreach( var itmElement in destinationElements )
        {
          var dest = new ImportDestination
          {
            Destination = itmElement.Attribute(ATTRIBUTE_NUMBER) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_NUMBER)?.Value
          };

          // Here the type is upper-cased before comparison, so "email" or "Email" gives Email.
          // Anything else, including a missing type, gives Fax.
          if( (itmElement.Attribute(ATTRIBUTE_TYPE) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_TYPE)?.Value).ToUpper() == "EMAIL" )
          {
            dest.DestinationType = ImportDestinationTypes.Email;
          }
          else
          {
            dest.DestinationType = ImportDestinationTypes.Fax;
          }

          // The destination is added before its coversheet is attached. Because the list holds the
          // same object, the coversheet assigned below is still visible through DestinationList.
          DestinationList.Add(dest);

          // Only the first Coversheet under each destination is used. Its presence alone sets
          // IsCoversheetSelected, and attributes it lacks become "".
          var coversheetElements = itmElement.Elements("Coversheet").Select(code => code).ToList();

          if( coversheetElements.Any() )
          {
            var coverSheetElement = coversheetElements.FirstOrDefault();

            if( coverSheetElement != null )
            {

              dest.Coversheet = new FaxCoverSheet
              {
                IsCoversheetSelected = true,
                FaxDestination = coverSheetElement.Attribute(ATTRIBUTE_RECIPIENT) == null ? string.Empty : coverSheetElement.Attribute(ATTRIBUTE_RECIPIENT)?.Value,
                ToLocation = coverSheetElement.Attribute(ATTRIBUTE_TOLOCATION) == null ? string.Empty : coverSheetElement.Attribute(ATTRIBUTE_TOLOCATION)?.Value,
                FaxSender = coverSheetElement.Attribute(ATTRIBUTE_SENDER) == null ? string.Empty : coverSheetElement.Attribute(ATTRIBUTE_SENDER)?.Value,
                Subject = coverSheetElement.Attribute(ATTRIBUTE_SUBJECT) == null ? string.Empty : coverSheetElement.Attribute(ATTRIBUTE_SUBJECT)?.Value,
                Company = coverSheetElement.Attribute(ATTRIBUTE_COMPANY) == null ? string.Empty : coverSheetElement.Attribute(ATTRIBUTE_COMPANY)?.Value,
                Notes = coverSheetElement.Attribute(ATTRIBUTE_MESSAGE) == null ? string.Empty : coverSheetElement.Attribute(ATTRIBUTE_MESSAGE)?.Value
              };
            }
          }
        }
      }


      var patientElements = metadataDocument.Root.Elements("PatientData").Elements("Patient").Select(code => code).ToList();

      if( patientElements.Any() )
      {
        foreach( var itmElement in patientElements )
        {
          var pat = new ImportPatient
          {
            AccountNumber = itmElement.Attribute(ATTRIBUTE_ACCOUNT) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_ACCOUNT)?.Value
          };

          // A missing or unparsable dob leaves DOB at whatever ImportPatient starts with.
          if( DateTime.TryParse(itmElement.Attribute(ATTRIBUTE_DOB) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_DOB)?.Value, out DateTime parsedDOB) )
          {
            pat.DOB = parsedDOB;
          }

          pat.FirstName = itmElement.Attribute(ATTRIBUTE_FIRSTNAME) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_FIRSTNAME)?.Value;
          pat.LastName = itmElement.Attribute(ATTRIBUTE_LASTNAME) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_LASTNAME)?.Value;
          pat.MedicalRecordNumber = itmElement.Attribute(ATTRIBUTE_MRN) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_MRN)?.Value;
          // The generic id attribute becomes PrimaryPatientID. The mrn attribute is stored
          // separately as the medical record number.
          pat.PrimaryPatientID = itmElement.Attribute(ATTRIBUTE_ID) == null ? string.Empty : itmElement.Attribute(ATTRIBUTE_ID)?.Value;

          var additionalDataElements = itmElement.Elements("AdditionalData").Elements("Data").Select(code => code).ToList();
          if( additionalDataElements.Any() )
          {
            foreach( var itm in additionalDataElements )
            {
              // A missing or non-numeric id goes through the 0 fallback. The name and value
              // attributes fall back to "".
              var field = new ImportPatientField
              {
                FieldID = itm.Attribute(ATTRIBUTE_ID) == null ? 0 : itm.Attribute(ATTRIBUTE_ID).Value.ToInt(0),
                FieldName = itm.Attribute(ATTRIBUTE_NAME) == null ? string.Empty : itm.Attribute(ATTRIBUTE_NAME)?.Value,
                FieldValue = itm.Attribute(ATTRIBUTE_VALUE) == null ? string.Empty : itm.Attribute(ATTRIBUTE_VALUE)?.Value
              };

              // Fields are appended to the FieldList that ImportPatient provides, in document
              // order.
              pat.FieldList.Add(field);
            }
          }

          PatientList.Add(pat);
        }
      }
    }

    #endregion Methods
  }
}
