using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LandaRen.Core;
using LandaRen.Core.Communication;
using LandaRen.Core.Imaging;
using LandaRen.Core.Servers;
using LandaRen.Core.Utilities;
using Trace.Common.Transactions.DataAccess;

namespace Trace.Common.Media
{
    /// <summary>
    /// Reads, writes and deletes transaction files. When MediaBasePath exists on this machine the
    /// local disk is used. Otherwise the files are reached over FTP, and reads are cached in
    /// LocalCacheFilesDirectory.
    /// </summary>
    public class MediaManager
    {
        private const string CACHE_FILES_DIRECTORY = "LOCAL_CACHE_FILES_DIRECTORY";

        private Server CurrentServer { get; }

        private string LocalCacheFilesDirectory { get; }

        private string _mediaBasePath;
        /// <summary>
        /// A null or empty base path is looked up again on every read, which means a database call
        /// each time.
        /// </summary>
        public string MediaBasePath
        {
            get
            {
                if (!String.IsNullOrEmpty(_mediaBasePath))
                {
                    return _mediaBasePath;
                }

                return GetMediaBasePath();
            }
        }
        
        /// <summary>
        /// Constructor for media manager with a local cache file directory.
        /// If the directory is specified then cache files will be stored in that directory.
        /// If the directory is not specified, the app config settings will be checked.
        /// If no app config setting is found, cache files will not be stored.
        /// </summary>
        /// <param name="currentServer">Server instance for this service</param>
        /// <param name="localCacheFilesDirectory">Local cache files directory.</param>
        public MediaManager(Server currentServer, string localCacheFilesDirectory = null)
        {
            CurrentServer = currentServer;
            // An explicit argument wins over the app setting. When both are missing the directory
            // stays null and remote files are not cached.
            LocalCacheFilesDirectory = localCacheFilesDirectory ?? ConfigurationManager.AppSettings[CACHE_FILES_DIRECTORY];
        }

        /// <summary>
        /// This method gets a media item for the specified transaction, if one exists.  If no file exists, this method returns null.
        /// </summary>
        /// <param name="trackingNumber">The id of the transaction for which to get files.</param>
        /// <param name="bypassCache">If true, caching will be bypassed for this call</param>
        /// <param name="pages">Optional: comma seperated page numbers the user would like.</param>
        /// <returns>The media item, if any. If no file is found, null is returned.</returns>
        public MediaItem GetTransactionFile(int trackingNumber, string pages = null, bool bypassCache = false)
        {

            MediaItem result = null;

            try
            {
                //The logic for handling with cache might look weird--that's because cache is an optimization and not a requirement.

                var localDiskExists = Directory.Exists(MediaBasePath);

                //for local disk, don't use cache
                if (localDiskExists)
                {
                    // The local branch returns before RemovePagesIfNeeded runs, so pages is
                    // ignored for local files.
                    result = GetMediaItemFromLocalPath(trackingNumber);
                    return result;
                }


                //No local files!  Check cache if allowed.
                if (!bypassCache)
                {
                    var cachedItem = CacheManager.Instance.GetItem(trackingNumber, CurrentServer.ServerID);

                    //we have a valid cache item, so use it
                    if (cachedItem != null)
                    {

                        //just get the id, we'll figure out the name with the result
                        var fileNameWithOutExtension = Path.GetFileNameWithoutExtension(cachedItem.OriginalFileName);
                        // The name comes from the cache record, but the bytes come from the
                        // GUID-named cached copy.
                        var extension = NormalizeExtension(Path.GetExtension(cachedItem.OriginalFileName));

                        result = new MediaItem
                        {
                            FileNameWithoutExtension = fileNameWithOutExtension,
                            Extension = extension,
                            Data = File.ReadAllBytes(cachedItem.GetFilePath()),
                        };
                         // A cache hit also skips RemovePagesIfNeeded, so every page is returned.
                         return result;
                    }
                    //else, not a valid image (or cached image doesn't exist), just carry on. In the case below, we'll want to update the cache
                    
                }
  
      
                //No local files, No cached file, so check remote server
                result = GetMediaItemFromRemotePath(trackingNumber);

                if (result == null)//remote check failed as well, so return null
                {
                    return null;
                }

                //cache file, if allowed; the cache row counts audio files or pdf and tif pages, so no other type is cached
                if (!bypassCache && LocalCacheFilesDirectory != null && (result.IsAudio || result.IsImage))
                {
                    // A GUID name avoids collisions between concurrent or repeated cache writes
                    // for the same transaction.
                    var cachedFileName = Guid.NewGuid().ToString("N") + "." + result.Extension;

                    //save file in cache directory so we don't have to go do remote server again
                    File.WriteAllBytes(Path.Combine(LocalCacheFilesDirectory, cachedFileName), result.Data);

                    //save to database so we know to delete the file afterward
                    var item = new CacheItem
                    {
                        DateAdded = DateTime.Now,
                        TrackingNumber = trackingNumber,
                        FilePath = LocalCacheFilesDirectory,
                        ServerID = CurrentServer.ServerID,
                        IsDeletable = false,
                        OriginalFileName = result.FileNameWithExtension,//return the original file name, client could be depending on it.
                        CachedFileName = cachedFileName,
                        CachedAudioFileNames = cachedFileName,//careful, audio files split across multiple files are like pipe delimited.
                        AudioFileCount = result.IsAudio ? 1 : result.PageCount,
                        MediaType = result.MediaType
                    };
                    CacheManager.Instance.AddCacheItem(item);
                }

                //optionally remove pages for pdf files
                RemovePagesIfNeeded(result, pages);
                return result;//returns what we downloaded from the remote server, whether the cache is on or not doesn't affect this


            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI, 
                    "MediaManager.GetTransactionFile", 
                    "An unexpected error occurred in MediaManager. See details.", 
                    trackingNumber, 
                    ex);
                return null;
            }
        }

