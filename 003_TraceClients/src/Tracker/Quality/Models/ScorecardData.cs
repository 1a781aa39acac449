using System;

namespace Trace.Clients.Tracker.Quality.Models
{
    /// <summary>
    /// Folder used to group scorecard templates. ScorecardTemplateFolderId is its key.
    /// </summary>
    public class ScorecardTemplateFolder
    {
        public string Name { get; set; }
        public int ScorecardTemplateFolderId { get; set; }
    } // end ScorecardTemplateFolder

    /// <summary>
    /// Batch of folder edits. Renaming folderChanges changes the member name any name-based
    /// serializer binds to.
    /// </summary>
    public class ScorecardTemplateFolderChangeItems
    {
        public System.Collections.Generic.List<ScorecardTemplateFolderChangeItem> folderChanges { get; set; }
    } // end ScorecardTemplateFolderChangeItems

    /// <summary>
    /// One folder edit. IsFolderBeingDeleted and IsModified are independent flags, and this class
    /// enforces no rule between them.
    /// </summary>
    public class ScorecardTemplateFolderChangeItem
    {
        public bool IsFolderBeingDeleted { get; set; }
        public bool IsModified { get; set; }
        public string Name { get; set; }
        public int ScorecardTemplateFolderId { get; set; }
    } // end ScorecardTemplateFolderChangeItem

    /// <summary>
    /// Holds both a Trace and an external team id. ExternalEntities.GetExternalUsersForTeam takes
    /// both ids plus an is-external flag and uses only the id that matches the flag.
    /// </summary>
    public class ExternalTeam
    {
        public string ExternalTeamId { get; set; }
        public string TraceTeamId { get; set; }
        public string TeamName { get; set; }
        public bool HasExternalUsers { get; set; }
        public bool IsExternal { get; set; }
    }

    /// <summary>
    /// Same key layout as ReferenceScorecardUser. Keep the two in step when a key member changes.
    /// </summary>
    public class ExternalUser
    {
        /// <summary>
        /// If this user is not a Trace user, this is the x_external_user table key
        /// </summary>
        public string ExternalUserId { get; set; }

        /// <summary>
        /// If this is a Trace user, this is the z_rha key
        /// </summary>
        public string RhaId { get; set; }

        /// <summary>
        /// This will only be populated if this is an external team
        /// </summary>
        public string ExternalTeamId { get; set; }

        /// <summary>
        /// This will only be populated if this is a Trace team
        /// </summary>
        public string TraceTeamId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public bool IsExternal { get; set; }
    }

    /// <summary>
    /// Returned by ExternalEntities lookups and searches. It carries TeamName where ExternalUser
    /// carries Email.
    /// </summary>
    public class ReferenceScorecardUser
    {
        /// <summary>
        /// If this user is not a Trace user, this is the x_external_user table key
        /// </summary>
        public string ExternalUserId { get; set; }

        /// <summary>
        /// If this is a Trace user, this is the z_rha key
        /// </summary>
        public string RhaId { get; set; }

        /// <summary>
        /// This will only be populated if this is an external team
        /// </summary>
        public string ExternalTeamId { get; set; }

        /// <summary>
        /// This will only be populated if this is a Trace team
        /// </summary>
        public string TraceTeamId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string TeamName { get; set; }
        public bool IsExternal { get; set; }
    } // end ReferenceScorecardUser

    public class ScorecardAttachment
    {
        public int ScorecardAttachmentId { get; set; }
        public int ScorecardId { get; set; }
        public string Filename { get; set; }
        public DateTime DateModified { get; set; }
        public string ModifiedByUserId { get; set; }
        public string FileKey { get; set; }
    }

    /// <summary>
    /// All members are plain settable values and none is derived here. CalcScorecardPercent and
    /// CalcIsTraceTransaction must be kept consistent with the Points fields wherever they are set.
    /// </summary>
    public class ScorecardData
    {
        public int ScorecardId { get; set; }
        public int ScorecardTemplateId { get; set; }
        /// <summary>
        /// A bare int. The pending state mentioned for ReviewedDate and ReferenceDate has no named
        /// value in this class.
        /// </summary>
        public int ScorecardState { get; set; }
        public bool IsFlagged { get; set; }
        public bool IsFailed { get; set; }
        public int PointsPossible { get; set; }
        public int PointsEarned { get; set; }
        public int PointsNotApplicable { get; set; }
        public int TrackingNumber { get; set; }
        /// <summary>
        /// If non-Trace, non-Calabrio audio/screen references are used, a unique reference number is used
        /// </summary>
        public string ReferenceNumber { get; set; }
        public DateTime DateModified { get; set; }
        public string ModifiedByUserId { get; set; }
        public string NonTraceUserBeingReviewed { get; set; }
        public string Comments { get; set; }
        public bool CalcIsTraceTransaction { get; set; }
        public double CalcScorecardPercent { get; set; }

        /// <summary>
        /// This is the z_rha user id of the Trace user that is secured to be the subject of this scorecard.  This is still populated if this scorecard is being based on a call or screen event that is associated with a patient that was handled by one of the external user ids
        /// </summary>
        public string ReferenceUserId { get; set; }

        /// <summary>
        /// Indicates whether the reference user id is the id of an external user
        /// </summary>
        public bool ReferenceUserIsExternal { get; set; }

        /// <summary>
        /// This is the display name of the user that was responsible for reviewing the scorecard.
        /// </summary>
        public string ReviewedByName { get; set; }

        /// <summary>
        /// This is the date that this scorecard was reviewed.}  If this scorecard is in a pending state, then this value is null
        /// </summary>
        public DateTime? ReviewedDate { get; set; }

        /// <summary>
        /// This is the patient encounter date that the audio or screen was associated with.  If the note is in a pending state, then this value is null.
        /// </summary>
        public DateTime? ReferenceDate { get; set; }
    }

    /// <summary>
    /// One section of a scorecard. ScorecardId ties it to ScorecardData.
    /// </summary>
    public class ScorecardSectionData
    {
        public int ScorecardSectionId { get; set; }
        public int ScorecardId { get; set; }
        public int ScorecardTemplateSectionId { get; set; }
        public string Comments { get; set; }
    }
}
