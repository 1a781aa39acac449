/*
 * Converts an Amazon Transcribe JSON result into an HTML transcript table, and through ABCpdf into
 * a paged PDF with restricted permissions. ConvertToHtml and ConvertToPdf deserialize the JSON
 * with Newtonsoft into AmazonTranscription and hand it to ProcessTranscription.
 * ProcessTranscription concatenates, in order, the style boilerplate, the job-stats header from
 * GetTranscriptionJobStats, the table head, the transcript rows and the closing tags. Rows are
 * split either by speaker turns or by sentence groups. BuildPdfFromHtml flows that HTML over as
 * many pages as it needs. ConvertToPdfBytes wraps ConvertToPdf, swaps in a message page when no
 * document came back, sets document info and permissions, and returns the saved bytes with the job
 * name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using Trace.Common.Transactions.Transcriptions.Models;

using Newtonsoft.Json;

using LandaRen.Core;
using LandaRen.Core.Utilities;

using WebSupergoo.ABCpdf12;

namespace Trace.Common.Transactions.Transcriptions
{
    public class AwsTranscription
    {
        #region Non-Public Methods

        /// <summary>
        /// Renders the HTML into an ABCpdf Doc. The first AddImageHtml call fills the first page,
        /// and the loop keeps adding pages while content is left over, after which each page is
        /// flattened. The returned Doc belongs to the caller; in this class ConvertToPdfBytes
        /// disposes it.
        /// </summary>
        private Doc BuildPdfFromHtml(string html)
        {
            Doc doc = new Doc();
            // Shrinks the drawing rectangle by 5 units left and right and 60 top and bottom. It
            // has to happen before the first add, because each add on the chain draws into the
            // current Rect, which gives every page the same margins.
            doc.Rect.Inset(5, 60);

            //Add the initial html and then add the page 
            int theID = doc.AddImageHtml(html);
            
            // Chainable reports whether HTML is left after the last draw. Each pass adds a page,
            // makes it current and draws the next part, so a transcript needing three pages runs
            // this body twice before Chainable turns false.
            while (true)
            {
                if (doc.Chainable(theID))
                {
                    doc.Page = doc.AddPage();
                    theID = doc.AddImageToChain(theID);
                }
                else
                {
                    break;
                }
            }

            // ABCpdf page numbers start at 1, so the loop runs from 1 to PageCount inclusive,
            // flattening only once the whole chain has been drawn.
            for (int i = 1; i <= doc.PageCount; i++)
            {
                doc.PageNumber = i;
                doc.Flatten();
            }

            return doc;
        }

        /// <summary>
        /// Takes a time in seconds and converts it into a formatted hh:mm:ss time string.
        /// </summary>
        private string ConvertTimestamp(string time)
        {
            // Parses the seconds string and rounds to whole seconds with banker's rounding, so
            // 61.43 gives 61 and 2.5 gives 2. A null string converts to 0 and gives 00:00:00,
            // while an empty or non-numeric string throws.
            int seconds = Convert.ToInt32(Math.Round(Convert.ToDouble(time)));
            TimeSpan ts = new TimeSpan(0, 0, seconds);
            // The format prints the hours component, not total hours. So 61 seconds gives
            // 00:01:01, but 90000 seconds (one day and one hour) prints 01:00:00.
            return ts.ToString("hh':'mm':'ss''");
        }

        /// <summary>
        /// Gets the end HTML to close off a transcription table row.
        /// </summary>
        private string GetEndTableRow() => "</tr>";

        /// <summary>
        /// Gets end HTML to close off a transcription table cell.
        /// </summary>
        private string GetEndTranscriptionCell() => "</td>";

        /// <summary>
        /// Gets the HTML to write a time code column and a speaker name column.
        /// </summary>
        /// <param name="speaker">A speaker: spk_0, spk_1, ect.</param>
        /// <param name="timeCode">A time marking in seconds, 61.43</param>
        /// <returns>An HTML string such as &lt;td class="bold"&gt;00:01:01&lt;/td&gt;&lt;td&gt;Speaker 0&lt;/td&gt;</returns>
        private string GetSpeakerAndTimeColumns(string speaker, string timeCode) 
            => "<td class=\"bold\">" + ConvertTimestamp(timeCode) + "</td><td style=\"white-space:nowrap;\">" + WebUtility.HtmlEncode(speaker.Replace("spk_", "Speaker ")) + "</td>";

        /// <summary>
        /// Gets the start HTML to show the beginning of a transcription table row.
        /// </summary>
        private string GetStartTableRow() => "<tr>";

        /// <summary>
        /// Gets start HTML to show the beginning of a transcription table cell.
        /// </summary>
        private string GetStartTranscriptionCell() => "<td>";

        /// <summary>
        /// Get beginning HTML head and body content for transcription.
        /// </summary>
        private string GetTranscriptionBoilerplateHtml()
        {
            // Opens html, head, the style block and body. The classes defined here (standardTable,
            // bold, brownWord, redWord, redWordItalics, explanatoryText, container-header) are the
            // ones the other builders emit, and table rows are styled to avoid breaking across
            // pages.
            return "<html>\r\n<head>\r\n    <title></title>\r\n    <style>\r\n        body {\r\n            margin-left: 0.75in;\r\n        }\r\n\r\n\t\t .container-header {\r\n\t\t\tbackground-color: #3F2A56;\r\n\t\t\tborder-bottom: solid 4px white;\r\n\t\t\tborder-right: solid 1px black;\r\n\t\t\theight: 52px;\r\n\t\t\twidth: 100%;\r\n\t\t\twidth: 7in;\r\n\t\t\tcolor: white;\r\n\t\t}\r\n\r\n        .container-fentelix-image {\r\n            padding-top: 16px;\r\n            padding-left: 12px;\r\n            height: 26px;\r\n        }\r\n\r\n\t\t.container-product-name {\r\n\t\t\tfont-size: 14pt;\r\n\t\t\tpadding-right: 12px;\r\n\t\t\tpadding-top: 20px;\r\n\t\t\tfont-family: Calibri, Arial, Verdana;\r\n            float: right;\r\n            vertical-align: bottom;\r\n            display: flex;\r\n\t\t}\r\n\r\n        .standardTable {\r\n            background: white;\r\n            color: black;\r\n            width: 7in;\r\n            border-collapse: collapse;\r\n            font-family: Calibri, Arial, Verdana;\r\n            font-size: 10pt;\r\n            border: 1px solid black;\r\n        }\r\n\r\n        .standardTable thead th {\r\n            background: #D9D9D9;\r\n            color: black;\r\n            border-bottom: 1px solid black;\r\n            text-align: left;\r\n            padding-left: 4px;\r\n        }\r\n\r\n        .standardTable tr {\r\n            page-break-inside: avoid;\r\n        }\r\n\r\n        .standardTable td {\r\n            border-color: black;\r\n            border-style: solid;\r\n            border-width: 0 0 1px 1px;\r\n            padding: 2px 10px 2px 4px;\r\n \t\t\tvertical-align: top;\r\n        }\r\n\r\n        .bold {\r\n            font-weight: bold;\r\n        }\r\n\r\n        .explanatoryText {\r\n            font-family: Calibri, Arial, Verdana;\r\n            font-size: 10pt;\r\n            width: 7in;\r\n            line-height: 90%;\r\n       }\r\n\r\n        .brownWord {color: #813112;}\r\n        .redWord {color: red;}\r\n        .redWordItalics {font-style: italic; color: red;}\r\n        .speakerBlock {display: inline-block; width: 160px; color: darkblue;}\r\n    </style>\r\n</head>\r\n<body>";
        }

        /// <summary>
        /// Gets ending HTML content for transcription. Closes off transcription table and adds ending HTML tags.
        /// </summary>
        private string GetTranscriptionEnd() => "</table>\r\n</body>\r\n</html>";

        /// <summary>
        /// Wraps a word in HTML coloring markup based on the given style class.
        /// </summary>
        /// <returns>The plain word for blackWord, otherwise a HTML string such as <span class="brownWord">hello</span></returns>
        private string GetTranscriptionWordStyled(string styleClass, string word)
        {
            // The word is HTML-encoded before any wrapping, so characters such as < or & appear as
            // text in the table rather than as markup.
            string encodedWord = WebUtility.HtmlEncode(word);

            // The compare ignores case, so the blackWord class from GetWordStyleClass matches and
            // the word is returned without a span, in the default black text.
            if(String.Compare(styleClass, "blackword", true) == 0)
                return encodedWord;

            return "<span class=\"" + styleClass + "\">" + encodedWord + "</span>";
        }

        /// <summary>
        /// Returns a CSS class based on the given confindence level of a transcript word.
        /// </summary>
        private string GetWordStyleClass(double confidence = 0)
        {
            // Thresholds are tested from high to low, and then the italic rule overrides. For
            // example, 0.95 gives blackWord, 0.7 brownWord, exactly 0.5 redWord, 0.4 redWord, and
            // 0.2 or the default 0 gives redWordItalics.
            string cssClass = "";

            if (confidence >= 0.9)
            {
                cssClass = "blackWord";
            }
            else if (confidence > 0.5)
            {
                cssClass = "brownWord";
            }
            else
            {
                cssClass = "redWord";
            }

            // Runs after the chain above so that any confidence below 0.3, which the else branch
            // marked redWord, becomes italic red instead.
            if (confidence < 0.3)
                cssClass = "redWordItalics";

            return cssClass;
        }

        /// <summary>
        /// Processes a AWS transcription result and converts it to a optionally highlighted HTML string.
        /// </summary>
        private string ProcessTranscription(AmazonTranscription transcription)
        {
            StringBuilder sb = new StringBuilder(1024);
            int totalTranscripts = transcription.results.items.Count;
            string transcriptionWord;
            double transcriptionConfidence;
            string transcriptionStartTime;
            // Declared outside the loop so that when neither following item has a start_time, the
            // end time found for an earlier item is kept.
            string endTime = String.Empty;
            string currentTranscriptionType;
            // Also outside the loop, so an item whose type is neither pronunciation nor
            // punctuation reuses the separator chosen for the item before it.
            string tableCell = String.Empty;
            string currentSpeaker = String.Empty;
            // Each entry is one merged speaker turn, holding the label and its start in seconds,
            // in the order the segments appear.
            List<(string Name, double Start)> speakerSegments = new List<(string Name, double Start)>();

            int numberOfWords = 0;
            int speakerCounter = 0;
            // A non-null speaker_labels switches row splitting to speaker turns; without it, rows
            // are split at sentence ends further down.
            bool hasSpeakerSegments = transcription.results.speaker_labels != null;

            //Build speaker segments for later processing
            if (hasSpeakerSegments)
            {
                string lastSegmentSpeaker = String.Empty;

                // Merges consecutive segments that have the same speaker into one turn. Segments
                // starting before 0 are skipped, and they do not update the last speaker either.
                foreach (var segment in transcription.results.speaker_labels.segments)
                {
                    if (segment.speaker_label != lastSegmentSpeaker)
                    {
                        double vs = Convert.ToDouble(segment.start_time);
                        if (vs >= 0)
                        {
                            speakerSegments.Add((segment.speaker_label, vs));
                            lastSegmentSpeaker = segment.speaker_label;
                        }
                    }
                }
            }

            // The order matters. GetTranscriptionTableStart leaves the transcript table open, so
            // rows can be appended to it until GetTranscriptionEnd closes it.
            sb.Append(GetTranscriptionBoilerplateHtml());
            sb.Append(GetTranscriptionJobStats(transcription));
            sb.Append(GetTranscriptionTableStart());

            // If items is empty the loop is skipped, but the GetTranscriptionJobStats call above
            // has already thrown, because averaging no confidences fails. ConvertToHtml and
            // ConvertToPdf catch and log that.
            for (int i = 0; i < totalTranscripts; i++)
            {
                var transcript = transcription.results.items[i];
                ResultItem nextTranscript = null;

                // nextTranscript stays null for the last item, so the final item can never open a
                // new speaker row.
                if(i < (totalTranscripts - 1))
                    nextTranscript = transcription.results.items[i + 1];

                // Only the first alternative is used, both for the word and for its confidence
                // string, which is parsed to a double.
                transcriptionWord = transcript.alternatives[0].content;
                transcriptionConfidence = Convert.ToDouble(transcript.alternatives[0].confidence);
                transcriptionStartTime = transcript.start_time;

                string wordClass = GetWordStyleClass(transcriptionConfidence);

                //Sometimes the next pronunciation will not have a time stamp, so we check for this and revert back to the previous.
                if (i < (totalTranscripts - 1) && !String.IsNullOrEmpty(transcription.results.items[i + 1].start_time))
                    endTime = transcription.results.items[i + 1].start_time;
                //Sometimes there is a item that has type 'punctuation' after the item we are interested in that has the timecode
                else if (i < (totalTranscripts - 2) && !String.IsNullOrEmpty(transcription.results.items[i + 2].start_time))
                    endTime = transcription.results.items[i + 2].start_time;

                currentTranscriptionType = transcript.type;

                // A word gets a leading space and counts toward the sentence-break total.
                // Punctuation gets no space, so it attaches to the preceding word: items hello ,
                // there render as hello, there.
                if (currentTranscriptionType == "pronunciation")
                {
                    tableCell = " ";
                    numberOfWords++;
                }
                else if (currentTranscriptionType == "punctuation")
                {
                    tableCell = String.Empty;
                }

                sb.Append(tableCell);
                // The first row opens after the first item's separator has already been appended.
                // It shows the first item's start time and either the first merged turn's label or
                // the literal Speaker. If labels exist but no turn has a non-negative start,
                // indexing entry 0 throws.
                if (i == 0)
                {
                    currentSpeaker = hasSpeakerSegments ? speakerSegments[speakerCounter].Name : "Speaker";
                    sb.Append(GetStartTableRow());
                    sb.Append(GetSpeakerAndTimeColumns(currentSpeaker, transcriptionStartTime));
                    sb.Append(GetStartTranscriptionCell());
                }

                // Punctuation is encoded but never coloured, whatever its confidence; only words
                // go through confidence styling.
                if (currentTranscriptionType == "punctuation")
                {
                    sb.Append(WebUtility.HtmlEncode(transcriptionWord));
                }
                else
                {
                    sb.Append(GetTranscriptionWordStyled(wordClass, transcriptionWord));
                }

                // Applies from the second item on and only while a further turn exists. Once the
                // last turn is reached, no more rows open in speaker mode.
                if(hasSpeakerSegments && i > 0 && speakerCounter < speakerSegments.Count && (speakerCounter + 1) < speakerSegments.Count)
                {
                    //Find out if we need to move onto the next speaker.
                    var vs = speakerSegments[speakerCounter + 1].Start;

                    // Switches turns when the next timed start has reached the next turn's start
                    // and the coming item is a word, so a row never begins with punctuation.
                    // Example: with spk_0 at 0 and spk_1 at 4.2, after the word ok the next item
                    // starts at 4.3, which is at least 4.2, so a Speaker 1 row opens. At most one
                    // turn advances per item.
                    if (Convert.ToDouble(endTime) >= vs && nextTranscript != null && nextTranscript.type == "pronunciation")
                    {
                        speakerCounter++;
                        var newSpeaker = speakerSegments[speakerCounter].Name;

                        if (currentSpeaker != newSpeaker)
                        {
                            currentSpeaker = speakerSegments[speakerCounter].Name;
                            sb.Append(GetEndTranscriptionCell());
                            sb.Append(GetEndTableRow());
                            sb.Append(GetStartTableRow());
                            // The row time is the turn's start, not the word's. The double 4.2 is
                            // turned back into a string and rounded by ConvertTimestamp to
                            // 00:00:04.
                            sb.Append(GetSpeakerAndTimeColumns(currentSpeaker, speakerSegments[speakerCounter].Start.ToString()));
                            sb.Append(GetStartTranscriptionCell());
                        }
                    }
                }
                
                //If we can't determine the speaker labels from AWS we jump at sentence marks and timestamps to find a good place break
                //the transcription on to a new line.
                if (!hasSpeakerSegments)
                {
                    // Only a full stop, exclamation mark or question mark ends a sentence; commas
                    // and other punctuation never trigger a break.
                    bool isEndSentence = (transcriptionWord == "." || transcriptionWord == "!" || transcriptionWord == "?");

                    //Break the transcription table and show a new time code at sentence breaks.
                    if (currentTranscriptionType == "punctuation" && isEndSentence && numberOfWords > 15)
                    {
                        // A break needs more than 15 words since the last one. A full stop after
                        // the 12th word adds nothing, while one after the 20th closes the row and
                        // resets the count.
                        sb.Append(GetEndTranscriptionCell());
                        sb.Append(GetEndTableRow());
                        sb.Append(GetStartTableRow());
                        numberOfWords = 0; //Reset counter
                        // The new row's time is endTime, the start of the next timed item, where
                        // the next sentence begins; the speaker column stays the literal Speaker.
                        sb.Append(GetSpeakerAndTimeColumns(currentSpeaker, endTime));
                        sb.Append(GetStartTranscriptionCell());
                    }
                }
            }

            // Closes the transcript table opened by GetTranscriptionTableStart, then body and
            // html.
            sb.Append(GetTranscriptionEnd());
            return sb.ToString();
        }

        #endregion
    #region Public Methods

        /// <summary>
        /// Returns the rendered Doc with the job name from the JSON. Any exception from
        /// deserializing, building the HTML or rendering is logged and becomes (null, empty
        /// string), which ConvertToPdfBytes tests for. The caller owns and disposes the returned
        /// Doc.
        /// </summary>
        public (Doc doc, string transcriptionJobName) ConvertToPdf(string jsonJob)
        {
            try
            {
                // JSON keys bind to the lowercase fields of AmazonTranscription by name. A null or
                // missing results object surfaces as an exception inside ProcessTranscription and
                // is caught below.
                AmazonTranscription transcriptionJobResultsJson = JsonConvert.DeserializeObject<AmazonTranscription>(jsonJob);
                string html = ProcessTranscription(transcriptionJobResultsJson);

                Doc pdfDoc = BuildPdfFromHtml(html);

                return (pdfDoc, transcriptionJobResultsJson.jobName);

            }
            catch (Exception x)
            {
                Log.LogException(LandaRen.Core.ApplicationEnum.Fentelix, "AwsTranscription.ConvertToPdf", "Problem parsing json data passed in", x, TraceEventType.Error);
                return (null, String.Empty);
            }

        }

        /// <summary>
        /// Takes a JSON transcription result from the processing instance and converts it to an HTML string.
        /// </summary>
        public string ConvertToHtml(string jsonJob)
        {
            // Uses the same parse and build as ConvertToPdf but stops at the HTML string. On
            // failure it logs and returns a minimal error page instead of throwing.
            try
            {
                AmazonTranscription transcriptionJobResultsJson = JsonConvert.DeserializeObject<AmazonTranscription>(jsonJob);
                return ProcessTranscription(transcriptionJobResultsJson);
            }
            catch(Exception x)
            {
                Log.LogException(LandaRen.Core.ApplicationEnum.Fentelix, "AwsTranscription.ConvertToHtml", "Problem parsing json data passed in", x, TraceEventType.Error);
                return "<html><head><title></title></head><body>An error occurred processing the transcription request.</body></html>";
            }
        }

        /// <summary>
        /// Wraps ConvertToPdf. When no Doc came back, it builds a short message page and reports
        /// the job name as notranscription instead of an empty string.
        /// </summary>
        public (byte[] data, string transcriptionJobName) ConvertToPdfBytes(string transcriptionJobResultsJson)
        {
            var result = ConvertToPdf(transcriptionJobResultsJson);
            Doc doc;
            string jobName = result.transcriptionJobName;

            if (result.doc == null)
            {
                doc = new Doc();
                doc.AddTextStyled("<br/><br/><br/><br/><br/><h1>No Transaction Available</h1><p>Due to an unexpected error, there is no transcription available.</p>");
                jobName = "notranscription";
            }
            else
            {
                doc = result.doc;
            }

            // Creates an empty PDF dictionary and points the trailer's Info entry at it (ID -1
            // addresses the trailer), so the fields below are written into that dictionary.
            int infoId = doc.AddObject("<< >>");
            doc.SetInfo(-1, "/Info:Ref", infoId.ToString());
            // Title and subject carry the job name; for example, job abc123 gives Transcription:
            // abc123.
            doc.SetInfo(infoId, "/Title:Text", "Transcription: " + jobName);
            doc.SetInfo(infoId, "/Author:Text", "Fentelix Medical");
            doc.SetInfo(infoId, "/Subject:Text", "Fentelix Transcription: " + jobName);
            doc.SetInfo(infoId, "/Creator:Text", "Fentelix Medical");
            doc.SetInfo(infoId, "/Producer:Text", "Fentelix");
            // A PDF date string made of D: followed by today's local year, month and day as eight
            // digits, with no time of day.
            doc.SetInfo(infoId, "/CreationDate:Text", $"D:{DateTime.Today:yyyyMMdd}");

            // Of these permissions only printing stays allowed; changing, copying, editing and
            // extracting content are all turned off.
            doc.Encryption.CanChange = false;
            doc.Encryption.CanCopy = false;
            doc.Encryption.CanEdit = false;
            doc.Encryption.CanExtract = false;
            doc.Encryption.CanPrint = true;
            doc.Encryption.Type = 2; // 128-bit encryption for additional protection
            // Only an owner password is set here. The file opens without a password, and the flags
            // above govern what a conforming viewer permits.
            doc.Encryption.OwnerPassword = "PDF_OWNER_PASSWORD_PLACEHOLDER";

            // Disposes the Doc, including one received from ConvertToPdf, once its bytes are
            // copied out, so it cannot be used after this call.
            using(doc)
            {
                using(MemoryStream s = new MemoryStream())
                {
                    doc.Save(s);
                    s.Seek(0, SeekOrigin.Begin);
                    // ToArray copies only the bytes written, which is exactly the PDF itself.
                    return (s.ToArray(), jobName);
                }

            }

        }

        /// <summary>
        /// Builds the header banner and a five-row job table by filling the markup's numbered
        /// slots. The values taken from the JSON are computed by the local functions below.
        /// </summary>
        public string GetTranscriptionJobStats(AmazonTranscription transcription)
        {
            // A composite format string with {0} job name, {1} date, {2} duration, {3}
            // speaker-separation text and {4} average confidence. Any literal brace added to this
            // markup must be doubled, or String.Format throws.
            const string headerMarkup =
"<div class=\"container-header\">\r\n\t<img class=\"container-fentelix-image\" src=\"data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAK4AAAAvCAMAAABNPgGhAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAALxUExURQAAAP///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////65B4ZoAAAD6dFJOUwABAgMEBQYHCAkKCwwNDg8QERITFBUWFxgZGhscHR4fICEiIyQlJicoKSorLC0uLzAxMjM0NTY3ODk6Ozw9QEFCQ0RFRkdISUpLTE1OT1BRUlNUVVZXWFlaW1xdXl9gYWJjZWZnaGlrbG1ub3Bxc3R1dnd4eXp7fH1+f4CBgoOEhYaHiImKi4yNjo+QkZKTlJWWl5iZmpucnZ6foKGio6SlpqeoqaqrrK2ur7CxsrO0tba3uLm6u7y9vr/AwcLDxMXGx8jJysvMzc7P0NHS09TV1tfY2drb3N3e3+Dh4uPk5ebn6Onq6+zt7u/w8fLz9PX29/j5+vv8/f6KAubAAAAACXBIWXMAACHVAAAh1QEEnLSdAAAIyklEQVRoQ9WZe1xVVRbH9+UhCRd5yNMHkDo+JjHtYWBTvkYcbMZJmzKZIs3RMWqASU0MGoemBDEgkGTywQwamQKa+EBCJgdzpoeTOaaZldqIiiLgi8Dz1/zW3uvce87tXv9Q+Hzw+8d1rbX3OffH3mvvvfZVdDleY0tateZ0X3a7OZFlHRqxgv3ujXWTFKtpmznQvZneBqmnD3xeMYYD3ZscqD3wQC//Hux3c96G3AK2u4CBz76W/cIodjqBYsh9w42dzsY96Sjl2qms3hy4ZUhunjs7nYxPttp0sI5DOXSrdKHcgL8qrURlHw7eIlJulyRD2N+UUkV55+gtxKuWs92p9N2sdOpsvrHeqJyqF3oK0Suh5P0lwSrk89CLa8orS/80OUD5HnEpyfvwpn+kJqeMtXjM3podoRokPVO2veQnLBPKNvwcXlRiwabK9a9M8FGNjPvgZ3I3Vr6XlziIAzYitymVdioCuckZbvma9sPjYlgFZXsGJafn1G1X1INtexO9qc+Mi8onzo+ObdG0Yg+KK2Z1aNfnif6HNO2gv99Lx67LbteqfsHNRHTuKRW+/t1f7uSYYmCtjJsoDeJGJ1h3oUPqgI9lx3e9hAjOvSptxepw9MlkRzJzIj6+jVZPA2+azIUiph2H3qOlsovkwu8t3EM8eZRjxCcTOEoM/5CjmrbF/mwpz7ITfHegPVvlT0uiRYS+Q1bb0b3/PC53l4owIWL2t16kffFaU3PrhxEDv9S0jnn8uBAjz2haU5yIvaZprcfQqWH/R9/Tg9qlp7jHXEyHpv1vf93BS9KYzHEh7vkXBSTvhnrTalaUuMwH3+2You8xNOc+yBrnKTxXove11RP6BwdHPFpFM1jsKUT4vSPLYb4z+p77QoXbGphlMkuIefDqA0SMmpOD84eFhPxkzidkfz1Qdph6AXb9rMEhQX1isppgHxkh40KMOUDdJGtwQPivY0fTNvhzF0dILri6Okam4wwIvzibp9GaCa89Qdr0Z+RIS/wWI31azwavLWhYihmQcmuGqmgURbXFZEb+B9Y6fblP+QbeeixtMNGeI0VSXtB6dl3nr5J7JVWdAMGYnfYF0iR60PzUy5kxHBP9DsLWsyG6EcvvAZb7zd0cFZQx2h6StQRGjf3LH8P4tk4la8pJtEg6crjmD1zLEZf5q+Su5AMgAfY+w31hKAajbSZZxlONRnorViWRArsaZZqUy8NPpME9/lMMLv62pl9xEHjQEbYOM/mbBhiStpeRbwpfe/6u7cUxE1Jug55NG+Gksi15A4HVlBtGufGXNa1RPeKxE/HnYJDcy4/JmGQsMubseCEeR3udlYNEPHbFE/3F4O/QIGn5A7cQvm9xVNP0lSq8B9grCSm3nBdOn6+QF6b6+wlk70f9YBjl+tFKSpHmvRijhrtgkNxzD8qY5K6zWAS/FG5UJxsGXYjQzxGZJBbhU3LhWYpan3z91Xh6vb+tgHiLV1D8xs9qF+mlmpS7jJ2xWMTH+ShTjMI2dXI0DKNcsRROtcyGBdjtSskiuWdjKKQYgsxsmS58sK23z+KYohIPp4o38Uk0yJUcuBb7YFMmvaiXPr751CDEnPPkrFSrU8ldomyRQN+ZnfGKjfRVWBnN49BkkvsgNtAzpM1ahbCcNSk3lizFkFOQO00EYSzbN6Xz64iML/BImZiGT3Di17J3qvKW3wHbR+VvxxRqcE9RJ2zrJPIc5P7uB9nmQFscmkxy/Xdjs34ZRuxpTTss6wAXcvt9q97hwG5hLaF/D0+Und3prCLyKSt9czDJDYtp/XktRTJKaH1QG8mlbyacy/1qOJpMckUyvBo/NSpFMsdcybWtKBPzsWcu2rY7n5e4XLCSFVQaucWlLXyY4tblet3e/gT5DnKfxnc2rskrNFKUF+e4MwhxP0a1aZzww8OXp8uIC7nB/8VX7crldzFFSXKrCLBvrQulJiLPUMoFFnFQ02pDVMgkdxI2mSPO92ez3DvoV4d0cX8zShbV34Vc3z1IpkSOuab3e6RJsoLyVxJir9s/vY9jJrmDsJybaOp/jFmumI9yYk9AEoLZKuBCric9l86xGxBegX6KN/mYMlTC9bY7sklujxo4yCsnOMgdhuOuJX4rPmSSuZQr5uK5nXwC3oi+tL8pimUBMQjzwnxgL+pNcsUCOPXmaig6Rop0kGuhOrMW9cJePrFcyb0bWd4sawQbvcc7q1+C7XoL8c4Rhkq4L3cBZrn0JR2or2z0SDp28hkyHOSKmbyJvMi+K7me9HtKfRRHiYeqz7xtKz8N9KEaVVHgPcpeCf/deJk3yxXp8Noy9PG1DF+Lfa+MTEe5dF6D83pWuZIrfoZzUauy3T6Cnkfx3hTJnolwu94Nn7GBisX0U4mD3HCZMTsSRoT1Dhs6KUtu8s9Tg6NcC12NUW3o+45LuWIx9TuWNiYiKDgq9rk68qqcVlui7/vUaKbA3FXKNSzdkVSB4CZQV113CAqwa2bJleooV0yW2WC7BEm5hupIypVbslUVAY37d9f8G3UPqLff9Mz0w2lpJtd8oxbWagQz2CFGkH47X8xWy5puPIWG+68Ioav811SMSWKgvskgdxhy4JIqCHxflZc1nQu5VOE5Z4DteJO0/9lWCTM0qddlAa7jn/yp/vpz+1L7c5SmVNWMOrmIlHCRJ0TEEU37Uu8MwuqRAfzHWOIq9Fr80pGCMcY5cmQAjZ7O1bQfdx1StGORQyoFTcssrdq1pTj1YfvFImzZzmV0ibcRWIs7qK2EFuKRLRWPsCkZV17F5zzwiEleVblze2nmDOMPKs6IpK1fcSXVNhhGnG7iXt7GmSdsh6MiDhXqIcOOKNwchsLi8AKPng5vcE6EnoyNc52qvTksq/DGQnY6lbDlJ2gd7JH1bmdxJyrDq1QIdwHRc9L+OMX5XnezJKES/RgV7+2BN60I4/7XvRmP+0nL7fF/VsCyDIO7/bbJBV/6mTWZne6PF0qIw/zz3e1AWP4m+rHkJhHi/w7Nk1NS/ToHAAAAAElFTkSuQmCC\" />\r\n    <div class=\"container-product-name\">Refyne Voice Transcription</div>\r\n\t</div>\r\n<table class=\"standardTable\" style=\"margin-top: -4px;\">\r\n    <tr>\r\n        <td style=\"width: 140px;\">Job Name</td>\r\n        <td>{0}</td>\r\n    </tr>\r\n    <tr>\r\n        <td style=\"width: 140px;\">Transcription Date</td>\r\n        <td>{1}</td>\r\n    </tr>\r\n    <tr>\r\n        <td style=\"width: 140px;\">Audio Duration</td>\r\n        <td>{2}</td>\r\n    </tr>\r\n    <tr>\r\n        <td style=\"width: 140px;\">Audio Ident</td>\r\n        <td>{3}</td>\r\n    </tr>\r\n    <tr>\r\n        <td style=\"width: 140px;\">Avg Confidence</td>\r\n        <td>{4}</td>\r\n    </tr>\r\n</table>";
            
            string GetAudioIdentifier(bool isMultiSpeaker) => isMultiSpeaker ? "Speaker separated" : "Not speaker separated";

            //Get the duration of the audio file which is equal to the last endtime
            //of the transcribed audio.
            string GetDuration()
            {
                // The duration is the largest end_time over all items, not the last item's,
                // because trailing punctuation may have no end_time. A null end_time converts to 0
                // and never wins, so end times 3.1, 61.43 and null give 61.43, shown as 00:01:01.
                double lastEndTime = 0;

                foreach(var item in transcription.results.items)
                {
                    if (Convert.ToDouble(item.end_time) > lastEndTime)
                        lastEndTime = Convert.ToDouble(item.end_time);
                }

                TimeSpan ts = new TimeSpan(0, 0, Convert.ToInt32(Math.Round(lastEndTime)));
                return ts.ToString("hh':'mm':'ss''");
            }

            //Get the average confidence level of the transcription
            string GetAverageConfidence()
            {
                List<double> confidence = new List<double>();

                foreach (var item in transcription.results.items)
                {
                    // Each item whose type is not punctuation adds its first alternative's
                    // confidence. If there are none, Average throws InvalidOperationException.
                    if (item.type != "punctuation")
                    {
                        confidence.Add(Convert.ToDouble(item.alternatives[0].confidence));
                    }
                }

                // The P format with the invariant culture prints two decimals and a space before
                // the sign, so 0.8734 becomes 87.34 %.
                return confidence.Average().ToString("P", CultureInfo.InvariantCulture);
            }

            // The job name is HTML-encoded, and DateTime.Now is formatted with the current
            // culture's default date and time pattern.
            return String.Format(headerMarkup, WebUtility.HtmlEncode(transcription.jobName), DateTime.Now, GetDuration(), GetAudioIdentifier(transcription.results.speaker_labels != null), GetAverageConfidence());
        }

        /// <summary>
        /// Gets the HTML code the starts the transcription table.
        /// </summary>
        /// <returns>starting html code for the transcription table</returns>
        public string GetTranscriptionTableStart()
        {
            // Writes the confidence legend and the header row, leaving the table open for the rows
            // from ProcessTranscription. The legend is static text, so a change to the thresholds
            // in GetWordStyleClass needs a matching edit here.
            return "<p class=\"explanatoryText\" style=\"font-weight:bold; font-style: italic;\">Call Transcription</p>\r\n<p class=\"explanatoryText\" style=\"font-size: 8pt;\">WORD CONFIDENCE: &gt;=90% BLACK, <span class=\"brownWord\">&gt;=50% BROWN</span>, <span class=\"redWord\">&lt;50% RED</span>, <span class=\"redWordItalics\">&lt;30% RED ITALICS</span></p>\r\n<table class=\"standardTable\">\r\n    <thead>\r\n        <tr>\r\n            <th>START</th>\r\n            <th>SPEAKER</th>\r\n            <th>TRANSCRIPTION</th>\r\n        </tr>\r\n    </thead>";
        }

        #endregion
    }
}
