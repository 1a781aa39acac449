/*
 * Runs a background loop that uploads transaction files. About every nine seconds it moves each
 * file from the document directory into the working directory and starts an upload through an API
 * connection. Each upload is keyed by a Guid parsed from the file name. Results arrive through the
 * FileUploadCompleted event. A success deletes the working copy. A failure moves the file back to
 * the document directory, so the next scan retries it. The two directories act as shared state:
 * document means pending, working means in flight.
 */
using System;
using System.IO;
using System.Threading;
using Trace.Common.Clients;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class TransactionUploadManager
    {
        /// <summary>
        /// Counts seconds since the last scan in steps of 3. Trace from 0: 0 → sleep → 3 → sleep →
        /// 6 → sleep → 9, which triggers a scan and a reset to 0. So each scan comes after three
        /// sleeps.
        /// </summary>
        private int elapsedSeconds = 0;

        public void StartProcess(CancellationToken cancellationToken)
        {
            var apiBridge = Utilities.GetApiConnection(string.Empty);
            // The handler is attached once, and the same connection serves every upload in the
            // loop.
            apiBridge.FileUploadCompleted += apiBridge_FileUploadCompleted;
            while (!cancellationToken.IsCancellationRequested)
            {
                if (elapsedSeconds >= 9)
                {
                    var filePaths = Directory.GetFiles(Globalvar.DocumentDirectory, "*.*");
                    foreach (var filePath in filePaths)
                    {
                        var workingFilePath = string.Empty;
                        try
                        {
                            workingFilePath = Path.Combine(Globalvar.WorkingDirectory, Path.GetFileName(filePath));
                            // Moving the file claims it, so a file already in flight is not picked
                            // up again. If the move fails, the file is left for a later scan.
                            if (!FileUtility.TryMove(filePath, workingFilePath)) continue;

                            // The file name without its extension must parse as a Guid. For
                            // "report.pdf" the constructor throws, the catch moves the file back,
                            // and it is tried again on every scan.
                            var transactionGuid = new Guid(Path.GetFileNameWithoutExtension(workingFilePath));
                            apiBridge.UploadTransactionFile(workingFilePath, transactionGuid);
                        }
                        catch (Exception e)
                        {
                            Log.LogException(ApplicationEnum.Client, "TransactionUploadManager.StartProcess", "Error uploading " + filePath, e, System.Diagnostics.TraceEventType.Error);
                            // The file is restored only if it actually reached the working
                            // directory.
                            if (!string.IsNullOrWhiteSpace(workingFilePath) && File.Exists(workingFilePath)) FileUtility.TryMove(workingFilePath, filePath);
                        }
                    }
                    elapsedSeconds = 0;
                }

                // Skips the final sleep once cancellation has been requested, so the loop exits
                // promptly.
                if (!cancellationToken.IsCancellationRequested)
                {
                    Thread.Sleep(3000);
                }

                elapsedSeconds += 3;
            }
        }

        private void apiBridge_FileUploadCompleted(FileUploadResult uploadResult)
        {
            try
            {
                // The result identifies the file by name only, so the path is rebuilt under the
                // working directory.
                var workingFile = Path.Combine(Globalvar.WorkingDirectory, uploadResult.FileName);
                if (uploadResult.UploadException == null)
                {
                    try
                    {
                        if (File.Exists(workingFile))
                        {
                            File.Delete(workingFile);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.LogException(ApplicationEnum.Client, "TransactionUploadManager.apiBridge_FileUploadCompleted", "Error deleting " + workingFile, e, System.Diagnostics.TraceEventType.Error);
                    }
                }
                else
                {
                    try
                    {
                        var filePath = Path.Combine(Globalvar.DocumentDirectory, Path.GetFileName(workingFile));

                        // If a file with the same name already exists in the document directory,
                        // the move throws. The file then stays in the working directory and only
                        // the move error is logged.
                        File.Move(workingFile, filePath);
                        // The upload error is logged only after the file has been moved back.
                        Log.LogException(ApplicationEnum.Client, "TransactionUploadManager.apiBridge_FileUploadCompleted", "Error uploading " + workingFile, uploadResult.UploadException, System.Diagnostics.TraceEventType.Error);
                    }
                    catch (Exception e)
                    {
                        Log.LogException(ApplicationEnum.Client, "TransactionUploadManager.apiBridge_FileUploadCompleted", "Error moving " + workingFile, e, System.Diagnostics.TraceEventType.Error);
                    }

                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "TransactionUploadManager.apiBridge_FileUploadCompleted", "Error checking uploadResult", e, System.Diagnostics.TraceEventType.Error);
            }
        }
    }
}
