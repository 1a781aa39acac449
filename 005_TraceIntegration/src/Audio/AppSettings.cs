/*
 * Loads the audio service's runtime settings from the application configuration store into public
 * properties: polling, batch size, a temporary download folder, an on/off switch, and a group of
 * Connect settings (AWS credentials and region, an SQS queue URL, a Kinesis stream name, an audio
 * drop location and a delete-after-download flag). Every value is read under
 * ApplicationConfigTypes.FAX through an ApplicationConfig bound to a newly created Server. The
 * constructor does the loading unless test mode is requested, in which case the caller fills the
 * properties directly.
 */
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;

namespace Trace.Integration.Audio
{
  public class AppSettings
  {
    private const string POLLING_FREQUENCY = "POLLING_FREQUENCY";   // polling frequency in seconds.
    private const int POLLING_FREQUENCY_DEFAULT = 120;

    private const string MAX_RECORDS_PER_POLL = "MAX_RECORDS_PER_POLL"; // max number of transactions to check for on each polling request
    private const int MAX_RECORDS_PER_POLL_DEFAULT = 20;


    private const string TEMP_DOWNLOAD_DIRECTORY = "TEMP_DOWNLOAD_DIRECTORY"; // Temporary directoy used to store audios files before being moved to the Holding directory.
    private const string TEMP_DOWNLOAD_DIRECTORY_DEFAULT = @"d:\traceaudioservice\downloads";

    private const string IS_SERVICE_ACTIVE = "IS_SERVICE_ACTIVE";     // Determines if the service should be active or inactive
    private const bool IS_SERVICE_ACTIVE_DEFAULT = false;

    private const string CONNECT_IS_ACTIVE = "CONNECT_Is_Active";     // Determines whether integration with AWS Connect tool should be active
    private const string CONNECT_AWS_ACCESSKEY = "CONNECT_AWS_AccessKey";
    private const string CONNECT_AWS_SECRETKEY = "CONNECT_AWS_SecretKey";
    private const string CONNECT_AWS_REGIONID = "CONNECT_AWS_RegionId";
    private const string CONNECT_SQS_QUEUE_URL = "CONNECT_SQS_Queue_Url";
    private const string CONNECT_KINESIS_DATASTREAM_NAME = "CONNECT_Kinesis_Datastream_Name";
    private const string CONNECT_AUDIO_FILE_DROP_LOCATION = "CONNECT_Audio_File_Drop_Location";
    private const string CONNECT_DELETE_S3_AUDIO_AFTER_DOWNLOAD = "CONNECT_Delete_S3_Audio_After_Download";

    #region Constructors

    /// <summary>
    /// In test mode LoadSettings is skipped, so the configuration store is never touched. Every
    /// property then keeps its type default (CurrentServer and strings null, numbers 0, flags
    /// false) until the caller assigns it.
    /// </summary>
    public AppSettings(bool isInTestMode = false)
    {
      if( !isInTestMode ) LoadSettings();
    }


    #endregion Constructors

    #region Properties

    public Server CurrentServer { get; set; }

    public int PollingFrequency { get; set; }

    public int MaxRecordsPerPoll { get; set; }

    public string TempDownloadDirectory { get; set; }

    public bool IsServiceActive { get; set; }

    public bool ConnectIsActive { get; set; }

    public string ConnectAwsAccessKey { get; set; }

    public string ConnectAwsSecretKey { get; set; }

    public string ConnectAwsRegionId { get; set; }

    public string ConnectSqsQueueUrl { get; set; }

    public string ConnectKinesisDatastreamName { get; set; }

    public string ConnectAudioFileDropLocation { get; set; }

    public bool ConnectIsDeleteAudioAfterDownload { get; set; }

    #endregion Properties


    #region Load App Settings

    private void LoadSettings()
    {
      // The Server is created first because ApplicationConfig is built from it, and it stays
      // exposed so callers share the same server context.
      CurrentServer = new Server();

      var config = new ApplicationConfig(CurrentServer);

      TempDownloadDirectory = config.GetSettingValue(ApplicationConfigTypes.FAX, TEMP_DOWNLOAD_DIRECTORY, TEMP_DOWNLOAD_DIRECTORY_DEFAULT);
      // The default is passed twice: as the fallback text when the setting is absent and as the
      // fallback for ToInt. For example, a missing setting yields "120", which becomes a polling
      // frequency of 120.
      PollingFrequency = config.GetSettingValue(ApplicationConfigTypes.FAX, POLLING_FREQUENCY, POLLING_FREQUENCY_DEFAULT.ToString()).ToInt(POLLING_FREQUENCY_DEFAULT);
      IsServiceActive = config.GetSettingValue(ApplicationConfigTypes.FAX, IS_SERVICE_ACTIVE, false.ToString()).ToBool(false);
      MaxRecordsPerPoll = config.GetSettingValue(ApplicationConfigTypes.FAX, MAX_RECORDS_PER_POLL, MAX_RECORDS_PER_POLL_DEFAULT.ToString()).ToInt(MAX_RECORDS_PER_POLL_DEFAULT);

      // The Connect values default to "false" or to empty strings rather than null, so a missing
      // credential, region, queue or stream reads as "" in the properties below.
      ConnectIsActive = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_IS_ACTIVE, "false").ToBool();
      ConnectAwsAccessKey = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_AWS_ACCESSKEY, string.Empty);
      ConnectAwsSecretKey = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_AWS_SECRETKEY, string.Empty);
      ConnectAwsRegionId = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_AWS_REGIONID, string.Empty);
      ConnectSqsQueueUrl = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_SQS_QUEUE_URL, string.Empty);
      ConnectKinesisDatastreamName = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_KINESIS_DATASTREAM_NAME, string.Empty);
      ConnectAudioFileDropLocation = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_AUDIO_FILE_DROP_LOCATION, string.Empty);
      ConnectIsDeleteAudioAfterDownload = config.GetSettingValue(ApplicationConfigTypes.FAX, CONNECT_DELETE_S3_AUDIO_AFTER_DOWNLOAD, "false").ToBool();
    }
    #endregion Load App Settings
  }
}
