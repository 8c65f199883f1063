/*
 * Runs the actions of a scheduled task in order: it loads the task's actions and, by each action's
 * Type string, either sets a stored file's status, mails a message template to the students of a
 * school and file, or builds one PDF report and mails it to a single address. ProcessScheduleTask
 * is the only public entry. The three action methods receive the task's SchoolID and LinkID, used
 * as a file id, plus the caller's userContext, which goes to every data call. Both mailing paths
 * end in SaveEmail, which hands subject, content, recipients and any attachments to Emailing.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using SelteRia.Messaging;
using static SelteRia.Messaging.Types;
using SelteRia.Model.ScheduledTasks;
using TordaLio;
using SelteRia.Configuration;
using Task = SelteRia.Model.ScheduledTasks.Task;
using Action = SelteRia.Model.ScheduledTasks.Action;

namespace SelteRia.Business.WebPreferences
{
    public class TaskProcessing
    {

        /// <summary>
        /// Static, so each constructor call replaces the logger used by every instance already
        /// built, not only the new one.
        /// </summary>
        private static ILogger _logger;

        public TaskProcessing(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Actions run one after another, each awaited before the next starts, and nothing here
        /// catches an exception, so a failing action leaves the later ones unrun. The string switch
        /// is case-sensitive, and any type other than "Status", "Email" or "Report" is only logged
        /// as started and finished.
        /// </summary>
        public async System.Threading.Tasks.Task ProcessScheduleTask(Task task, int userContext)
        {
            // task.ID selects the actions, while the task itself supplies the school and file ids
            // that every action uses.
            var actions = await TasksData.GetActions(task.ID, userContext);

            foreach (var action in actions)
            {
                _logger.LogInformation($"Scheduled Task {task.ID} {task.Name} started, status {action.Type}");

                switch (action.Type)
                {
                    // LinkID is passed where a file id is expected, in all three branches.
                    case "Status": await FileStatusAction(task.LinkID, action, userContext); break;
                    case "Email": await EmailAction(task.SchoolID, task.LinkID, action, userContext); break;
                    case "Report": await ReportAction(task.SchoolID, task.LinkID, action, userContext); break;
                }

                _logger.LogInformation($"Scheduled Task {task.ID} finished");
            }
        }

        /// <summary>
        /// A missing file is logged and skipped without error, so the task goes on to its next
        /// action.
        /// </summary>
        private async System.Threading.Tasks.Task FileStatusAction(int fileId, Action action, int userContext)
        {
            _logger.LogInformation($"Scheduled Task > FileStatusAction, fileId: {fileId}"); 

            var file = await FileData.GetWP_File(fileId, userContext);

            if (file != null)
            {
                // Only Status is changed on the loaded record before it is handed back to
                // UpdateWP_File.
                file.Status = action.Status;

                await FileData.UpdateWP_File(file, userContext);

                _logger.LogInformation("Scheduled Task - file '" + file.Name + "' updated");
            }
            else _logger.LogInformation("Scheduled Task - file not found");
        }

        /// <summary>
        /// Looks up the template by the action's TemplateID for this school, then collects student
        /// ids for the school and file and mails the template to all of them as Student recipients.
        /// </summary>
        private async System.Threading.Tasks.Task EmailAction(int schoolId, int fileId, Action action, int userContext)
        {
            var template = await Messaging.Messaging.GetMessageTemplate(schoolId, action.TemplateID, userContext);

            // An empty Filter string yields null rather than a Filter built from an empty string,
            // so GetStudentIds gets no filter object; ReportAction uses the same rule.
            Filter filters = action.Filter.Length > 0 ? new Filter(action.Filter) : null;
            var studentIds = await StudentData.GetStudentIds(schoolId, fileId, userContext, filters);

            // Each id is cast to int as it becomes a recipient, one recipient per id, so a
            // repeated id gives a repeated recipient.
            var recipients = studentIds.Select(id => new MessageRecipient() { RecipientID = (int)id, RecipientType = RecipientType.Student }).ToList();
            
            _logger.LogInformation($"Notifying {studentIds.Count()} students with template {template.Name}");

            // The template's Subject serves as both title and subject, and no attachments are
            // passed, so SaveEmail falls back to its null default.
            await SaveEmail(template.Subject, template.Subject, template.Body, recipients);
        }

        /// <summary>
        /// Loads the file and school, builds the PDF for the report type chosen by
        /// action.TemplateID, and mails it as an attachment to the one address in action.Recipient.
        /// </summary>
        private async System.Threading.Tasks.Task ReportAction(int schoolId, int fileId, Action action, int userContext)
        {
            _logger.LogInformation($"Scheduled Task > ReportAction, schoolId: {schoolId}, fileId: {fileId}");

            byte[] reportPdf = null;
            string reportName = "Report";
            string fileName = "Report.pdf";

            var file = await FileData.GetWP_File(fileId, userContext);
            // The file check comes before the school lookup, so a missing file ends the action
            // without loading the school or building anything.
            if (file == null)
            {
                _logger.LogInformation("Scheduled Task - file not found");
                return;
            }
            var school = await SchoolData.GetSchool(schoolId, userContext);

            // Built once for all report types, but only six data loaders take it: Selection Rules,
            // Student Instructions, Student Status, Students And Preferences, Submitted Student
            // Receipts and Completed Subject and Preferences; the others ignore the action's
            // filter.
            Filter filter = action.Filter.Length > 0 ? new Filter(action.Filter) : null;

            // Here TemplateID names a report type, not a message template as in EmailAction. Each
            // case takes the same three steps: set a display name, derive the file name from it,
            // then load the data for fileId and pass it to GenerateReport with the school's name
            // and the display name.
            switch (action.TemplateID)
            {
                case (int)ReportData.ReportTypes.PreferenceGroupsReport:
                    reportName = "Preference Groups";
                    // Spaces become underscores, so "Preference Groups" gives
                    // "Preference_Groups.pdf".
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var preferenceGroupsReportData = await ReportData.PreferenceGroupsReportData(fileId, userContext);
                    reportPdf = await new PreferenceGroupsReport().GenerateReport(preferenceGroupsReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.SubjectRulesReport:
                    reportName = "Selection Rules";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var SubjectRulesReportData = await ReportData.SubjectRulesReportData(fileId, userContext, filter);
                    reportPdf = await new SubjectRulesReport().GenerateReport(SubjectRulesReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.CompletedSubjectsReport:
                    reportName = "Completed Subjects";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var CompletedSubjectsReportData = await ReportData.CompletedSubjectsReportData(fileId, userContext);
                    reportPdf = await new CompletedSubjectsReport().GenerateReport(CompletedSubjectsReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.SubjectDescriptionsReport:
                    reportName = "Subject Descriptions";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var SubjectDescriptionsReportData = await ReportData.SubjectDescriptionsReportData(fileId, userContext);
                    reportPdf = await new SubjectDescriptionsReport().GenerateReport(SubjectDescriptionsReportData, fileName, school.Name, reportName);
                    break;

                // The case is StudentAccessGuides, but the display name and report class are
                // Student Instructions.
                case (int)ReportData.ReportTypes.StudentAccessGuides:
                    reportName = "Student Instructions";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var StudentInstructionsReportData = await ReportData.StudentInstructionsReportData(fileId, userContext, filter);
                    reportPdf = await new StudentInstructionsReport().GenerateReport(StudentInstructionsReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.StudentDetailsReport:
                    reportName = "Student Details";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var StudentDetailsReportData = await ReportData.StudentDetailsReportData(fileId, userContext);
                    reportPdf = await new StudentDetailsReport().GenerateReport(StudentDetailsReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.StudentStatusReport:
                    reportName = "Student Status";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var StudentStatusReportData = await ReportData.StudentStatusReportData(fileId, userContext, filter);
                    reportPdf = await new StudentStatusReport().GenerateReport(StudentStatusReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.StudentandPreferencesReport:
                    reportName = "Students And Preferences";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var StudentsAndPreferencesReportData = await ReportData.StudentsAndPreferencesReportData(fileId, userContext, filter);
                    reportPdf = await new StudentsAndPreferencesReport().GenerateReport(StudentsAndPreferencesReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.AllReceiptsbyStudentReport:
                    reportName = "All Receipts By Student";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var AllReceiptsByStudentReportData = await ReportData.AllReceiptsByStudentReportData(fileId, userContext);
                    reportPdf = await new AllReceiptsByStudentReport().GenerateReport(AllReceiptsByStudentReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.TextEntryandPreferencesReport:
                    reportName = "Text Entry And Preferences";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var TextEntryAndPreferencesReportData = await ReportData.TextEntryAndPreferencesReportData(fileId, userContext);
                    reportPdf = await new TextEntryAndPreferencesReport().GenerateReport(TextEntryAndPreferencesReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.TextEntryListing:
                    reportName = "Text Entry Listing";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var TextEntryListingReportData = await ReportData.TextEntryListingReportData(fileId, userContext);
                    reportPdf = await new TextEntryListingReport().GenerateReport(TextEntryListingReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.SubmittedStudentReceipts:
                    reportName = "Submitted Student Receipts";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var SubmittedStudentReceiptsReportData = await ReportData.SubmittedStudentReceiptsReportData(fileId, userContext, filter);
                    reportPdf = await new SubmittedStudentReceiptsReport().GenerateReport(SubmittedStudentReceiptsReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.TalliesReport:
                    reportName = "Tallies";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var TalliesReportData = await ReportData.TalliesReportData(fileId, userContext);
                    reportPdf = await new TalliesReport().GenerateReport(TalliesReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.WaitListedSubjectsReport:
                    reportName = "Wait Listed Subjects";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var WaitListedSubjectsReportData = await ReportData.WaitListedSubjectsReportData(fileId, userContext);
                    reportPdf = await new WaitListedSubjectsReport().GenerateReport(WaitListedSubjectsReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.StudentPreferencesbySubjectReport:
                    reportName = "Student Preferences by Subject";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var StudentPreferencesbySubjectReportData = await ReportData.StudentPreferencesbySubjectReportData(fileId, userContext);
                    reportPdf = await new StudentPreferencesbySubjectReport().GenerateReport(StudentPreferencesbySubjectReportData, fileName, school.Name, reportName);
                    break;

                case (int)ReportData.ReportTypes.CompletedSubjectsandPreferencesReport:
                    // The display name has "Subject" in the singular, so the file is
                    // "Completed_Subject_and_Preferences.pdf" and the mail subject uses the same
                    // wording.
                    reportName = "Completed Subject and Preferences";
                    fileName = reportName.Replace(' ', '_') + ".pdf";
                    var CompletedSubjectandPreferencesReportData = await ReportData.CompletedSubjectandPreferencesReportData(fileId, userContext, filter);
                    reportPdf = await new CompletedSubjectandPreferencesReport().GenerateReport(CompletedSubjectandPreferencesReportData, fileName, school.Name, reportName);
                    break;

                // A TemplateID outside 1 to 16 makes no report, so nothing is mailed.
                default:
                    _logger.LogInformation($"Scheduled Task - no report {action.TemplateID}");
                    return;
            }

            // Reached only after a case has run, so reportName, fileName and reportPdf all hold
            // the chosen report's values rather than their starting ones.
            _logger.LogInformation($"Scheduled Task - reportName: {reportName}, fileName: {fileName}, reportPdf.length: {reportPdf.Length}");

            // The file name appears in quotes, so a file called Year 10 gives a body ending with
            // "Year 10" is attached.
            string emailContent = "An automated report from Preferences Manager for the file \"" + file.Name + "\" is attached.";

            var attachements = new List<MessageAttachment>() { new MessageAttachment() { Title = fileName, Content = reportPdf, Mime = "application/pdf" } };
            // A single recipient: action.Recipient goes in CustomTarget with RecipientType.User
            // and no RecipientID, unlike the student recipients in EmailAction.
            List<MessageRecipient> recipeint = new List<MessageRecipient>() { new MessageRecipient() { CustomTarget = action.Recipient, RecipientType = RecipientType.User }};

            // The title is the report name alone, while the subject adds the file name, so file
            // "Year 10" with the Tallies report gives the subject "Year 10 - Tallies".
            await SaveEmail(reportName, file.Name + " - " + reportName, emailContent, recipeint, attachements);
        }

        /// <summary>
        /// Shared sender for both mailing paths; attachments stays null for template emails.
        /// </summary>
        private async System.Threading.Tasks.Task SaveEmail(string title, string subject, string content, List<MessageRecipient> recipients, List<MessageAttachment> attachments = null)
        {
            // Subject is passed before title here, the reverse of this method's own parameter
            // order, and the fifth argument is always null.
            await Emailing.SendGenericEmailTemplate(subject, title, content, recipients, null, attachments);
            // Logged only after SendGenericEmailTemplate completes; if the call throws, this line
            // is skipped and the exception reaches ProcessScheduleTask.
            _logger.LogInformation("Scheduled Task > email stored to DB");
        }
    }
}
