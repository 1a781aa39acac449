using Trace.Common.Transactions.Transcriptions;
using Trace.Common.Transactions.Transcriptions.Models;
using Newtonsoft.Json;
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
        public void TranscriptBecomesOneRowPerSpeakerWithConfidenceStyles()
        {
            var html = new AwsTranscription().ConvertToHtml(Transcript);

            Assert.Contains("<td style=\"white-space:nowrap;\">Speaker 0</td><td>Hello doctor.", html);
            Assert.Contains("<td class=\"bold\">00:00:02</td><td style=\"white-space:nowrap;\">Speaker 1</td><td> <span class=\"redWordItalics\">Yes</span>.", html);
            Assert.Contains("<td>call-4711</td>", html);
        }

        [Fact]
        public void JobStatsGiveDurationSpeakerSeparationAndAverageConfidence()
        {
            var stats = new AwsTranscription().GetTranscriptionJobStats(JsonConvert.DeserializeObject<AmazonTranscription>(Transcript));

            Assert.Contains("<td>00:00:05</td>", stats);
            Assert.Contains("<td>Speaker separated</td>", stats);
            Assert.Contains("<td>73.00 %</td>", stats);
        }

        [Fact]
        public void UnreadableJsonGivesTheErrorPage()
        {
            Assert.Contains("An error occurred processing the transcription request.", new AwsTranscription().ConvertToHtml("{\"results\":{}}"));
        }
    }
}
