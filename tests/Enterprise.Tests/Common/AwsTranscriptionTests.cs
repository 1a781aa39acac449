/*
 * Feeds a fixed AWS transcription job JSON to AwsTranscription and checks both outputs built from
 * it: an HTML table with one row per speaker turn plus job statistics, and a PDF titled with the
 * job name. JSON without usable results yields an error page, and a placeholder job name for the
 * PDF.
 */
using System.IO;
using PdfSharp.Pdf.IO;
using Trace.Common.Transactions.Transcriptions;
using Xunit;

namespace Enterprise.Tests.Common
{
    public class AwsTranscriptionTests
    {
        // Two speakers; "yes" is a low-confidence word, "." is punctuation without times.
        private const string Transcript = @"{
  ""jobName"": ""call-4711"",
  ""status"": ""COMPLETED"",
  ""results"": {
    ""transcripts"": [ { ""transcript"": ""Hello doctor. Yes."" } ],
    ""speaker_labels"": {
      ""speakers"": 2,
      ""segments"": [
        { ""start_time"": ""0.5"", ""end_time"": ""1.8"", ""speaker_label"": ""spk_0"" },
        { ""start_time"": ""2.0"", ""end_time"": ""4.6"", ""speaker_label"": ""spk_1"" }
      ]
    },
    ""items"": [
      { ""start_time"": ""0.5"", ""end_time"": ""0.9"", ""type"": ""pronunciation"", ""alternatives"": [ { ""confidence"": ""0.99"", ""content"": ""Hello"" } ] },
      { ""start_time"": ""1.0"", ""end_time"": ""1.8"", ""type"": ""pronunciation"", ""alternatives"": [ { ""confidence"": ""0.95"", ""content"": ""doctor"" } ] },
      { ""type"": ""punctuation"", ""alternatives"": [ { ""confidence"": ""0.0"", ""content"": ""."" } ] },
      { ""start_time"": ""2.0"", ""end_time"": ""4.6"", ""type"": ""pronunciation"", ""alternatives"": [ { ""confidence"": ""0.25"", ""content"": ""Yes"" } ] },
      { ""type"": ""punctuation"", ""alternatives"": [ { ""confidence"": ""0.0"", ""content"": ""."" } ] }
    ]
  }
}";

        [Fact]
        public void TranscriptBecomesSpeakerRowsWithStatsAsHtmlAndAsAPdf()
        {
            // Each speaker segment becomes a row. Words whose time falls in the segment join it,
            // and punctuation attaches with no space before it.
            var html = new AwsTranscription().ConvertToHtml(Transcript);

            Assert.Contains("<td style=\"white-space:nowrap;\">Speaker 0</td><td>Hello doctor.", html);
            // The second row's time of 00:00:02 comes from start_time 2.0. "Yes", at confidence
            // 0.25, is marked with redWordItalics as a low-confidence word.
            Assert.Contains("<td class=\"bold\">00:00:02</td><td style=\"white-space:nowrap;\">Speaker 1</td><td> <span class=\"redWordItalics\">Yes</span>.", html);
            // The job's stats: name, duration, speaker separation and average confidence.
            Assert.Contains("<td>call-4711</td>", html);
            // The duration is 00:00:05 although the last end_time is 4.6, so the seconds are
            // rounded up, not truncated.
            Assert.Contains("<td>00:00:05</td>", html);
            // The presence of speaker_labels is reported as "Speaker separated".
            Assert.Contains("<td>Speaker separated</td>", html);
            // The average covers the three words only: (0.99 + 0.95 + 0.25) / 3 = 0.73, shown as
            // 73.00 %. The punctuation items at 0.0 are left out.
            Assert.Contains("<td>73.00 %</td>", html);
            // A first turn that starts at 0 still names the first row's speaker.
            Assert.Contains("<td style=\"white-space:nowrap;\">Speaker 0</td><td>Hello doctor.", new AwsTranscription().ConvertToHtml(Transcript.Replace("\"0.5\"", "\"0.0\"")));

            // ConvertToPdfBytes returns the PDF bytes together with the job name. The PDF title is
            // "Transcription: " followed by that name.
            var (pdf, jobName) = new AwsTranscription().ConvertToPdfBytes(Transcript);
            Assert.Equal("call-4711", jobName);
            Assert.Equal("Transcription: call-4711", PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).Info.Title);
        }

        [Fact]
        public void UnreadableJsonGivesTheErrorPage()
        {
            // Empty results give the error page in HTML, and the PDF call reports the job name
            // "notranscription".
            Assert.Contains("An error occurred processing the transcription request.", new AwsTranscription().ConvertToHtml("{\"results\":{}}"));
            Assert.Equal("notranscription", new AwsTranscription().ConvertToPdfBytes("{\"results\":{}}").transcriptionJobName);
        }
    }
}
