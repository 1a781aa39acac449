using System.Collections.Generic;

namespace Trace.Common.Transactions.Transcriptions.Models
{
    public class AmazonTranscription
    {
        public string jobName;
        public string accountId;
        public Result results;
        public string status;
    }

    public class Result
    {
        public List<ResultTranscript> transcripts;
        public List<ResultItem> items;
        public List<ResultEntities> entities;
        public List<ResultSegment> segments;
        /// <summary>
        /// Null when the result carries no speaker labels; AwsTranscription uses that null to pick
        /// sentence-based rows over speaker rows.
        /// </summary>
        public ResultSpeakerLabel speaker_labels;
    }

    public class ResultEntities
    {
        public double start_time;
        public double end_time;
        public double confidence;
        public string category;
        public string content;
    }

    public class ResultItem
    {
        public string start_time;
        public string end_time;
        /// <summary>
        /// AwsTranscription reads only the first entry, so an item with an empty list fails at
        /// index 0.
        /// </summary>
        public List<ResultItemAlternative> alternatives;
        public string type;
    }

    public class ResultItemAlternative
    {
        public string confidence;
        public string content;
    }

    public class ResultTranscript
    {
        public string transcript;
    }

    public class ResultSegment
    {
        public string start_time;
        public string end_time;
        public List<SegmentAlternative> alternatives;
    }

    public class SegmentAlternative
    {
        public string transcript;
        public List<SegmentAlternativeItem> items;
    }

    public class SegmentAlternativeItem
    {
        public string start_time;
        public string end_time;
        public string type;
        public string confidence;
        public string content;
    }

    public class ResultSpeakerLabel
    {
        public int speakers;
        public List<SpeakerLabelSegments> segments;
    }

    public class SpeakerLabelSegments
    {
        public string start_time;
        public string speaker_label;
        public string end_time;
        public List<SpeakerLabelSegmentsitems> items;
    }
    public class SpeakerLabelSegmentsitems
    {
        public string start_time;
        public string speaker_label;
        public string end_time;
    }
}