        /// <summary>
        /// This method gets a media item for the specified transaction, if one exists.  If no file exists, this method returns null.
        /// </summary>
        /// <param name="trackingNumber">The id of the transaction for which to get files.</param>
        /// <param name="extension">The extension of the files.</param>
        /// <param name="bypassCache">If true, caching will be bypassed for this call</param>
        /// <param name="pages">Optional: comma-delimited page numbers user would like.</param>
        /// <returns>The media item, if any. If no file is found, null is returned.</returns>
        public MediaItem GetTransactionFileWithExtension(int trackingNumber, string extension, string pages = null,bool bypassCache = false)
        {

            MediaItem result = null;

            try
            {
                //The logic for handling with cache might look weird--that's because cache is an optimization and not a requirement.

                var localDiskExists = Directory.Exists(MediaBasePath);
                var normalizedExtension = NormalizeExtension(extension);

                //for local disk, don't use cache
                if (localDiskExists)
                {
                    result = GetMediaItemFromLocalPath(trackingNumber,normalizedExtension);
                    return result;
                }

                //No local files!  Check cache if allowed.
                if (!bypassCache)
                {

                    var cachedItem = CacheManager.Instance.GetItem(trackingNumber, CurrentServer.ServerID);

                    //we have a valid cache item, so use it
                    if (cachedItem != null)
                    {

                        //just get the id, we'll figure out the name with the result
                        var fileNameWithOutExtension = Path.GetFileNameWithoutExtension(cachedItem.OriginalFileName);
                        var cachedFileExtension = NormalizeExtension(Path.GetExtension(cachedItem.OriginalFileName));
   
                        //make sure it's the correct extension
                        if (cachedFileExtension == normalizedExtension)
                        {

                            result = new MediaItem
                            {
                                FileNameWithoutExtension = fileNameWithOutExtension,
                                Extension = extension,//we want to return EXACTLY what user wanted, without the '.' or nothing--in case they depend on laziness.
                                Data = File.ReadAllBytes(cachedItem.GetFilePath()),
                            };
                         return result;
                        }
                        
                        //else, our cached file doesn't match the requested extension, load / cache a new file
                        bypassCache = true;

                    }
                }

                //No local files, No cached file, so check remote server
                result = GetMediaItemFromRemotePath(trackingNumber, normalizedExtension);

                //remote check failed as well, so return null
                if (result == null)
                {
                    return null;
                }

                //cache file, if allowed; the cache row counts audio files or pdf and tif pages, so no other type is cached
                if (!bypassCache && LocalCacheFilesDirectory != null && (result.IsAudio || result.IsImage))
                {

                    var cachedFileName = Guid.NewGuid().ToString("N") + "." + result.Extension;

                    //save file in cache directory so we don't have to go do remote server again
                    File.WriteAllBytes(Path.Combine(LocalCacheFilesDirectory, cachedFileName), result.Data);

                    //save to database so we know to delete the file afterward
                    var item = new CacheItem
                    {
                        DateAdded = DateTime.Now,
                        TrackingNumber = trackingNumber,
                        FilePath = LocalCacheFilesDirectory,
                        ServerID = CurrentServer.ServerID,
                        IsDeletable = false,
                        OriginalFileName = result.FileNameWithExtension,//return the original file name, client could be depending on it.
                        CachedFileName = cachedFileName,
                        CachedAudioFileNames = cachedFileName,//careful, audio files split across multiple files are like pipe delimited.
                        AudioFileCount = result.IsAudio ? 1 : result.PageCount,
                        MediaType = result.MediaType

                    };
                    CacheManager.Instance.AddCacheItem(item);
                }

                //optionally remove pages for pdf files
                RemovePagesIfNeeded(result, pages);
                return result;//returns what we downloaded from the remote server, whether the cache is on or not doesn't affect this

            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI,
                    "MediaManager.GetTransactionFileWithExtension", 
                    "An unexpected error occurred in MediaManager. See details.", 
                    trackingNumber, 
                    ex);
                return null;

            }
        }

        /// <summary>
        /// This method gets a media item for all saved files for the specified transaction, if any exist.
        /// </summary>
        /// <param name="trackingNumber">The id of the transaction for which to get files.</param>
        /// <returns>The media items, if any. If no files are found, an empty list is be returned.</returns>
        /// <remarks>A file that cannot be read is logged and its exception thrown, so no caller takes a
        /// failed read for a transaction without files.</remarks>
        public List<MediaItem> GetAllTransactionFiles(int trackingNumber)
        {
            var result = new List<MediaItem>();

            try
            {
                //Go After all local files
                if (Directory.Exists(MediaBasePath))
                {
                    
                    var localPaths = GetAllLocalTransactionFiles(trackingNumber);

                    foreach (var localPath in localPaths)
                    {
                        var mediaItem = GetMediaItemFromLocalTransactionPath(localPath);

                        result.Add(mediaItem);
                    }
                    return result;//there were local files, just exit
                }

                //No local files, so check remote server
                var remoteTransactionFiles = GetRemoteTransactionFiles(trackingNumber);
            
                if (remoteTransactionFiles == null)//problem checking remote server for files
                {
                    return new List<MediaItem>();
                }

                foreach (var remoteFile in remoteTransactionFiles)
                {

                    var mediaItem = GetMediaItemFromRemoteFilePath(remoteFile);
                    if (mediaItem!=null)
                    {
                        result.Add(mediaItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI, 
                    "MediaManager.GetAllTransactionFiles", 
                    "An unexpected error occurred in MediaManager. See details.", 
                    trackingNumber, 
                    ex);
                throw;
            }
            return result;
        }

        /// <summary>
        /// This method deletes all files for the specified transaction.
        /// </summary>
        /// <param name="trackingNumber">The id of the transaction for which to delete files.</param>
        public void DeleteAllTransactionFiles(int trackingNumber)
        {
            try
            {
                //Delete files on local disk
                if (Directory.Exists(MediaBasePath))
                {
                    var pathToDeleteFiles = GetLocalTransactionFolderPath(trackingNumber);
                    // Throws when the transaction folder is missing. The catch then logs the error
                    // and nothing is deleted.
                    foreach (var loadFile in Directory.GetFiles(pathToDeleteFiles, "*.*", SearchOption.TopDirectoryOnly))
                    {
                        File.Delete(loadFile);
                    }
                    return;
                }

                //Delete remote files
                var remoteFiles = GetRemoteTransactionFiles(trackingNumber);

                // GetRemoteTransactionFiles never returns null as shown, so a listing failure
                // reaches the catch instead.
                if (remoteFiles == null)//either no files or communication error with remote server
                {
                    return;
                }

                var ftp = new Ftp(CurrentServer);

                foreach (var remoteFile in remoteFiles)
                {
                    ftp.Delete(remoteFile);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI, 
                    "MediaManager.DeleteAllTransactionFiles", 
                    "An unexpected error occurred in MediaManager. See details.", 
                    trackingNumber, 
                    ex);
            }
        }

        /// <summary>
        /// This method deletes the specified type of files for the specified transaction, if any exist.
        /// Returns true if deletion was successful, otherwise returns false.
        /// </summary>
        /// <param name="trackingNumber">The id of the transaction for which to delete files.</param>
        /// <param name="extension">The extension of the files to be deleted.</param>
        /// <returns>Returns true if deletion was successful, otherwise returns false.</returns>
        public bool DeleteTransactionFileWithExtension(int trackingNumber, string extension)
        {
            var normalizedExtension = NormalizeExtension(extension);

            try
            {
                //Delete files on local disk
                if (Directory.Exists(MediaBasePath))
                {
                    var pathToDeleteFiles = GetLocalTransactionFolderPath(trackingNumber);
                    // The local pattern follows the file system's case rules, while the remote
                    // filter below ignores case.
                    foreach (var loadFile in Directory.GetFiles(pathToDeleteFiles,"*."+normalizedExtension, SearchOption.TopDirectoryOnly))
                    {
                        File.Delete(loadFile);
                    }
                    return true;
                }

                //Delete remote files
                var remoteFiles = GetRemoteTransactionFiles(trackingNumber);

                if (remoteFiles == null)//either no files or communication error with remote server
                {
                    return true;
                }

                var ftp = new Ftp(CurrentServer);

                foreach (var remoteFile in remoteFiles.Where(rf => rf.EndsWith("." + normalizedExtension, StringComparison.OrdinalIgnoreCase)))
                {
                    ftp.Delete(remoteFile);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI, 
                    "MediaManager.DeleteTransactionFileWithExtension", 
                    "An unexpected error occurred in MediaManager. See details.", 
                    trackingNumber, 
                    ex);
                return false;
            }
        }

        /// <summary>
        /// This method writes the given data to a file on the transaction group, if it is accessible, or
        /// via FTP.  The media item is returned.
        /// </summary>
        /// <param name="data">The data to write to the file</param>
        /// <param name="trackingNumber">The id of the transaction</param>
        /// <param name="extension">The desired file extension</param>
        /// <returns>The new media item, or null if an error occurs.</returns>
        public MediaItem WriteTransactionFile(byte[] data, int trackingNumber, string extension)
        {
            try
            {
                var localMode = Directory.Exists(MediaBasePath);
                extension = NormalizeExtension(extension);

                if (localMode)
                {
                    WriteLocalFile(data, trackingNumber, extension);
                }
                else
                {
                    WriteRemoteFile(data, trackingNumber, extension);
                }

                var mediaItem = new MediaItem
                {
                    Data = data,
                    Extension = extension,
                    FileNameWithoutExtension = trackingNumber.ToString()
                };

                // Failures are logged inside SavePageCount, so a stored file is still returned
                // when the count update fails.
                SavePageCount(trackingNumber, mediaItem);

                return mediaItem;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI, 
                    "MediaManager.WriteTransactionFile", 
                    "An unexpected error occurred in MediaManager. See details.", 
                    trackingNumber, 
                    ex);
            }

            return null;

        }

        public void InvalidateCacheForTrackingNumber(int trackingNumber)
        {
            try
            {
                CacheManager.Instance.InvalidateCacheItem(trackingNumber, CurrentServer.ServerID);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI,
                    "MediaManager.InvalidateCacheForTrackingNumber",
                    "An unexpected error occurred in MediaManager. See details.",
                    trackingNumber,
                    ex);
            }
        }

        public static void CleanupCache(string localCacheFilesDirectory)
        {
            try
            {
                CacheManager.Instance.Cleanup(localCacheFilesDirectory);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI,
                    "MediaManager.CleanupCache",
                    "An unexpected error occurred in MediaManager. See details.",
                    ex);
            }
        }

        /// <summary>
        /// Reading PageCount parses the whole document, and the database holds that count.
        /// </summary>
        private void SavePageCount(int trackingNumber, MediaItem mediaItem)
        {
            try
            {
                var mediaType = mediaItem.MediaType;

                if (mediaType == MediaTypeEnum.Pdf || mediaType == MediaTypeEnum.Tiff)
                {
                    var transactionDataAccess = new TransactionDataAccess(CurrentServer.AldavoDb);
                    transactionDataAccess.UpdatePageCountForTransaction(trackingNumber, mediaItem.PageCount);
                }
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.MediaMAPI, 
                    "MediaManager.SavePageCount",
                    "An unexpected error occurred in MediaManager. See details.", ex);
            }
        }
        #region Data Retrieval Paths
        /// <summary>
        /// Download failures give Data = null rather than null, so callers still receive an item
        /// with no bytes.
        /// </summary>
        private MediaItem GetMediaItemFromRemoteFilePath(string remoteTransactionFile)
        {
            //NOTE, this is being done so we ALWAYS return the correct extension no matter what ....
            var data = GetRemoteTransactionFileBytes(remoteTransactionFile);

            var remoteTransactionFileNameWithoutExtension = Path.GetFileNameWithoutExtension(remoteTransactionFile);
            var remoteTransactionFileExtension = Path.GetExtension(remoteTransactionFile);
            var normalizedExtension = NormalizeExtension(remoteTransactionFileExtension);


            var mediaItem = new MediaItem
                    {
                        Data = data,
                        FileNameWithoutExtension = remoteTransactionFileNameWithoutExtension,
                        Extension = normalizedExtension
                    };
            return mediaItem;

        }

        private MediaItem GetMediaItemFromLocalTransactionPath(string transactionFilePath)
        {
            // NOTE, this is being done so we ALWAYS return the correct extension no matter what ....
                  
            var transactionFileNameWithoutExtension = Path.GetFileNameWithoutExtension(transactionFilePath);
            var transactionFileExtension = Path.GetExtension(transactionFilePath);
            var normalizedExtension = NormalizeExtension(transactionFileExtension);

            // Reads the entire file into memory.
            var data = File.ReadAllBytes(transactionFilePath);
            var mediaItem = new MediaItem
            {
                Data = data,
                FileNameWithoutExtension = transactionFileNameWithoutExtension,
                Extension = normalizedExtension
            };

                return mediaItem;    
        }

        private string[] GetAllLocalTransactionFiles(int trackingNumber)
        {

            var transactionFolder = GetLocalTransactionFolderPath(trackingNumber);
            var transactionFiles = Directory.GetFiles(transactionFolder, "*.*", SearchOption.TopDirectoryOnly);

            return transactionFiles;
        }

        /// <summary>
        /// New pipeline is for front end to specify the pages that it wants
        /// Preferred flow (once front end specifies pages) is to hit backend once / lean down the file size to speed response times.
        /// </summary>
        /// <param name="item">Media item to operate on</param>
        /// <param name="pages">Optional parameter that specifies the pages that front end wants. Default behavior remains on client for now</param>
        private void RemovePagesIfNeeded(MediaItem item, string pages)
        {
            // Only a pdf is cut to the pages asked for; any other file comes back whole.
            if (item == null || item.Extension != "pdf" || string.IsNullOrWhiteSpace(pages))
            {
                return;
            }

            int[] inputPages = NumUtil.ParsePageRange(pages);
            bool isPagesValid = true;
            int currentPages = item.PageCount;

            foreach (var page in inputPages)
            {
                if (page < 1 || page > currentPages)
                {
                    isPagesValid = false;
                }
            }

            if (!isPagesValid)
            {
                return;
            }

            byte[] data = null;

            data = PdfDocument.Parse(item.Data, inputPages);

            item.Data = data;

        }

        #region Path Solving Methods

        /// <summary>
        /// Method to get the local file path for the default transaction file for the specified transaction.  Precedence is: pdf, tiff,
        /// mp3, wma, and then any other extension.
        /// </summary>
        /// <param name="trackingNumber">The id of the transaction for which to get the path.</param>
        /// <returns>The local file path of the transaction file.</returns>
        private string GetDefaultLocalTransactionFilePath(int trackingNumber)
        {
            var transactionFolder = GetLocalTransactionFolderPath(trackingNumber);

            if (!Directory.Exists(transactionFolder))
            {
                return null;
            }

            var transactionFiles = Directory.GetFiles(transactionFolder);

            // Matching uses an ordinal, case-sensitive EndsWith, so ".PDF" only matches through
            // the fallback below.
            var extensionPrecedence = new[] { ".pdf",".tif",".mp3",".wma" };

            foreach (var extension in extensionPrecedence)
            {
                var fileFound = transactionFiles.FirstOrDefault(tf => tf.EndsWith(extension));

                if (fileFound != null)
                {
                    return fileFound;
                }
            }

            //could not find by extension precedence, just get the first
            var file = transactionFiles.FirstOrDefault();

            return file; //can still be null here, calling method handles this

        }

        private MediaItem GetMediaItemFromLocalPath(int trackingNumber, string trackingNumberExtension = null)
        {

            var filePath = trackingNumberExtension == null ?
                GetDefaultLocalTransactionFilePath(trackingNumber)
                : GetLocalTransactionFilePathWithExtension(trackingNumber, trackingNumberExtension);

            if (filePath == null || !File.Exists(filePath))
            {
                return null;
            }

            return GetMediaItemFromLocalTransactionPath(filePath);
 
        }

        private string GetLocalTransactionFilePathWithExtension(int trackingNumber, string extension)
        {

            var localFolderPath = GetLocalTransactionFolderPath(trackingNumber);
            if (!Directory.Exists(localFolderPath))
            {
                return null;
            }
            // Only the first match is used when several files share the extension.
            var localFiles = Directory.GetFiles(localFolderPath, "*." + extension);

            var foundFilePath = localFiles.FirstOrDefault();

            return foundFilePath;
            
        }

        private string GetRemoteTransactionPathFromLocalPath(string localTransactionPath)
        {
            //note, this is a little hacky because we are solving for path not directory
            if (localTransactionPath == null)
            {
                return null;
            }

            // Turns a Windows path into an FTP path by mapping drive letters to root folder names
            // and backslashes to slashes. For example, D:\Media\12000\12345 becomes
            // DRoot/Media/12000/12345. Only C and D drives are mapped.
            return localTransactionPath
                .Replace("D:", "DRoot")
                .Replace("C:", "CRoot")
                .Replace("d:", "DRoot")
                .Replace("c:", "CRoot")
                .Replace(@"\", "/");

        }

        private MediaItem GetMediaItemFromRemotePath(int trackingNumber, string trackingNumberExtension = null)
        {

            var remoteFilePath = trackingNumberExtension == null ?
                GetDefaultRemoteTransactionFilePath(trackingNumber)
                : GetRemoteTransactionFilePathWithExtension(trackingNumber, trackingNumberExtension);

            if(remoteFilePath == null)
            {
                return null;
            }

            return GetMediaItemFromRemoteFilePath(remoteFilePath);

        }

        private byte[] GetRemoteTransactionFileBytes(string remoteTransactionFilePath)
        {

            var ftp = new Ftp(CurrentServer);

            using (var memoryStream = new MemoryStream())
            {
                try
                {
                    ftp.Download(remoteTransactionFilePath, memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // ToArray copies the whole buffer no matter where the position is, so the Seek
                    // before it has no effect.
                    return memoryStream.ToArray();
                }
                catch
                {
                    // Every download error is swallowed here, and callers see it as missing data.
                    return null;
                }
            }


        }

        private string GetRemoteTransactionFilePathWithExtension(int trackingNumber, string trackingNumberExtension)
        {

            // A pdf or tif path is built without checking that the file exists. A missing file
            // then shows up as an item with null Data, not as a null result.
            if (trackingNumberExtension == "pdf" ||
                trackingNumberExtension == "tif")
                {
                    //If we have a pdf or tiff we can predict the file name and skip doing a directory scan ...
                    return GetExpectedRemoteTransactionFilePath(trackingNumber, trackingNumberExtension);
                }

                var arrayOfTransactionFiles = GetRemoteTransactionFiles(trackingNumber);

                if (arrayOfTransactionFiles == null)
                {
                    return null;
                }

                // Case-sensitive, unlike the delete filter.
                var remoteFilePath = arrayOfTransactionFiles.FirstOrDefault(tf => tf.EndsWith("." + trackingNumberExtension));

                return remoteFilePath;
            
        }

    #endregion

    #region File Extension Handling

        /// <summary>
        /// Removes one leading dot and lower-cases. For example, ".PDF" becomes "pdf". Throws on
        /// null.
        /// </summary>
        private string NormalizeExtension(string extension)
        {

            var normalizedExtension = extension;

            //ignore the '.' character
            if (normalizedExtension.StartsWith("."))
            {
                normalizedExtension = normalizedExtension.Substring(1);
            }

            return normalizedExtension.ToLower();
        }

        
        private string GetDefaultRemoteTransactionFilePath(int trackingNumber)
        {
            var arrayOfTransactionFiles = GetRemoteTransactionFiles(trackingNumber);

            if (arrayOfTransactionFiles == null)
            {
                return null;
            }

            var extensionPrecedence = new[] { ".pdf", ".tif", ".mp3", ".wma" };

            //try to get a file of the specified type
            foreach (var extension in extensionPrecedence)
            {
                var fileFound = arrayOfTransactionFiles.FirstOrDefault(tf => tf.EndsWith(extension));
                if (fileFound != null)
                {
                    return fileFound;
                }
            }

            //now we want any type of file, just return first
            var file = arrayOfTransactionFiles.FirstOrDefault();
            return file;
        }

        private List<string> GetRemoteTransactionFiles(int trackingNumber)
        {
            var localPath = GetLocalTransactionFolderPath(trackingNumber);
            var remoteTransactionFolderPath = GetRemoteTransactionPathFromLocalPath(localPath);

            var ftp = new Ftp(CurrentServer);
            // A missing folder or any FTP error propagates from here to the callers' catch blocks.
            var transactionFiles = ftp.GetFileList(remoteTransactionFolderPath);

            var remoteFileList = transactionFiles.Select(
                file => remoteTransactionFolderPath + "/" + file
            ).ToList();

            return remoteFileList;

        }

        private string GetExpectedRemoteTransactionFilePath(int trackingNumber, string extension)
        {
            var localPath = GetLocalTransactionFolderPath(trackingNumber);
            var remoteTransactionFolderPath = GetRemoteTransactionPathFromLocalPath(localPath);

            return $"{remoteTransactionFolderPath}/{trackingNumber}.{extension}";
            
        }



        #endregion

        #endregion
        #region Path Discovery

        private string GetMediaBasePath()
        {
            var transactionDataAccess = new TransactionDataAccess(CurrentServer.AldavoDb);
            _mediaBasePath = transactionDataAccess.GetMediaFilePath(CurrentServer.ServerID);
            return _mediaBasePath;
        }

        /// <summary>
        /// Groups transactions by thousands. For example, 12345 / 1000 = 12, giving "12000".
        /// Numbers 0 to 999 give "0000". A negative number such as -1500 gives "-1000".
        /// </summary>
        private string GetTransactionGroupFolder(int trackingNumber)
        {
            var folderNumber = trackingNumber/1000;
            return $"{folderNumber}000";
        }

        private string GetLocalTransactionFolderPath(int trackingNumber)
        {
            var parentFolder = GetTransactionGroupFolder(trackingNumber);
            var folderName = trackingNumber.ToString();
            return Path.Combine(MediaBasePath, parentFolder, folderName);
        }

        #endregion

        #region File Writes
        private void WriteLocalFile(byte[] data, int trackingNumber, string extension)
        {
            var path = Path.Combine(GetLocalTransactionFolderPath(trackingNumber), $"{trackingNumber}.{extension}");

            var parentDirectory = Directory.GetParent(path);
            // Creates the group folder and then the transaction folder. CreateDirectory does
            // nothing when a folder already exists.
            Directory.CreateDirectory(Directory.GetParent(parentDirectory.FullName).FullName);
            Directory.CreateDirectory(parentDirectory.FullName);

            File.WriteAllBytes(path, data);
        }

        private void WriteRemoteFile(byte[] data, int trackingNumber, string extension)
        {

            // GetLocalTransactionFolderPath already returns an absolute path, so Path.Combine
            // keeps just that path.
            var remoteTransactionFolderPath = GetRemoteTransactionPathFromLocalPath(
                Path.Combine(MediaBasePath, GetLocalTransactionFolderPath(trackingNumber)));
            
            var remoteFileName = $"{trackingNumber}.{extension}";
            var remotePath = GetRemoteTransactionPathFromLocalPath(Path.Combine(remoteTransactionFolderPath, remoteFileName));

            //Get the transaction group folder where our file will go
            var transactionGroupFolderPath = GetRemoteTransactionPathFromLocalPath(
                Path.Combine(MediaBasePath, GetTransactionGroupFolder(trackingNumber)));

            var ftp = new Ftp(CurrentServer);
            
            // The group folder must exist before the transaction folder inside it can be created
            // over FTP.
            if (!ftp.DirExists(transactionGroupFolderPath))
            {
                ftp.CreateDirectory(transactionGroupFolderPath);
            }

            if (!ftp.DirExists(remoteTransactionFolderPath))
            {
                ftp.CreateDirectory(remoteTransactionFolderPath);
            }

            using (var memoryStream = new MemoryStream(data))
            {
                ftp.Upload(memoryStream, remotePath);
            }

            return;
        }

        #endregion

}

}
