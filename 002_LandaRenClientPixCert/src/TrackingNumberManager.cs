/*
 * Keeps a first-in, first-out queue of integer tracking numbers for one server. The queue is
 * persisted as JSON in a file named after the server id inside the tracking number directory. The
 * constructor loads the saved queue. GetNextTrackingNumber, RequeueTrackingNumber and AddBlock
 * change the queue while holding a per-instance unnamed mutex, then rewrite the file through
 * Flush. An unnamed mutex serializes threads sharing this object, not other processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace LandaRen.Client.PixCert
{
    public class TrackingNumberManager
    {
        private readonly Queue<int> trackingNumbers;
        private readonly Mutex accessController;
        private readonly string filePath;

        /// <summary>
        /// If the file is missing or cannot be read, the queue stays empty and the error is logged,
        /// not thrown.
        /// </summary>
        public TrackingNumberManager(int serverId)
        {
            trackingNumbers = new Queue<int>();
            accessController = new Mutex();

            accessController.WaitOne();
            try
            {
                filePath = Path.Combine(Globalvar.TrackingNumberDirectory, $"{serverId}.json");
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    trackingNumbers = JsonConvert.DeserializeObject<Queue<int>>(json);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "TrackingNumberManager", "", e, System.Diagnostics.TraceEventType.Error);
            }
            finally
            {
                accessController.ReleaseMutex();
            }
        }

        public int Count { get { return trackingNumbers.Count; } }

        /// <summary>
        /// Returns 0 when the queue is empty, so callers must treat 0 as "no number". Flush runs
        /// even when nothing was dequeued.
        /// </summary>
        public int GetNextTrackingNumber()
        {
            accessController.WaitOne();
            var trackingNumber = 0;
            if (Count > 0)
            {
                trackingNumber = trackingNumbers.Dequeue();
            }
            accessController.ReleaseMutex();
            Flush();
            return trackingNumber;
        }

        /// <summary>
        /// Zero and negative values are ignored, consistent with 0 meaning none. A requeued number
        /// goes to the back: with the queue [5, 6], requeuing 4 gives [5, 6, 4].
        /// </summary>
        public void RequeueTrackingNumber(int trackingNumber)
        {
            accessController.WaitOne();
            if (trackingNumber > 0)
            {
                trackingNumbers.Enqueue(trackingNumber);
            }
            accessController.ReleaseMutex();
            if (trackingNumber > 0) Flush();
        }

        /// <summary>
        /// Values are not filtered here. An empty list skips the file write.
        /// </summary>
        public void AddBlock(List<int> trackingnumbers)
        {
            accessController.WaitOne();
            foreach (var trackingnumber in trackingnumbers)
            {
                trackingNumbers.Enqueue(trackingnumber);
            }
            accessController.ReleaseMutex();
            if (trackingnumbers.Count > 0) Flush();
        }

        /// <summary>
        /// Serializes the whole queue and replaces the file each time. Errors are logged.
        /// </summary>
        public void Flush()
        {
            accessController.WaitOne();
            try
            {
                var json = JsonConvert.SerializeObject(trackingNumbers);
                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Client, "TrackingNumberManager.Flush", "", e, System.Diagnostics.TraceEventType.Error);
            }
            finally
            {
                accessController.ReleaseMutex();
            }
        }
    }
}
