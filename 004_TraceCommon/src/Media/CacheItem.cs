/*
 * Describes one locally cached media file as stored in the cache table. Audio entries keep several
 * file names packed into pipe-separated strings, and GetAudioPaths unpacks them and combines each
 * with FilePath. Other media use FilePath plus CachedFileName.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using LandaRen.Core.Utilities;

namespace Trace.Common.Media
{
	[Serializable]
	public class CacheItem
	{
		public int TrackerLocalCacheID { get; set; }
		public int TrackingNumber { get; set; }
		public string FilePath { get; set; }
		public string CachedFileName { get; set; }
		public string OriginalFileName { get; set; }
		public MediaTypeEnum MediaType { get; set; }
		public DateTime DateAdded { get; set; }
		public bool IsDeletable { get; set; }
		public int ServerID { get; set; }
		public int AudioFileCount { get; set; }

		public string OriginalAudioFileNames { get; set; }

		public string CachedAudioFileNames { get; set; }

		/// <summary>
		/// Sets the audio file names.
		/// </summary>
		/// <param name="fileNames">The unprefixed filenames of audio recordings.</param>
		public void SetOriginalFileNames(string[] fileNames)
		{
			OriginalAudioFileNames = string.Join("|", fileNames);
		}

		/// <summary>
		/// Sets the audio file names.
		/// </summary>
		/// <param name="fileNames">The unprefixed filenames of audio recordings.</param>
		public void SetCachedFileNames(string[] fileNames)
		{
			CachedAudioFileNames = string.Join("|", fileNames);
		}

		public string[] OriginalAudioFileNamesToArray()
		{
			// Throws if OriginalAudioFileNames is null; an empty string gives a one-element array
			// holding "".
			return OriginalAudioFileNames.Split("|".ToCharArray());
		}

		public string[] CachedAudioFileNamesToArray()
		{
			return CachedAudioFileNames.Split("|".ToCharArray());
		}

		public string ExpandedOriginalAudioFileNames
		{
			get
			{
				if (string.IsNullOrEmpty(OriginalAudioFileNames))
				{
					return string.Empty;
				}
				return string.Join("; ", OriginalAudioFileNames.Split("|".ToCharArray()));
			}
		}

		/// <summary>
		/// Gets the file path.
		/// </summary>
		/// <returns>Physical path to the cached file on the disk</returns>
		public string GetFilePath()
		{
			string path;
			// Audio types use the first valid audio path. If no path passes IsValidPath, indexing
			// the empty collection throws ArgumentOutOfRangeException before the check below is
			// reached.
			if (MediaType == MediaTypeEnum.Wav || MediaType == MediaTypeEnum.Mp3 || MediaType == MediaTypeEnum.Wma)
			{
				path = GetAudioPaths()[0];
			}
			else
			{
				path = Path.Combine(FilePath, CachedFileName);
			}

			if (path.IsValidPath())
			{
				return path;
			}

			throw new FileNotFoundException("File path specified by cache was invalid");
		}

		public Collection<string> GetAudioPaths()
		{
			var paths = new System.Collections.Generic.List<string>();
			var fileNames = CachedAudioFileNames.Split("|".ToCharArray());
			// AudioFileCount, not the number of stored names, sets the loop bound. For
			// "a.wav|b.wav", a count of 2 gives two paths, while a count of 3 throws
			// IndexOutOfRangeException. Paths failing IsValidPath are skipped, so the result can
			// be shorter than the count.
			for (var i = 0; i < AudioFileCount; i++)
			{
				var path = Path.Combine(FilePath, fileNames[i]);
				if (path.IsValidPath())
				{
					paths.Add(path);
				}
			}

			return new Collection<string>(paths);
		}
	}
}
