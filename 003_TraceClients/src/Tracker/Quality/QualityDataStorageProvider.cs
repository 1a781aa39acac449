/*
 * Stores, reads and deletes quality attachment files as flat files in one folder taken from server
 * settings. StoreFile names each file with a new key and returns that key. Later RetrieveFile and
 * DeleteFile calls pass the same key back. All three methods log failures and return normally
 * instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Quality
{
    public class QualityDataStorageProvider
    {
        public string StoreFile(byte[] fileData)
        {
            // get the root folder for temporary quality file storage from the config key
            string fileKey = Guid.NewGuid().ToString("N").ToUpper();
            // The key is a GUID in "N" format, meaning 32 hex digits without hyphens, upper-cased.
            // It is both the file name and the value handed back to the caller.
            string rootFolder = GlobalVar.ServerSettings.QualityDataStoragePath;
            string actualFilePath = Path.Combine(rootFolder, fileKey);

            try
            {
                // CreateDirectory does nothing if the folder already exists, so the first store
                // succeeds on a fresh server.
                Directory.CreateDirectory(rootFolder);
                File.WriteAllBytes(actualFilePath, fileData);
                return fileKey;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, nameof(QualityDataStorageProvider) + "." + nameof(StoreFile), "Unable to store quality attachment", ex, TraceEventType.Error);
                // A null return is the only failure signal, so callers must check for it before
                // saving the key.
                return null;
            }
        } // end StoreFile()

        public byte[] RetrieveFile(string fileKey)
        {
            // get the root folder for temporary quality file storage from the config key
            string actualFilePath = Path.Combine(GlobalVar.ServerSettings.QualityDataStoragePath, Path.GetFileName(fileKey));

            try
            {
                // Path.GetFileName keeps only the last path segment, so a key such as "..\x\ABC"
                // is read as "ABC" inside the storage folder.
                return File.ReadAllBytes(actualFilePath);
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, nameof(QualityDataStorageProvider) + "." + nameof(RetrieveFile), "Unable to retrieve quality attachment with file key " + fileKey, ex, TraceEventType.Error);
                // Callers get null for a missing or unreadable file, the same as for any other
                // read error.
                return null;
            }
        }

        public void DeleteFile(string fileKey)
        {
            // get the root folder for temporary quality file storage from the config key
            string actualFilePath = Path.Combine(GlobalVar.ServerSettings.QualityDataStoragePath, Path.GetFileName(fileKey));

            try
            {
                // File.Delete does not throw when the file is already gone, so deleting an unknown
                // key is silent; other errors are only logged.
                File.Delete(actualFilePath);
                return;
            }
            catch (Exception ex)
            {
                Log.LogException(ApplicationEnum.Aldavo, nameof(QualityDataStorageProvider) + "." + nameof(DeleteFile), "Unable to delete quality attachment with file key " + fileKey, ex, TraceEventType.Error);
                return;
            }
        }
    } // end QualityDataStorageProvider
}
