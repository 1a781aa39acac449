using System;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Veracode.Attributes;
using Environment = System.Environment;

namespace LandaRen.Core.Utilities
{
	public static class StringExtensions
	{
		public static bool BeginsOrEndsWithWhitespace(this string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return false;
			}

			// A non-empty string always has a first and last character; with one character both
			// checks look at the same one.
			char firstCharacter = input.First();
			char lastCharacter = input.Last();
			return char.IsWhiteSpace(firstCharacter) || char.IsWhiteSpace(lastCharacter);
		}

		/// <summary>
		///  Identifies a string containing: 
		///  One or more non-printable characters,
		///  Whitespace characters at the beginning or the end of the string 
		///  
		///  NOTES: false will be returned if the string is default, null, or empty.
		///  Printable characters are those with an ascii value between decimal 32 and decimal 126, inclusive
		/// </summary>
		/// <param name="input">string to be scanned for printable and blank characters</param>
		/// <returns>true if the input string contains non-printable or blank characters</returns>
		public static bool ContainsInvisibleCharacters(this string input)
		{
			if (string.IsNullOrEmpty(input))
			{
				return false;
			}

			// Anything outside 32..126 counts, including tab, CR, LF and every non-ASCII letter
			// such as 'é'.
			var containsInvisibleCharacters = input.Any(c => c < 32 || c > 126);
			if (containsInvisibleCharacters == false)
			{
				// A leading or trailing space (32) is printable, so only this second check catches
				// it.
				containsInvisibleCharacters = input.BeginsOrEndsWithWhitespace();
			}

			return containsInvisibleCharacters;
		}

		public static void DeleteFileIfExists(this string path)
		{
			FileUtility.DeleteIfExists(path);
		}

		/// <summary>
		/// Converts a null string to string.Empty.
		/// If the instance is not null, it returns current instance.
		/// </summary>
		/// <param name="unknownString">The current string.</param>
		/// <returns>Returns current instance if not null, otherwise empty string.</returns>
		public static string EmptyIfNull(this string unknownString)
		{
			return unknownString ?? string.Empty;
		}

		/// <summary>
		///  All erroneous single quotes within the input string should be replaced by double single quotes
		///  since single quotes have a special meaning in sql and are treated as a delimiter
		/// </summary>
		/// <param name="data">String to be scanned for quotes</param>
		/// <returns>String in which all errant single quotes have been replaced by double single quotes</returns>
		public static string EscapeQuotes(this string data)
		{
			return string.IsNullOrEmpty(data) == false ? data.Replace("'", "''") : string.Empty;
		}

		public static string FormatPhone(this string phoneNumber)
		{
			if(string.IsNullOrWhiteSpace(phoneNumber))
			{
				return string.Empty;
			}

			switch (phoneNumber.Length)
			{
				case 0:
					return string.Empty;
				// Length counts every character, so the split only lines up for digits alone:
				// 5551234 gives 555-1234, 15551234567 gives 1-555-123-4567.
				case 7:
					return phoneNumber.Substring(0, 3) + "-" + phoneNumber.Substring(3, 4);
				case 10:
					return phoneNumber.Substring(0, 3) + "-" + phoneNumber.Substring(3, 3) + "-" + phoneNumber.Substring(6, 4);
				case 11:
					return phoneNumber.Substring(0, 1) + "-" + phoneNumber.Substring(1, 3) + "-" + phoneNumber.Substring(4, 3) + "-" + phoneNumber.Substring(7, 4);
				default:
					// Don't know the format, return original phone number
					return phoneNumber;
			}
		}

		public static bool IsFullFilePath(this string path)
		{
			// Any extension makes this true, so a folder named with a dot, e.g. C:\data.v2, also
			// counts as a file path.
			return string.IsNullOrWhiteSpace(Path.GetExtension(path)) == false;
		}

