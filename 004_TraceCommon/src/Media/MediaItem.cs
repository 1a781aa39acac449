/*
 * Holds one media file's bytes together with its name and extension, and derives its media type,
 * MIME type and page count from them. MediaType runs the extension through GetMediaType, and
 * MimeType maps that result through GetMimeType, so both are recomputed on every read. PageCount
 * opens the bytes as a multi-frame image or a PDF document and keeps the first count it gets.
 * GetPageCount throws when the file is neither pdf nor tif, so callers should check the type
 * before reading PageCount.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using WebSupergoo.ABCpdf12;

namespace Trace.Common.Media
{
    public class MediaItem
    {
        public byte[] Data { get; set; }
        public string Extension { get; set; }
        public string FileNameWithoutExtension { get; set; }

        /// <summary>
        /// For example, "1234" and "pdf" give "1234.pdf"; an empty Extension still adds the dot and
        /// gives "1234.".
        /// </summary>
        public string FileNameWithExtension
        {
            get { return FileNameWithoutExtension + "." + Extension; }
        }

        /// <summary>
        /// Only GetPageCount sets this field, so after the first successful count later reads of
        /// PageCount return the stored value without parsing Data again.
        /// </summary>
        private int? _pageCount;
        public int PageCount
        {
            get
            {
                if (_pageCount.HasValue)
                {
                    return _pageCount.Value;
                }

                return GetPageCount();
            }
        }

        public MediaTypeEnum MediaType
        {
            get { return GetMediaType(Extension); }
        }

        public string MimeType
        {
            get { return GetMimeType(MediaType); }
        }

        /// <summary>
        /// The extension is matched case-insensitively here, so "PDF" and "Tif" are counted, even
        /// though IsImage and GetMediaType compare it exactly.
        /// </summary>
        private int GetPageCount()
        {
            var pageCount = 0;

            // Null Data, or any extension other than tif or pdf, ends here with an
            // InvalidOperationException instead of a count of zero.
            if (Data == null || !new[] {"tif", "pdf"}.Contains(Extension.ToLower()))
            {
                throw new InvalidOperationException("Could not get page count because the file is not a pdf or tif.");
            }
            
            // ### This is a tif
            if (Extension.ToLower() == "tif")
            {
                using (var stream = new MemoryStream(Data))
                {
                    using (var image = Image.FromStream(stream))
                    {
                        // Each page of a multi-page TIFF is one frame along the image's first
                        // frame dimension, so the frame count is the page count.
                        FrameDimension dimension = new FrameDimension(image.FrameDimensionsList[0]);
                        pageCount = image.GetFrameCount(dimension);
                    }
                }
            }
            else//this is a pdf
            {
                // ABCpdf's Doc loads the PDF from the byte array; Clear is called before the using
                // block disposes the document.
                using (Doc doc = new Doc())
                {
                    doc.Read(Data);
                    pageCount = doc.PageCount;

                    doc.Clear();
                }
            }

            _pageCount = pageCount;
            return pageCount;
        }

        public bool IsImage
        {
            // The match is exact and case-sensitive, so "PDF" or "TIF" gives false.
            get { return Extension == "tif" || Extension == "pdf"; }
        }

        public bool IsAudio
        {
            get { return Extension == "wav" || Extension == "mp3" || Extension == "wma"; }
        }

        /// <summary>
        /// Any type without a case, including MediaTypeEnum.Null, falls to
        /// application/octet-stream. Png, Gif and Json are reached only when a caller passes the
        /// enum value directly, because GetMediaType returns none of them.
        /// </summary>
        public static string GetMimeType(MediaTypeEnum mediaType)
        {
            switch (mediaType)
            {
                case MediaTypeEnum.Wma:
                    return "audio/x-ms-wma";
                case MediaTypeEnum.Mp3:
                    return "audio/mpeg";
                case MediaTypeEnum.Wav:
                    return "audio/vnd.wave";
                case MediaTypeEnum.Pdf:
                    return "application/pdf";
                case MediaTypeEnum.Jpeg:
                    return "image/jpeg";
                case MediaTypeEnum.Tiff:
                    return "image/tiff";
                case MediaTypeEnum.Text:
                    return "text/plain";
                case MediaTypeEnum.Png:
                    return "image/png";
                case MediaTypeEnum.Gif:
                    return "image/gif";
                case MediaTypeEnum.Json:
                    return "application/json";
                default:
                    return "application/octet-stream";
            }
        }

        /// <summary>
        /// The extension must be lowercase and have no leading dot. For example, "jpg" gives Jpeg,
        /// whose MIME type is image/jpeg, while "JPG" or ".jpg" gives MediaTypeEnum.Null. A null or
        /// empty extension throws instead.
        /// </summary>
        public static MediaTypeEnum GetMediaType(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                throw new ArgumentNullException("extension", "Extension cannot be null");
            }

            switch (extension)
            {
                case "mp3":
                    return MediaTypeEnum.Mp3;
                case "wma":
                    return MediaTypeEnum.Wma;
                case "wav":
                    return MediaTypeEnum.Wav;
                case "pdf":
                    return MediaTypeEnum.Pdf;
                case "jpg":
                    return MediaTypeEnum.Jpeg;
                case "tif":
                    return MediaTypeEnum.Tiff;
                case "txt":
                    return MediaTypeEnum.Text;
                default:
                    return MediaTypeEnum.Null;
            }
        }
    }

}
