/*
 * Holds one export's temporary, standard and zip paths for output and tag files, visible only
 * within this assembly.
 */
namespace Trace.Integration.Export.Models
{
	public class ExporterPaths
	{
		internal string TemporaryOutputFilePath { get; set; }

		internal string StandardOutputFilePath { get; set; }

		internal string TemporaryTagFilePath { get; set; }

		internal string StandardTagFilePath { get; set; }

		internal string ZipOutputFilePath { get; set; }
	}
}
