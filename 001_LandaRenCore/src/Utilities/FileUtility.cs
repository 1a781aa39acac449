/*
 * Static file helpers that keep no shared state, so they can be called in any order. They include
 * delete, move and copy calls that swallow failures or turn them into false, and readers that
 * return empty or null values for missing files. ResolveKeyedPath expands a bracketed
 * special-folder key, and both logging classes use it for their log file paths. GenerateMimeType
 * maps an extension to a MIME type, and SerializeObject produces exactly the BinaryFormatter bytes
 * that DeserializeObject reads back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;

namespace LandaRen.Core.Utilities
{
    public static class FileUtility
    {
        /// <summary>
        /// Each path is tried on its own and any exception is swallowed, so one locked or missing
        /// file does not stop the rest; a null array still throws, because the loop sits outside
        /// the try.
        /// </summary>
        public static void DeleteFilesNoExceptions(string[] files)
        {
            foreach (string s in files)
            {
                try { File.Delete(s); }
                catch { }
            }
        }

        /// <summary>
        /// Expands a leading bracketed key: "[LocalApplicationData]\App\log.txt" gives keyname
        /// "LocalApplicationData", which upper-cases to a case label, and the result is that folder
        /// path followed by "\App\log.txt".
        /// </summary>
        public static string ResolveKeyedPath(string filePath)
        {
            // Stays empty for keys with no case below, since the switch has no default; the final
            // Replace then just deletes the bracketed key, so "[Foo]\x" becomes "\x".
            string resolvedPath = string.Empty;
            if (!filePath.StartsWith("["))
            {
                //does not start with a key, so the path is returned unchanged
                return filePath;
            }

            // The '[' is at index 0, so a found ']' is at 1 or later and only -1, meaning no
            // closing bracket, takes this branch.
            int endPosOfKey = filePath.IndexOf("]");
            if (endPosOfKey <= 0)
            {
                //should only happen if there is no matching ]
                return string.Empty;
            }

            // "[]" yields an empty key, which matches no case and is removed from the path.
            string keyname = filePath.Substring(1, endPosOfKey - 1);
            // Keys match in any letter case because only the upper-cased copy is compared;
            // MYDOCUMENTS and PERSONAL give the same folder.
            switch (keyname.ToUpper())
            {
                case "APPLICATIONDATA":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    break;

                case "COMMONAPPLICATIONDATA":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    break;

                case "COMMONPROGRAMFILES":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                    break;

                case "COMMONPROGRAMFILESX86":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
                    break;

                case "COOKIES":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
                    break;

                case "DESKTOP":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    break;

                case "DESKTOPDIRECTORY":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    break;

                case "FAVORITES":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                    break;

                case "HISTORY":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.History);
                    break;

                case "INTERNETCACHE":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                    break;

                case "LOCALAPPLICATIONDATA":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    break;

                case "MYCOMPUTER":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                    break;

                case "MYDOCUMENTS":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    break;

                case "MYMUSIC":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    break;

                case "MYPICTURES":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    break;

                case "PERSONAL":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    break;

                case "PROGRAMFILES":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    break;

                case "PROGRAMFILESX86":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                    break;

                case "PROGRAMS":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Programs);
                    break;

                case "RECENT":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                    break;

                case "SENDTO":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
                    break;

                case "STARTMENU":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                    break;

                case "STARTUP":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    break;

                case "SYSTEM":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    break;

                case "TEMPLATES":
                    resolvedPath = Environment.GetFolderPath(Environment.SpecialFolder.Templates);
                    break;
            }

            // Rebuilt from keyname as written, so Replace looks for the key in its original casing
            // and replaces every occurrence in the path, not only the leading one.
            var key = $@"[{keyname}]";
            return filePath.Replace(key, resolvedPath);
        }

        /// <summary>
        /// Any failure of File.Move, such as a missing source, comes back as false and the
        /// exception detail is lost.
        /// </summary>
        public static bool TryMove(string sourcePath, string destinationPath)
        {
            try
            {
                File.Move(sourcePath, destinationPath);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Without the overwrite flag File.Copy fails when the destination already exists, which is
        /// reported as false like any other error.
        /// </summary>
        public static bool TryCopy(string sourcePath, string destinationPath)
        {
            try
            {
                File.Copy(sourcePath, destinationPath);
                return true;
            }
            catch { return false; }
        }

        public static bool TryCopy(string sourcePath, string destinationPath, bool overWrite)
        {
            try
            {
                File.Copy(sourcePath, destinationPath, overWrite);
                return true;
            }
            catch { return false; }
        }

        public static string GetFileNameFromPath(string filePath)
        {
            return GetFileNameFromPath(filePath, true);
        }

        /// <summary>
        /// Returns a name only for a file that exists, so an empty path or a missing file gives
        /// null rather than an empty string; "C:\in\report.pdf" gives "report" when withExtension
        /// is false. Exceptions from building the FileInfo are not caught.
        /// </summary>
        public static string GetFileNameFromPath(string filePath, bool withExtension)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                FileInfo fi = new FileInfo(filePath);
                if (fi.Exists)
                {
                    if (!withExtension)
                        return Path.GetFileNameWithoutExtension(fi.Name);
                    else
                        return fi.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// A missing file yields an empty string, whereas GetFileNameFromPath yields null.
        /// </summary>
        public static string GetFileText(string filePath)
        {
            if (File.Exists(filePath))
                return File.ReadAllText(filePath);
            else
                return string.Empty;
        }

        /// <summary>
        /// A missing file yields an empty array rather than null, so callers can test Length
        /// without a null check; the buffer is sized from the stream length.
        /// </summary>
        public static byte[] GetFileBytes(string filePath)
        {
            if (!File.Exists(filePath)) return Array.Empty<byte>();

            using (Stream source = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                int fileLength = (int)source.Length;
                byte[] bytes = new byte[fileLength];

                source.Seek(0, SeekOrigin.Begin);
                source.Read(bytes, 0, fileLength);

                return bytes;
            }
        }

        /// <summary>
        /// The extension must come without its dot and is upper-cased invariantly, so "pdf" and
        /// "PDF" both give "Application/pdf" while ".pdf" falls to "Application/unknown"; a null
        /// extension gives an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
            Justification = "This is the best way to handle the input mime types")]
        public static string GenerateMimeType(string extension)
        {
            if (extension == null) return string.Empty;

            string retType;
            switch (extension.ToUpperInvariant())
            {
                case "HTM":
                case "HTML":
                    retType = "text/HTML";
                    break;

                case "TXT":
                case "CSV":
                    retType = "text/plain";
                    break;

                case "GIF":
                    retType = "image/gif";
                    break;

                case "TIF":
                    retType = "image/tif";
                    break;

                case "JPG":
                case "JPEG":
                    retType = "image/jpeg";
                    break;

                case "DOC":
                case "RTF":
                    retType = "Application/msword";
                    break;

                case "PDF":
                    retType = "Application/pdf";
                    break;

                default:
                    retType = @"Application/unknown";
                    break;
            }

            return retType;
        }

        //Writes a binary file to the specified file
        public static void WriteBinaryToFile(byte[] data, string file)
        {
            // FileMode.Create truncates an existing file so its old contents are fully replaced,
            // and FileShare.None keeps other handles out until the write is done.
            using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var bw = new BinaryWriter(fs))
                {
                    if (bw.BaseStream.CanWrite)
                        bw.Write(data);
                }
        }

        //Appends a string of data to the end of a file, or creates a new one if the specified one doesn't exist.
        public static void AppendTextToFile(string line, string file)
        {
            // Declared outside the try so the finally can still dispose the FileStream if building
            // the StreamWriter throws.
            FileStream writer = null;
            try
            {
                // With FileShare.None the open fails with an IOException while another handle
                // holds the file, and that exception reaches the caller.
                writer = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.None);
                using (StreamWriter sw = new System.IO.StreamWriter(writer))
                {
                    if (sw.BaseStream.CanWrite && sw.BaseStream.CanSeek)
                    {
                        sw.BaseStream.Seek(0, SeekOrigin.End);
                        sw.WriteLine(line);
                    }
                }
            }
            finally
            {
                if (null != writer) writer.Dispose();
            }
        }

        /// <summary>
        /// Reverses SerializeObject; the bytes must hold a BinaryFormatter stream, and a null array
        /// throws from the MemoryStream constructor.
        /// </summary>
        public static object DeserializeObject(byte[] byteArray)
        {
            object deserializedData;
            using (var mStream = new MemoryStream(byteArray))
            {
                var bFormat = new BinaryFormatter();
                // Simple style matches assemblies by simple name without version, so bytes written
                // by one build of an assembly can be read by another.
                bFormat.AssemblyFormat = FormatterAssemblyStyle.Simple;

                mStream.Seek(0, SeekOrigin.Begin);
                deserializedData = bFormat.Deserialize(mStream);
            }

            return deserializedData;
        }

        /// <summary>
        /// Every object in the graph must be of a serializable type or BinaryFormatter throws.
        /// </summary>
        public static byte[] SerializeObject(object o)
        {
            byte[] serializedData;
            using (var memStream = new MemoryStream())
            {
                var bFormat = new BinaryFormatter();
                bFormat.AssemblyFormat = FormatterAssemblyStyle.Simple;

                bFormat.Serialize(memStream, o);
                serializedData = memStream.ToArray();
            }

            return serializedData;
        }

        /// <summary>
        /// A missing file is a no-op, but other File.Delete failures, such as a locked file, still
        /// throw, unlike DeleteFilesNoExceptions.
        /// </summary>
        public static void DeleteIfExists(string filename)
        {
            if (File.Exists(filename))
                File.Delete(filename);
        }
    }
}