		public static bool IsValidEmail(this string inputEmail)
		{
			//NOTE: this function requires the top level domain of an email address to be between 2 and 4 chars in length

			const string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
						 @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))" +
						 @"([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
			// The top-level part must be 2 to 4 letters, or 1 to 3 digits for a bracketed numeric
			// host.
			var re = new Regex(strRegex);
			return re.IsMatch(inputEmail);
		}

		[FilePathCleanser]
		public static bool IsValidPath(this string path)
		{
			var driveRootCheck = new Regex(@"^[a-zA-Z]:\\$");
			var uncRootCheck = new Regex(@"^\\\\$");

			// The length check keeps the Substring calls below in range.
			if (string.IsNullOrWhiteSpace(path) || path.Length < 3)
			{
				return false;
			}

			// Only absolute paths pass: a drive root prefix such as C:\ or a UNC prefix \\, or a
			// rooted path where the directory separator is '/'.
			var isSlashRooted = Path.DirectorySeparatorChar == '/' && path[0] == '/';
			if (!isSlashRooted && driveRootCheck.IsMatch(path.Substring(0, 3)) == false && uncRootCheck.IsMatch(path.Substring(0, 2)) == false)
			{
				return false;
			}

			var invalidChars = new string(Path.GetInvalidPathChars());
			// ':' is added so a second drive letter or a stream name after the prefix fails; '/'
			// is rejected after a drive or UNC prefix, so only backslashes are accepted there.
			invalidChars += isSlashRooted ? ":?*\"" : ":/?*\"";
			var invalidRegexString = new Regex("[" + Regex.Escape(invalidChars) + "]");
			// Characters from index 3 onward are scanned, past a prefix such as C:\ (from index 1 past '/').
			return !invalidRegexString.IsMatch(isSlashRooted ? path.Substring(1) : path.Substring(3, path.Length - 3));
		}

		[FilePathCleanser]
		public static bool IsValidWorkingFilePath(this string path, string extension)
		{
			if (!IsValidPath(path))
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(extension))
			{
				return false;
			}

			var pathExtension = Path.GetExtension(path);
			if (string.IsNullOrWhiteSpace(pathExtension))
			{
				return false;
			}

			// "wav" and ".wav" are treated alike, and the comparison below ignores case.
			var fileExtension = extension.StartsWith(".") ? extension : ("." + extension);
			if (!IsValidWorkingFolder(Path.GetDirectoryName(path)))
			{
				return false;
			}

			return pathExtension.Equals(fileExtension, StringComparison.OrdinalIgnoreCase);
		}

		[FilePathCleanser]
		public static bool IsValidWorkingFilePath(this string path)
		{
			if (!IsValidPath(path))
			{
				return false;
			}

			// A path without an extension is taken to be the folder itself.
			var folderPath = IsFullFilePath(path) ? Path.GetDirectoryName(path) : path;
			return IsValidWorkingFolder(folderPath);
		}

		[FilePathCleanser]
		public static bool IsValidWorkingFolder(this string path)
		{
			if (!IsValidPath(path))
			{
				return false;
			}

			// A bare drive root such as C:\ is refused.
			if (path.Equals(Path.GetPathRoot(path), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			// Folder names containing a dot are refused, since they look like files.
			if (!string.IsNullOrWhiteSpace(Path.GetExtension(path)))
			{
				return false;
			}

			// Only an exact, case-insensitive match is refused; subfolders of these system
			// locations are not covered by these checks.
			if (path.Equals(Environment.GetFolderPath(Environment.SpecialFolder.Windows), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (path.Equals(Environment.GetFolderPath(Environment.SpecialFolder.System), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (path.Equals(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (path.Equals(Environment.GetFolderPath(Environment.SpecialFolder.AdminTools), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			if (path.Equals(Environment.GetFolderPath(Environment.SpecialFolder.CommonAdminTools), StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}

			return true;
		}

		[CRLFCleanser]
		public static string ReplaceCrLfWithBreak(this string text)
		{
			if (text == null)
			{
				return string.Empty;
			}
			// Each CR and each LF becomes its own break, so "a\r\nb" gives "a<br><br>b".
			return Regex.Replace(Regex.Replace(text, @"\r", "<br>"), @"\n", "<br>");
		}

		public static string SanitizeConnectionString(this string connectionString)
		{
			if (string.IsNullOrWhiteSpace(connectionString))
			{
				return string.Empty;
			}

			try
			{
				// Parsing through SqlConnectionStringBuilder throws on unknown keywords and
				// rewrites the string in canonical form, e.g. server= becomes Data Source=.
				var connBuilder = new SqlConnectionStringBuilder { ConnectionString = WebUtility.HtmlDecode(WebUtility.HtmlEncode(connectionString)) };
				return connBuilder.ConnectionString;
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Connection string passed in is invalid", ex);
			}
		}

		public static string SanitizeQueryStringParameter(this string queryStringParameter)
		{
			// Null stays null here, unlike SanitizeConnectionString, which returns empty.
			if (queryStringParameter == null)
			{
				return null;
			}

			try
			{
				return WebUtility.HtmlDecode(WebUtility.HtmlEncode(queryStringParameter));
			}
			catch (Exception ex)
			{
				throw new ArgumentException("Query string parameter in is invalid", ex);
			}
		}

		public static string StripInvisibleCharacters(this string input)
		{
			if (input == null)
			{
				return null;
			}

			// Tabs, line breaks and non-ASCII are dropped before trimming: "a\tb é" gives "ab".
			var strippedString = new string(input.Where(c => c >= 32 && c <= 126).ToArray());
			return strippedString.Trim();
		}

		public static DateTime? ToNullableDateTime(this string data)
		{
			DateTime result;
			// Field order follows the current thread culture; RoundtripKind keeps a Z or offset
			// suffix in Kind. Null or unparsable input gives null.
			return DateTime.TryParse(data, Thread.CurrentThread.CurrentCulture, DateTimeStyles.RoundtripKind, out result) ? result : (DateTime?)null;
		}
	}
}
