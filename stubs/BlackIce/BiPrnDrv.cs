// Stand-in for the BlackIce printer driver's ActiveX device (BIPRNDRVLib.BiPrnDrv), a device that
// cannot run here. It is compiled into PixCert beside the driver's event delegates
// (002 src/BIPRNDRVLib/BipPrnDrv.cs). Instead of hooking a printer it watches the output folder:
// every group file (*.ini) that appears there is reported on the UI thread as StartDoc, StartPage
// for each page it names, and EndDoc, the way the driver reports a finished print job.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace BIPRNDRVLib
{
    public class BiPrnDrv
    {
        private readonly HashSet<string> reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private Timer pollTimer;

        public event _DBiPrnDrvEvents_StarDocEventHandler StartDoc;
        public event _DBiPrnDrvEvents_StartPageEventHandler StartPage;
        public event _DBiPrnDrvEvents_EndDocEventHandler EndDoc;

        /// <summary>
        /// The folder the driver writes its group files and page images to.
        /// </summary>
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Must be called on the UI thread: the Forms timer raises the events there.
        /// </summary>
        public void StartCapture(string printerName)
        {
            StopCapture();
            pollTimer = new Timer { Interval = 500 };
            pollTimer.Tick += (sender, e) => Poll();
            pollTimer.Start();
        }

        public void StopCapture()
        {
            pollTimer?.Dispose();
            pollTimer = null;
        }

        private void Poll()
        {
            if (!Directory.Exists(OutputDirectory)) return;
            // The handlers may open dialogs with their own message loops, so the timer is held
            // while one document is reported.
            pollTimer.Stop();
            try
            {
                foreach (var groupFile in Directory.GetFiles(OutputDirectory, "*.ini").Where(f => !reported.Contains(f)))
                {
                    string[] lines;
                    try { lines = File.ReadAllLines(groupFile); }
                    catch (IOException) { continue; } // still being written

                    reported.Add(groupFile);
                    var pages = lines.Select(l => l.Split(new[] { '=' }, 2))
                        .Where(p => p.Length == 2 && p[0].Trim() == "Total number of pages")
                        .Select(p => int.TryParse(p[1].Trim(), out var n) ? n : 0).FirstOrDefault();
                    StartDoc?.Invoke(groupFile);
                    for (var page = 1; page <= pages; page++) StartPage?.Invoke(page);
                    EndDoc?.Invoke(groupFile);
                }
            }
            finally
            {
                pollTimer?.Start();
            }
        }
    }
}
