/*
 * Reads and writes scorecard data in a SQL Server database through Dapper. It covers template
 * folders, templates with their sections, questions and answer options, and filled-in scorecards
 * with their sections and answers. It also covers template-to-team mappings, review links,
 * reference users and external teams, and attachments. Every method opens its own SqlConnection
 * from ConnectionString and disposes it before returning, so calls share no state beyond that
 * string. Saves follow one pattern: an id of zero or less inserts a row and returns the new
 * identity, while any other id updates that row and returns the id unchanged. Most methods log
 * failures and return a fallback value, but the user lookup, the review lookup and the
 * reference-user methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Dapper;
using Trace.Clients.Tracker.Quality.Models;
using Trace.Clients.Tracker.Reports.Models;
using LandaRen.Core;
using LandaRen.Core.Utilities;

namespace Trace.Clients.Tracker.Quality.DataAccess
{
    /// <summary>
    /// Keeps no connection open between calls, so one instance can serve many calls in sequence;
    /// the only thing shared is the connection string.
    /// </summary>
    public class QualityDataAccess
    {
        /// <summary>
        /// Set once by the constructor and read by every method to build a fresh SqlConnection.
        /// </summary>
        public string ConnectionString { get; }

        /// <summary>
        /// The string is not checked here; a missing or wrong value only shows up when a method
        /// first tries to use a connection.
        /// </summary>
        public QualityDataAccess(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Runs the demographic stored procedure for one user. Single throws unless exactly one row
        /// comes back, and nothing here catches it, so an unknown id reaches the caller as an
        /// exception. Id is filled from the argument rather than from the row. Name is built as
        /// "Last, First": for example, LastName "Smith" and FirstName "Ann" give "Smith, Ann", and
        /// a null part simply drops out of the concatenation.
        /// </summary>
        public ScorecardUser GetUserFromId(string userId)
        {
            using (var connection = new SqlConnection(ConnectionString))
            {
                var user = connection.Query<ScorecardUser>("User_GetDemographicDetails", new { userid = userId }, commandType: CommandType.StoredProcedure).Single();
                user.Id = userId;
                user.Name = user.LastName + ", " + user.FirstName;
                return user;
            }
        }

        #region Master Lists

        /// <summary>
        /// Uses an inline SELECT *, so every column is mapped by name onto ScorecardTemplate
        /// properties. On any failure the error is logged and an empty list is returned, so callers
        /// see the same result for an error and for a table with no rows.
        /// </summary>
        public List<ScorecardTemplate> GetAllScorecardTemplates()
        {
            var templates = new List<ScorecardTemplate>();

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    var items = sqlConnection.Query<ScorecardTemplate>("SELECT * FROM ScorecardTemplates");
                    templates.AddRange(items);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetAllScorecardTemplates", "Unable to get scorecard templates", e, TraceEventType.Error);
            }

            return templates;
        }

        /// <summary>
        /// Loads every folder through a stored procedure. Like the template list, it returns an
        /// empty list rather than null when the query fails.
        /// </summary>
        public List<ScorecardTemplateFolder> GetAllScorecardTemplateFolders()
        {
            var folders = new List<ScorecardTemplateFolder>();

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    var allFolders = sqlConnection.Query<ScorecardTemplateFolder>("ScorecardTemplateFolder_GetAll", commandType: CommandType.StoredProcedure).ToList();
                    folders.AddRange(allFolders);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetAllScorecardTemplateFolders", "Unable to get scorecard template folders", e, TraceEventType.Error);
            }

            return folders;
        }
        
        /// <summary>
        /// Applies a batch of folder edits over one shared connection. A null or empty list returns
        /// at once without opening a connection.
        /// </summary>
        public void SaveFolderChanges(List<ScorecardTemplateFolderChangeItem> folderChanges)
        {
            if (folderChanges == null || folderChanges.Count == 0) return;
            
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                foreach (var folderChange in folderChanges)
                {
                    // The try sits inside the loop, so a failing item is logged with its folder id
                    // and the remaining items are still applied.
                    try
                    {
                        // When IsFolderBeingDeleted is set, the delete wins and Name is ignored;
                        // otherwise the item is treated as a rename.
                        if (folderChange.IsFolderBeingDeleted)
                            sqlConnection.Execute("ScorecardTemplateFolder_Delete", new { scorecardid = folderChange.ScorecardTemplateFolderId }, commandType: CommandType.StoredProcedure);
                        else
                            sqlConnection.Execute("ScorecardTemplateFolder_Rename", new { scorecardid = folderChange.ScorecardTemplateFolderId, foldername = folderChange.Name }, commandType: CommandType.StoredProcedure);
                    }
                    catch (Exception e)
                    {
                        Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveFolderChanges",
                            $"Unable to save change to ScorecardFolderID {folderChange.ScorecardTemplateFolderId}", e, TraceEventType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a folder through a stored procedure. No id or success flag is returned, so a
        /// failure is visible only in the log.
        /// </summary>
        public void CreateScorecardTemplateFolder(string name)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Execute("ScorecardTemplateFolder_Create", new { foldername = name }, commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.CreateScorecardTemplateFolder",
                    $"Unable to create scorecard template folder {name}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Renames one folder through the Update procedure, passing the same scorecardid/foldername
        /// pair that the rename branch of SaveFolderChanges sends to its Rename procedure. Errors
        /// are logged and swallowed.
        /// </summary>
        public void UpdateScorecardTemplateFolder(int folderId, string name)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Execute("ScorecardTemplateFolder_Update", 
                        new { scorecardid = folderId, foldername = name }, commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.UpdateScorecardTemplateFolder",
                    $"Unable to update scorecard template folder id {folderId} to name {name}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Deletes a single folder with the same procedure as the delete branch of
        /// SaveFolderChanges. Errors are logged and swallowed.
        /// </summary>
        public void DeleteScorecardTemplateFolder(int folderId)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Execute("ScorecardTemplateFolder_Delete", 
                        new { scorecardid = folderId }, commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardTemplateFolder",
                    $"Unable to delete scorecard template folder id {folderId}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Loads the templates offered as filter choices through a stored procedure; as with the
        /// full list, a failure yields an empty list.
        /// </summary>
        public List<ScorecardTemplate> GetScorecardTemplatesForFilters()
        {
            var templates = new List<ScorecardTemplate>();

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    var items = sqlConnection.Query<ScorecardTemplate>("Quality_GetScorecardTemplatesForFilters", commandType: CommandType.StoredProcedure);
                    templates.AddRange(items);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetAllScorecardTemplates", "Unable to get scorecard templates", e, TraceEventType.Error);
            }

            return templates;
        }

        /// <summary>
        /// Moves a template into a folder. A null folderId is sent by Dapper as a database NULL, so
        /// passing null detaches the template from any folder.
        /// </summary>
        public void SetFolderForScorecardTemplate(int scorecardTemplateId, int? folderId)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Execute("ScorecardTemplate_SetFolder", new { scorecardid = scorecardTemplateId, folderid = folderId }, 
                        commandType: CommandType.StoredProcedure);
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SetFolderForScorecardTemplate",
                    $"Unable to set scorecard template {scorecardTemplateId} to folder id {folderId}", e, TraceEventType.Error);
            }
        }
        
        /// <summary>
        /// Returns the first row from the procedure, or null both when no template matches and when
        /// the query fails. Any extra rows are ignored.
        /// </summary>
        public ScorecardTemplate GetScorecardTemplateById(int id)
        {
            ScorecardTemplate template = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    template = sqlConnection.Query<ScorecardTemplate>("Quality_GetScorecardTemplatesForId", new { scorecardid = id }, commandType: CommandType.StoredProcedure).FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardTemplateById", $"Unable to get scorecard template ID {id}", e, TraceEventType.Error);
            }

            return template;
        }

        /// <summary>
        /// Returns an empty array when the template has no sections, but null when the query fails,
        /// so callers must check for null before iterating.
        /// </summary>
        public ScorecardTemplateSection[] GetScorecardTemplateSections(int scorecardTemplateId)
        {
            ScorecardTemplateSection[] templateSections = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    templateSections = sqlConnection.Query<ScorecardTemplateSection>("Quality_GetScorecardTemplateSectionsById", new { scorecardid = scorecardTemplateId }, commandType: CommandType.StoredProcedure).ToArray();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardTemplateSections",
                    $"Unable to get scorecard template sections for scorecard template ID {scorecardTemplateId}", e, TraceEventType.Error);
            }

            return templateSections;
        }

        /// <summary>
        /// Same contract as the section lookup: an empty list when the section has no questions,
        /// and null on a logged failure.
        /// </summary>
        public List<ScorecardTemplateSectionQuestion> GetScorecardTemplateSectionQuestions(int scorecardTemplateSectionId)
        {
            List<ScorecardTemplateSectionQuestion> templateSectionQuestions = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    templateSectionQuestions = sqlConnection.Query<ScorecardTemplateSectionQuestion>("Quality_GetScorecardTemplateSectionQuestionsById", new { scorecardsectionid = scorecardTemplateSectionId }, commandType: CommandType.StoredProcedure).ToList();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardTemplateSectionQuestions",
                    $"Unable to get scorecard template section questions for scorecard template section ID {scorecardTemplateSectionId}", e, TraceEventType.Error);
            }

            return templateSectionQuestions;
        }

        /// <summary>
        /// Loads the selectable answers for one question. The result is empty when there are none
        /// and null when the query fails.
        /// </summary>
        public List<ScorecardTemplateSectionQuestionAnswer> GetScorecardTemplateSectionQuestionAnswers(int scorecardTemplateSectionQuestionId)
        {
            List<ScorecardTemplateSectionQuestionAnswer> templateSectionQuestionAnswers = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    templateSectionQuestionAnswers = sqlConnection.Query<ScorecardTemplateSectionQuestionAnswer>("Quality_GetScorecardTemplateSectionQuestionAnswersById", new { scorecardquestionid = scorecardTemplateSectionQuestionId }, commandType: CommandType.StoredProcedure).ToList();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardTemplateSectionQuestionAnswers",
                    $"Unable to get scorecard template section question answers for scorecard template section question ID {scorecardTemplateSectionQuestionId}", e, TraceEventType.Error);
            }

            return templateSectionQuestionAnswers;
        }

        /// <summary>
        /// Loads the lookup list of question types. It returns null rather than an empty list when
        /// the procedure fails.
        /// </summary>
        public List<ScorecardTemplateSectionQuestionTypes> GetScorecardTemplateSectionQuestionTypes()
        {
            List<ScorecardTemplateSectionQuestionTypes> templateSectionQuestionTypes = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    templateSectionQuestionTypes = sqlConnection.Query<ScorecardTemplateSectionQuestionTypes>("Quality_GetScorecardTemplateSectionQuestionTypes", commandType: CommandType.StoredProcedure).ToList();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardTemplateSectionQuestionTypes",
                    "Unable to get scorecard template section question types", e, TraceEventType.Error);
            }

            return templateSectionQuestionTypes;
        }

        /// <summary>
        /// Inserts a new template when id is zero or less, otherwise updates that row. On success
        /// an insert returns the new identity and an update returns id unchanged. On failure the
        /// original id comes back, so for example a failed insert with id 0 returns 0, and callers
        /// can detect it that way.
        /// </summary>
        public int SaveScorecardTemplate(int id, string name, bool isExcludedFromReports, int templateState, DateTime dateModified, string modifiedByUserId)
        {
            var newId = id;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    if (id <= 0)
                    {
                        // The INSERT and the SELECT run in one batch so that SCOPE_IDENTITY
                        // returns the identity created by this statement. It is cast to int
                        // because SQL Server returns it as a decimal, and Query<int> needs an int
                        // column.
                        const string sql = @"
                                    INSERT INTO [ScorecardTemplates] ([IsExcludedFromReports], [TemplateState], [DateModified], [ModifiedByUserId], [Name]) VALUES (@IsExcludedFromReports, @TemplateState, @DateModified, @ModifiedByUserId, @Name);
                                    SELECT CAST(SCOPE_IDENTITY() as int)";

                        newId = sqlConnection.Query<int>(sql, new { IsExcludedFromReports = isExcludedFromReports, TemplateState = templateState, DateModified = dateModified, ModifiedByUserId = modifiedByUserId, Name = name }).Single();
                    }
                    else
                    {
                        const string sql = @"
                                    UPDATE [ScorecardTemplates] SET
                                    IsExcludedFromReports = @IsExcludedFromReports,
                                    TemplateState = @TemplateState,
                                    DateModified = @DateModified,
                                    ModifiedByUserId = @ModifiedByUserId,
                                    [Name] = @Name
                                    WHERE ScorecardTemplateID = @id";

                        // An update whose WHERE matches no row raises no error, so a stale id is
                        // returned as if the save succeeded.
                        sqlConnection.Execute(sql, new { id, IsExcludedFromReports = isExcludedFromReports, TemplateState = templateState, DateModified = dateModified, ModifiedByUserId = modifiedByUserId, Name = name });
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveScorecardTemplate", "Unable to save scorecard template", e, TraceEventType.Error);
            }

            return newId;
        }

        /// <summary>
        /// Deletes the template row directly. Errors, such as a constraint raised by rows that
        /// still refer to it, are logged and swallowed.
        /// </summary>
        public void DeleteScorecardTemplate(int id)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    const string sql = @"
                                DELETE FROM [ScorecardTemplates]
                                WHERE ScorecardTemplateID = @id";

                    sqlConnection.Execute(sql, new { id });
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardTemplate", $"Unable to delete scorecard template {id}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Same insert-or-update pattern as SaveScorecardTemplate. The update also rewrites
        /// ScorecardTemplateId, so it can move a section to another template as well as reorder or
        /// rename it.
        /// </summary>
        public int SaveScorecardTemplateSection(int id, int scorecardTemplateId, string name, int displayOrder)
        {
            var newId = id;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    if (id <= 0)
                    {
                        const string sql = @"
                                    INSERT INTO [ScorecardTemplateSections] ([ScorecardTemplateId], [DisplayOrder], [Name]) VALUES (@ScorecardTemplateId, @DisplayOrder, @Name);
                                    SELECT CAST(SCOPE_IDENTITY() as int)";

                        newId = sqlConnection.Query<int>(sql, new { ScorecardTemplateId = scorecardTemplateId, DisplayOrder = displayOrder, Name = name }).Single();
                    }
                    else
                    {
                        const string sql = @"
                                    UPDATE [ScorecardTemplateSections] SET
                                    ScorecardTemplateId = @ScorecardTemplateId,
                                    DisplayOrder = @DisplayOrder,
                                    [Name] = @Name
                                    WHERE ScorecardTemplateSectionID = @id";

                        sqlConnection.Execute(sql, new { id, ScorecardTemplateId = scorecardTemplateId, DisplayOrder = displayOrder, Name = name });
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveScorecardTemplateSection", "Unable to save scorecard template section", e, TraceEventType.Error);
            }

            return newId;
        }

        /// <summary>
        /// Deletes one section row by id. Any database error is logged and swallowed.
        /// </summary>
        public void DeleteScorecardTemplateSection(int id)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    const string sql = @"
                                DELETE FROM [ScorecardTemplateSections]
                                WHERE ScorecardTemplateSectionID = @id";

                    sqlConnection.Execute(sql, new { id });
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardTemplateSection",
                    $"Unable to delete scorecard template section {id}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Saves a question using the insert-or-update pattern keyed on id. The update can move the
        /// question to another section or change its type, order text and not-applicable flag. A
        /// failed save returns the id that was passed in.
        /// </summary>
        public int SaveScorecardTemplateSectionQuestion(int id, int scorecardTemplateSectionId, int scorecardTemplateSectionQuestionTypeId, string questionText, int displayOrder, bool allowNotApplicable)
        {
            var newId = id;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    if (id <= 0)
                    {
                        const string sql = @"
                                    INSERT INTO [ScorecardTemplateSectionQuestions] ([ScorecardTemplateSectionID], [ScorecardTemplateSectionQuestionTypeID], [DisplayOrder], [QuestionText], [AllowNotApplicable]) VALUES (@ScorecardTemplateSectionId, @ScorecardTemplateSectionQuestionTypeId, @DisplayOrder, @QuestionText, @AllowNotApplicable);
                                    SELECT CAST(SCOPE_IDENTITY() as int)";

                        newId = sqlConnection.Query<int>(sql, new
                        {
                            ScorecardTemplateSectionId = scorecardTemplateSectionId,
                            ScorecardTemplateSectionQuestionTypeId = scorecardTemplateSectionQuestionTypeId,
                            DisplayOrder = displayOrder,
                            QuestionText = questionText,
                            AllowNotApplicable = allowNotApplicable
                        }).Single();
                    }
                    else
                    {
                        const string sql = @"
                                    UPDATE [ScorecardTemplateSectionQuestions] SET
                                    ScorecardTemplateSectionID = @scorecardTemplateSectionId,
                                    ScorecardTemplateSectionQuestionTypeID = @scorecardTemplateSectionQuestionTypeId,
                                    DisplayOrder = @DisplayOrder,
                                    [QuestionText] = @questionText,
                                    AllowNotApplicable = @allowNotApplicable
                                    WHERE ScorecardTemplateSectionQuestionID = @id";

                        sqlConnection.Execute(sql, new
                        {
                            id,
                            scorecardTemplateSectionId = scorecardTemplateSectionId,
                            scorecardTemplateSectionQuestionTypeId = scorecardTemplateSectionQuestionTypeId,
                            DisplayOrder = displayOrder,
                            questionText = questionText,
                            allowNotApplicable = allowNotApplicable
                        });
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveScorecardTemplateSectionQuestion", "Unable to save scorecard template section question", e, TraceEventType.Error);
            }

            return newId;
        }

        /// <summary>
        /// Deletes one question row by id. Any database error is logged and swallowed.
        /// </summary>
        public void DeleteScorecardTemplateSectionQuestion(int id)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    const string sql = @"
                                DELETE FROM [ScorecardTemplateSectionQuestions]
                                WHERE ScorecardTemplateSectionQuestionID = @id";

                    sqlConnection.Execute(sql, new { id });
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardTemplateSectionQuestion",
                    $"Unable to delete scorecard template section question {id}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Saves one answer option for a template question, including its points value and whether
        /// choosing it fails the section or the whole scorecard. A failed save returns the id that
        /// was passed in.
        /// </summary>
        public int SaveScorecardTemplateSectionQuestionAnswer(int id, int scorecardTemplateSectionQuestionId, string answerText, bool isSectionFail, bool isScorecardFail, int pointsPossible, int displayOrder)
        {
            var newId = id;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    if (id <= 0)
                    {
                        const string sql = @"
                                    INSERT INTO [ScorecardTemplateSectionQuestionAnswers] ([ScorecardTemplateSectionQuestionID], [DisplayOrder], [PointsPossible], [IsSectionFail], [IsScorecardFail], [AnswerText]) VALUES (@ScorecardTemplateSectionQuestionID, @DisplayOrder, @PointsPossible, @IsSectionFail, @IsScorecardFail, @AnswerText);
                                    SELECT CAST(SCOPE_IDENTITY() as int)";

                        newId = sqlConnection.Query<int>(sql, new
                        {
                            ScorecardTemplateSectionQuestionId = scorecardTemplateSectionQuestionId,
                            DisplayOrder = displayOrder,
                            PointsPossible = pointsPossible,
                            IsSectionFail = isSectionFail,
                            IsScorecardFail = isScorecardFail,
                            AnswerText = answerText
                        }).Single();
                    }
                    else
                    {
                        const string sql = @"
                                    UPDATE [ScorecardTemplateSectionQuestionAnswers] SET
                                    ScorecardTemplateSectionQuestionID = @scorecardTemplateSectionQuestionId,
                                    DisplayOrder = @displayOrder,
                                    PointsPossible = @pointsPossible,
                                    [IsSectionFail] = @isSectionFail,
                                    [IsScorecardFail] = @isScorecardFail,
                                    [AnswerText] = @answerText
                                    WHERE ScorecardTemplateSectionQuestionAnswerID = @id";

                        sqlConnection.Execute(sql, new { id, scorecardTemplateSectionQuestionId = scorecardTemplateSectionQuestionId, displayOrder = displayOrder, pointsPossible = pointsPossible, isSectionFail = isSectionFail, isScorecardFail = isScorecardFail, answerText = answerText });
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveScorecardTemplateSectionQuestionAnswer", "Unable to save scorecard template section question answer", e, TraceEventType.Error);
            }

            return newId;
        }

        /// <summary>
        /// Deletes one answer option by id. Any database error is logged and swallowed.
        /// </summary>
        public void DeleteScorecardTemplateSectionQuestionAnswer(int id)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    const string sql = @"
                                DELETE FROM [ScorecardTemplateSectionQuestionAnswers]
                                WHERE ScorecardTemplateSectionQuestionAnswerID = @id";

                    sqlConnection.Execute(sql, new { id });
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardTemplateSectionQuestionAnswer",
                    $"Unable to delete scorecard template section question answer {id}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Looks up a scorecard by tracking number when it is greater than zero, and otherwise by
        /// reference number. For example, trackingNumber 0 with referenceNumber "R1" searches only
        /// ReferenceNumber. SingleOrDefault gives null for no match; more than one match throws,
        /// which is caught here, so that case also ends as null.
        /// </summary>
        public ScorecardData GetScorecardDataForTrackingOrReferenceNumber(int trackingNumber, string referenceNumber)
        {
            ScorecardData scorecardData = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    scorecardData = trackingNumber > 0
                        ? sqlConnection.Query<ScorecardData>("SELECT * FROM Scorecards WHERE TrackingNumber = @trackingNumber", new { trackingNumber = trackingNumber }).SingleOrDefault()
                        : sqlConnection.Query<ScorecardData>("SELECT * FROM Scorecards WHERE ReferenceNumber = @referenceNumber", new { referenceNumber = referenceNumber }).SingleOrDefault();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardDataForTrackingOrReferenceNumber", "Unable to get scorecard data", e, TraceEventType.Error);
            }

            return scorecardData;
        }

        /// <summary>
        /// Returns every section row of one scorecard, with an empty list when there are none and
        /// null when the query fails.
        /// </summary>
        public List<ScorecardSectionData> GetScorecardSectionDataForScorecardId(int id)
        {
            List<ScorecardSectionData> scorecardSectionData = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    scorecardSectionData = sqlConnection.Query<ScorecardSectionData>("SELECT * FROM ScorecardSections WHERE ScorecardID = @id", new { id = id }).ToList();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardSectionDataForScorecardId", $"Unable to get scorecard section data: {id}", e, TraceEventType.Error);
            }

            return scorecardSectionData;
        }

        /// <summary>
        /// Joins answers to their sections so that all answers of one scorecard, across all its
        /// sections, come back in a single query. The result is null on failure.
        /// </summary>
        public List<ScorecardSectionQuestionAnswerData> GetScorecardSectionQuestionAnswerDataForScorecardId(int id)
        {
            List<ScorecardSectionQuestionAnswerData> scorecardSectionQuestionAnswerData = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    scorecardSectionQuestionAnswerData = sqlConnection.Query<ScorecardSectionQuestionAnswerData>("SELECT ssqa.* FROM ScorecardSectionQuestionAnswers ssqa INNER JOIN ScorecardSections ss ON ssqa.ScorecardSectionID = ss.ScorecardSectionId WHERE ss.ScorecardID = @id", new { id = id }).ToList();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardSectionQuestionAnswerDataForScorecardId", $"Unable to get scorecard section question answer data: {id}", e, TraceEventType.Error);
            }

            return scorecardSectionQuestionAnswerData;
        }

        /// <summary>
        /// Loads a scorecard through a stored procedure. It returns null when nothing matches, when
        /// more than one row comes back (SingleOrDefault throws and the catch swallows it), or on
        /// any other error.
        /// </summary>
        public ScorecardData GetScorecardDataById(int scorecardId)
        {
            ScorecardData scorecardData = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    scorecardData = sqlConnection.Query<ScorecardData>("Quality_GetScorecardDataById",
                        new {scorecardId}, commandType: CommandType.StoredProcedure).SingleOrDefault();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardDataById", $"Unable to get scorecard data: {scorecardId}", e, TraceEventType.Error);
            }

            return scorecardData;
        }

        /// <summary>
        /// Reports true whenever the procedure runs without throwing, even if no scorecard had that
        /// id. It reports false only when an exception was caught and logged.
        /// </summary>
        public bool DeleteScorecardById(int scorecardId)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    sqlConnection.Execute("Quality_DeleteScorecard",
                        new {scorecardId}, commandType: CommandType.StoredProcedure);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardById", $"Unable to delete scorecard id: {scorecardId}", e, TraceEventType.Error);
                return false;
            }
        }
        
        /// <summary>
        /// Saves a scorecard, then records a history row, then maintains the review link if one is
        /// given. The statements run one after another on the same connection without a
        /// transaction. So if the history or review statement throws, the scorecard row written
        /// before it stays, and its id is still returned because newId was already set.
        /// </summary>
        public int SaveScorecard(int id, int scorecardTemplateId, int scorecardState, bool isFlagged, bool isFailed, int pointsPossible, int pointsEarned, int pointsNotApplicable,
            int? trackingNumber, string referenceNumber, DateTime dateModified, string modifiedByUserId, string nonTraceUserBeingReviewed, string comments, int? scorecardBeingReviewed = null,
            string referenceUserId = null, bool? referenceUserIsExternal = null, DateTime? referenceDate = null)
        {
            var newId = id;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    // A new scorecard is inserted with all its fields, including the optional
                    // reference user and date, which go in as NULL when left at their defaults.
                    if (id <= 0)
                    {
                        const string sql = @"
                                    INSERT INTO [Scorecards] ([ScorecardTemplateID], [ScorecardState], [IsFlagged], [IsFailed], [PointsPossible], [PointsEarned], [PointsNotApplicable], [TrackingNumber], [ReferenceNumber], [DateModified], [ModifiedByUserID], [NonTraceUserBeingReviewed], [Comments], [ReferenceUserId], [ReferenceUserIsExternal], [ReferenceDate]) VALUES (@scorecardTemplateId, @scorecardState, @isFlagged, @isFailed, @pointsPossible, @pointsEarned, @pointsNotApplicable, @trackingNumber, @referenceNumber, @dateModified, @modifiedByUserId, @nonTraceUserBeingReviewed, @comments, @referenceUserId, @referenceUserIsExternal, @referenceDate);
                                    SELECT CAST(SCOPE_IDENTITY() as int)";

                        newId = sqlConnection.Query<int>(sql, new
                        {
                            scorecardTemplateId = scorecardTemplateId,
                            scorecardState = scorecardState,
                            isFlagged = isFlagged,
                            isFailed = isFailed,
                            pointsPossible = pointsPossible,
                            pointsEarned = pointsEarned,
                            pointsNotApplicable = pointsNotApplicable,
                            trackingNumber = trackingNumber,
                            referenceNumber = referenceNumber,
                            dateModified = dateModified,
                            modifiedByUserId = modifiedByUserId,
                            nonTraceUserBeingReviewed = nonTraceUserBeingReviewed,
                            comments = comments,
                            referenceUserId = referenceUserId,
                            referenceUserIsExternal = referenceUserIsExternal,
                            referenceDate = referenceDate
                        }).Single();
                    }
                    else
                    {
                        const string sql = @"
                                    UPDATE [Scorecards] SET
                                    [ScorecardTemplateID] = @scorecardTemplateId,
                                    [ScorecardState] = @scorecardState,
                                    [IsFlagged] = @isFlagged,
                                    [IsFailed] = @isFailed,
                                    [PointsPossible] = @pointsPossible,
                                    [PointsEarned] = @pointsEarned,
                                    [PointsNotApplicable] = @pointsNotApplicable,
                                    [TrackingNumber] = @trackingNumber,
                                    [ReferenceNumber] = @referenceNumber,
                                    [DateModified] = @dateModified,
                                    [ModifiedByUserID] = @modifiedByUserId,
                                    [NonTraceUserBeingReviewed] = @nonTraceUserBeingReviewed,
                                    [Comments] = @comments,
                                    [ReferenceUserId] = @referenceUserId,
                                    [ReferenceUserIsExternal] = @referenceUserIsExternal,
                                    [ReferenceDate] = @referenceDate
                                    WHERE ScorecardID = @id";

                        sqlConnection.Execute(sql, new
                        {
                            id = id,
                            scorecardTemplateId = scorecardTemplateId,
                            scorecardState = scorecardState,
                            isFlagged = isFlagged,
                            isFailed = isFailed,
                            pointsPossible = pointsPossible,
                            pointsEarned = pointsEarned,
                            pointsNotApplicable = pointsNotApplicable,
                            trackingNumber = trackingNumber,
                            referenceNumber = referenceNumber,
                            dateModified = dateModified,
                            modifiedByUserId = modifiedByUserId,
                            nonTraceUserBeingReviewed = nonTraceUserBeingReviewed,
                            comments = comments,
                            referenceUserId = referenceUserId,
                            referenceUserIsExternal = referenceUserIsExternal,
                            referenceDate = referenceDate
                        });
                    }

                    // A history row is written on every save, insert or update, using newId so
                    // that it points at the freshly created row on an insert. Its state and date
                    // match what was just written to the scorecard.
                    const string sqlHistory = @"INSERT INTO [ScorecardHistory] (ScorecardId, StateType, DateChange, UserChanged, ChangesMade) VALUES(@scorecardId, @scorecardState, @dateModified, @modifiedByUserId, NULL)";
                    sqlConnection.Execute(sqlHistory, new { scorecardId = newId, scorecardState, dateModified = dateModified, modifiedByUserId = modifiedByUserId });

                    //handle Scorecard Review
                    if (id <= 0 && scorecardBeingReviewed != null)
                    {
                        const string sqlReviews = @"INSERT INTO [ScorecardReviews] (ScorecardBeingReviewedID, ScorecardUsedForReviewID, DateReviewed, UserID) VALUES(@scorecardBeingReviewedId, @reviewScorecardId, @dateReviewed, @userId)";
                        sqlConnection.Execute(sqlReviews, new { scorecardBeingReviewedId = scorecardBeingReviewed.Value, reviewScorecardId = newId, dateReviewed = dateModified, userId = modifiedByUserId });
                    }
                    else if (id > 0 && scorecardBeingReviewed != null)
                    {
                        const string sqlReviews = @"UPDATE [ScorecardReviews] SET DateReviewed = @dateReviewed, UserId = @userId WHERE ScorecardBeingReviewedID = @scorecardBeingReviewedId AND ScorecardUsedForReviewID = @reviewScorecardId";
                        sqlConnection.Execute(sqlReviews, new { scorecardBeingReviewedId = scorecardBeingReviewed.Value, reviewScorecardId = newId, dateReviewed = dateModified, userId = modifiedByUserId });
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveScorecard", "Unable to save scorecard", e, TraceEventType.Error);
            }

            return newId;
        }

        /// <summary>
        /// Saves one section of a filled-in scorecard. parentId is the owning ScorecardID and
        /// templateSectionId is the template section it answers. The usual insert-or-update rule on
        /// id applies, and a failure returns the id that was passed in.
        /// </summary>
        public int SaveScorecardSection(int id, int parentId, int templateSectionId, string comments)
        {
            var newId = id;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    if (id <= 0)
                    {
                        const string sql = @"
                                    INSERT INTO [ScorecardSections] ([ScorecardID], [ScorecardTemplateSectionID], [Comments]) VALUES (@parentId, @templateSectionId, @comments);
                                    SELECT CAST(SCOPE_IDENTITY() as int)";

                        newId = sqlConnection.Query<int>(sql, new { parentId = parentId, templateSectionId = templateSectionId, comments = comments }).Single();
                    }
                    else
                    {
                        const string sql = @"
                                    UPDATE [ScorecardSections] SET
                                    [ScorecardID] = @parentId,
                                    [ScorecardTemplateSectionID] = @templateSectionId,
                                    [Comments] = @comments
                                    WHERE ScorecardSectionID = @id";

                        sqlConnection.Execute(sql, new { id = id, parentId = parentId, templateSectionId = templateSectionId, comments = comments });
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveScorecardSection", "Unable to save scorecard section", e, TraceEventType.Error);
            }

            return newId;
        }

        /// <summary>
        /// Saves one answer within a scorecard section. parentId is the ScorecardSectionID, and
        /// bookmark is optional and stored as NULL when omitted.
        /// </summary>
        public int SaveScorecardSectionQuestionAnswer(int id, int parentId, int templateSectionQuestionId, int selectedScorecardTemplateSectionQuestionAnswerId, bool isNotApplicable, string comments, float? bookmark = null)
        {
            var newId = id;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    if (id <= 0)
                    {
                        const string sql = @"
                                    INSERT INTO [ScorecardSectionQuestionAnswers] ([ScorecardSectionID], [ScorecardTemplateSectionQuestionID], [ScorecardTemplateSectionQuestionAnswerID], [IsNotApplicable], [Comments], [Bookmark]) VALUES (@parentId, @templateSectionQuestionId, @selectedScorecardTemplateSectionQuestionAnswerId, @isNotApplicable, @comments, @bookmark);
                                    SELECT CAST(SCOPE_IDENTITY() as int)";

                        // A selected answer id of 0 means no answer was chosen and is stored as
                        // NULL. For example, 0 becomes NULL while 17 is stored as 17. The update
                        // branch applies the same conversion.
                        newId = sqlConnection.Query<int>(sql, new { parentId = parentId, templateSectionQuestionId = templateSectionQuestionId, selectedScorecardTemplateSectionQuestionAnswerId = selectedScorecardTemplateSectionQuestionAnswerId == 0 ? (int?)null : selectedScorecardTemplateSectionQuestionAnswerId, isNotApplicable = isNotApplicable, comments = comments, bookmark = bookmark }).Single();
                    }
                    else
                    {
                        const string sql = @"
                                    UPDATE [ScorecardSectionQuestionAnswers] SET
                                    [ScorecardSectionID] = @parentId,
                                    [ScorecardTemplateSectionQuestionID] = @templateSectionQuestionId,
                                    [ScorecardTemplateSectionQuestionAnswerID] = @selectedScorecardTemplateSectionQuestionAnswerId,
                                    [IsNotApplicable] = @isNotApplicable,
                                    [Comments] = @comments,
                                    [Bookmark] = @bookmark
                                    WHERE ScorecardSectionQuestionAnswerID = @id";

                        sqlConnection.Execute(sql, new { id = id, parentId = parentId, templateSectionQuestionId = templateSectionQuestionId, selectedScorecardTemplateSectionQuestionAnswerId = selectedScorecardTemplateSectionQuestionAnswerId == 0 ? (int?)null : selectedScorecardTemplateSectionQuestionAnswerId, isNotApplicable = isNotApplicable, comments = comments, bookmark = bookmark });
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.SaveScorecardSectionQuestionAnswer", "Unable to save scorecard section question answer", e, TraceEventType.Error);
            }

            return newId;
        }

        #endregion

        #region ScorecardTemplateMapping
        
        /// <summary>
        /// Reads every mapping with an explicit column list. The result is null on failure rather
        /// than empty.
        /// </summary>
        public List<ScorecardTemplateMapping> GetScorecardTemplateMappings()
        {
            List<ScorecardTemplateMapping> templateMappings = null;

            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    templateMappings = sqlConnection.Query<ScorecardTemplateMapping>("SELECT ScorecardTemplateMappingID, ScorecardTemplateID, TeamID, MappingTransactionTypeID FROM ScorecardTemplateMappings").ToList();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardTemplateMappings", "Unable to get scorecard template mappings", e, TraceEventType.Error);
            }

            return templateMappings;
        }

        /// <summary>
        /// Inserts a mapping and returns its new identity. Unlike the save methods, a failure
        /// returns -1 rather than the input. A null mappingTransactionTypeId is stored as NULL.
        /// </summary>
        public int CreateScorecardTemplateMapping(int scorecardTemplateId, string teamId, int? mappingTransactionTypeId)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    const string sql = @"
                                INSERT INTO [ScorecardTemplateMappings] ([ScorecardTemplateID], [TeamID], [MappingTransactionTypeID]) VALUES (@scorecardTemplateId, @teamId, @mappingTransactionTypeId);
                                SELECT CAST(SCOPE_IDENTITY() as int)";

                    return sqlConnection.Query<int>(sql, new { scorecardTemplateId, teamId, mappingTransactionTypeId }).Single();
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.CreateScorecardTemplateMapping",
                    "Unable to save scorecard template mapping section", e, TraceEventType.Error);
                return -1;
            }
        }

        /// <summary>
        /// Deletes one mapping row by id. Any database error is logged and swallowed.
        /// </summary>
        public void DeleteScorecardTemplateMapping(int id)
        {
            try
            {
                using (var sqlConnection = new SqlConnection(ConnectionString))
                {
                    const string sql = @"
                                DELETE FROM [ScorecardTemplateMappings]
                                WHERE ScorecardTemplateMappingID = @id";

                    sqlConnection.Execute(sql, new { id });
                }
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardTemplateMapping",
                    $"Unable to delete scorecard template mapping {id}", e, TraceEventType.Error);
            }
        }

        #endregion

        #region Scorecard Review
        
        /// <summary>
        /// Finds which scorecard the given scorecard was used to review. The result is null when it
        /// is not a review. SingleOrDefault throws if more than one link row exists, and nothing
        /// here catches that or a connection failure.
        /// </summary>
        public int? GetReviewedScorecardId(int scorecardId)
        {
            using (var sqlConnection = new SqlConnection(ConnectionString))
            {
                return sqlConnection.Query<int?>(
                        "SELECT ScorecardBeingReviewedID FROM ScorecardReviews WHERE ScorecardUsedForReviewID = @scorecardId", new { scorecardId = scorecardId })
                    .SingleOrDefault();
            }
        }

        #endregion

        #region Reference User Support
        
        /// <summary>
        /// The using declaration disposes the connection when the method returns. Dapper buffers
        /// query results by default, so all rows are already read into memory by then. Errors are
        /// not caught.
        /// </summary>
        public IEnumerable<ExternalTeam> GetTeamsForReferenceSetup()
        {
            using var sqlConnection = new SqlConnection(ConnectionString);
            return sqlConnection.Query<ExternalTeam>("ExternalEntities_GetTeamsForSetup",
                commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Returns all external users from the stored procedure. Exceptions reach the caller.
        /// </summary>
        public IEnumerable<ExternalUser> GetAllExternalUsers()
        {
            using var sqlConnection = new SqlConnection(ConnectionString);
            return sqlConnection.Query<ExternalUser>("ExternalEntities_GetAllUsers",
                commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Lists the external users tied to a team, passed as teamId. Exceptions reach the caller.
        /// </summary>
        public IEnumerable<ExternalUser> GetExternalUsersForTraceTeam(string teamId)
        {
            var newUserModel = new {teamId = teamId};
            using var sqlConnection = new SqlConnection(ConnectionString);
            return sqlConnection.Query<ExternalUser>("ExternalEntities_GetUsersForTraceTeams",
                newUserModel, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Same shape as the trace-team lookup but calls the external-team procedure. The team id
        /// is still passed as a string.
        /// </summary>
        public IEnumerable<ExternalUser> GetExternalUsersForExternalTeam(string teamId)
        {
            var newUserModel = new {teamId = teamId};
            using var sqlConnection = new SqlConnection(ConnectionString);
            return sqlConnection.Query<ExternalUser>("ExternalEntities_GetUsersForExternalTeams",
                newUserModel, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Creates an external team by name. There is no return value and no catch, so a failure
        /// surfaces as an exception.
        /// </summary>
        public void AddExternalTeam(string teamName)
        {
            var newTeamModel = new {teamName = teamName};
            using var sqlConnection = new SqlConnection(ConnectionString);
            sqlConnection.Execute("ExternalEntities_CreateExternalTeam",
                newTeamModel, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Deletes an external team by its id. Exceptions reach the caller.
        /// </summary>
        public void DeleteExternalTeam(string teamId)
        {
            var obj = new {teamId = teamId};
            using var sqlConnection = new SqlConnection(ConnectionString);
            sqlConnection.Execute("ExternalEntities_DeleteExternalTeam",
                obj, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Creates an external user linked to a trace team and, optionally, an external team. A
        /// null externalTeamId is sent as NULL.
        /// </summary>
        public void AddExternalUser(string firstName, string lastName, string email, string traceTeamId, int? externalTeamId)
        {
            var newUserModel = new
            {
                firstName = firstName,
                lastName = lastName,
                email = email,
                traceTeamId = traceTeamId,
                externalTeamId = externalTeamId
            };
            using var sqlConnection = new SqlConnection(ConnectionString);
            sqlConnection.Execute("ExternalEntities_CreateExternalUser",
                newUserModel, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Deletes an external user by id. Exceptions reach the caller.
        /// </summary>
        public void DeleteExternalUser(string userId)
        {
            var obj = new {userId = userId};
            using var sqlConnection = new SqlConnection(ConnectionString);
            sqlConnection.Execute("ExternalEntities_DeleteExternalUser",
                obj, commandType: CommandType.StoredProcedure);
        }

        /// <summary>
        /// Searches reference users by a free-text phrase. Matching is done entirely inside the
        /// stored procedure.
        /// </summary>
        public IEnumerable<ReferenceScorecardUser> SearchReferenceUsersByPhrase(string searchPhrase)
        {
            var searchObj = new {searchPhrase = searchPhrase};
            using var sqlConnection = new SqlConnection(ConnectionString);
            return sqlConnection.Query<ReferenceScorecardUser>("ExternalEntities_SearchUsersByPhrase",
                searchObj, commandType: CommandType.StoredProcedure);
        }
        
        /// <summary>
        /// Picks one of two procedures by userIsExternal, so the same id string is looked up either
        /// among trace users or among external users. The first row is returned, or null when there
        /// is none.
        /// </summary>
        public ReferenceScorecardUser GetReferenceUserById(string userId, bool userIsExternal)
        {
            var sprocName = "ExternalEntities_GetReferenceTraceUserById";
            if(userIsExternal)
                sprocName = "ExternalEntities_GetReferenceExternalUserById";
            
            var obj = new {id = userId};
            using var sqlConnection = new SqlConnection(ConnectionString);
            return sqlConnection.Query<ReferenceScorecardUser>(sprocName,
                obj, commandType: CommandType.StoredProcedure).FirstOrDefault();
        }

        #endregion

        #region Scorecard Attachment Support
        
        /// <summary>
        /// Deletes an attachment record by id. Errors are logged and swallowed, so the caller gets
        /// no signal of failure.
        /// </summary>
        public void DeleteScorecardAttachment(int id)
        {
            try
            {
                using var sqlConnection = new SqlConnection(ConnectionString);
                sqlConnection.Execute("ScorecardAttachments_DeleteAttachment",
                    new {id}, commandType: CommandType.StoredProcedure);
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.DeleteScorecardAttachment",
                    $"Unable to delete scorecard attachment {id}", e, TraceEventType.Error);
            }
        }
        
        /// <summary>
        /// Records an attachment row for a scorecard. fileKey is stored alongside the file name,
        /// and the file content itself is not handled here.
        /// </summary>
        public void AddScorecardAttachment(int scorecardId, string filename, DateTime dateModified, string userId, string fileKey)
        {
            var newObj = new
            {
                scorecardId = scorecardId,
                filename = filename,
                dateModified = dateModified,
                userId = userId,
                fileKey = fileKey
            };

            try
            {
                using var sqlConnection = new SqlConnection(ConnectionString);
                sqlConnection.Execute("ScorecardAttachments_CreateAttachment",
                    newObj, commandType: CommandType.StoredProcedure);
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.AddScorecardAttachment",
                    $"Unable add scorecard attachment to scorecard {scorecardId}", e, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Returns the attachments of one scorecard. On failure it logs and returns an empty list,
        /// so callers never receive null from this method.
        /// </summary>
        public List<ScorecardAttachment> GetScorecardAttachments(int scorecardId)
        {
            try
            {
                using var sqlConnection = new SqlConnection(ConnectionString);
                return sqlConnection.Query<ScorecardAttachment>("ScorecardAttachments_GetAllAttachmentByScorecardId",
                    new {scorecardId}, commandType: CommandType.StoredProcedure)
                    .ToList();
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardAttachments",
                    $"Unable get scorecard attachments for scorecard {scorecardId}", e, TraceEventType.Error);
                return new List<ScorecardAttachment>();
            }
        }

        /// <summary>
        /// Returns the attachment, or null when none matches the id or when the query fails.
        /// </summary>
        public ScorecardAttachment GetScorecardAttachmentById(int scorecardAttachmentId)
        {
            try
            {
                using var sqlConnection = new SqlConnection(ConnectionString);
                return sqlConnection.Query<ScorecardAttachment>("ScorecardAttachments_GetScorecardAttachmentById",
                        new {id = scorecardAttachmentId}, commandType: CommandType.StoredProcedure)
                    .FirstOrDefault();
            }
            catch (Exception e)
            {
                Log.LogException(ApplicationEnum.Tracker, "QualityDataAccess.GetScorecardAttachmentById",
                    $"Unable get scorecard attachment ID {scorecardAttachmentId}", e, TraceEventType.Error);
                return null;
            }
        }
        #endregion
    }
}
