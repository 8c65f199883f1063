/*
 * Prints, one page per student, the primary receipt: its owner, code, totals, submission details,
 * preference and reserve lists, answers to text questions, and the student group's receipt
 * instructions. Unlike the other reports, it also supplies _jsFunctions, JavaScript helpers the
 * template calls by name. SubjectTotal, UnitTotal, PreferencesOnly and ReservesOnly are called as
 * methods on PrimaryReceipt, and getCompiledAnswer is called through actions.
 * ReportBase.GenerateReport hands both the template and the helpers to ParseReportTemplate.
 */
using System.Collections.Generic;
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class SubmittedStudentReceiptsReport : ReportBase {
        /// <summary>
        /// Sets both _template and _jsFunctions. The helper keys must match the names the template
        /// calls, or a call such as PrimaryReceipt.SubjectTotal() is left without a function.
        /// </summary>
        public SubmittedStudentReceiptsReport() : base() {
            // The name uses PreferredName when it is truthy and FirstName otherwise, and adds a
            // space before MiddleName only when one exists. The receipt code is the text after the
            // last hyphen of PrimaryReceipt.Key, uppercased. Units are pluralised by testing
            // UnitValue === 1, so 1 prints as 1 Unit and 2 as 2 Units. Places Limited is appended
            // only when CapType and CapCount are both above 0 and AppendCap is truthy. The answers
            // section is dropped when questionSet is empty, and ReceiptInstructions is inserted as
            // HTML.
            _template = @"<div class=""pane double-buffer no-print-buffer scaling-pane center""
            ng-if=""model.data&&model.data.length>0"">
            <div style=""page-break-before: always""
            ng-repeat=""item in model.data | filter: model.filterValue | orderBy: model.sortValue"">

            <div>
            <h3>
            Student Name: {{item.PreferredName || item.FirstName}}{{item.MiddleName ? ' ' + item.MiddleName : ''}} {{item.LastName}}
            </h3>
            <table class=""full print-transparent"">
            <tr>
            <td style=""width: 100px"">
            Receipt Code:
            </td>
            <td colspan=""3""
            class="""">
            {{item.PrimaryReceipt.Key.substring(item.PrimaryReceipt.Key.lastIndexOf('-') + 1, item.PrimaryReceipt.Key.length).toUpperCase()}}
            </td>
            </tr>
            <tr>
            <td style=""width: 100px"">
            Submitted By:
            </td>
            <td class="""">
            </td>
            <td class=""onethird"">
            Subject Value Total:
            </td>
            <td class=""text-right"">
            {{item.PrimaryReceipt.SubjectTotal()}}
            </td>
            </tr>
            <tr>
            <td style=""width: 100px"">
            Home Group:
            </td>
            <td class="""">
            {{item.HomeGroup}}
            </td>
            <td class=""onethird"">
            Number of Subjects/Units Selected:
            </td>
            <td class=""text-right"">
            {{item.PrimaryReceipt.UnitTotal()}}
            </td>
            </tr>
            <tr>
            <td style=""width: 100px"">
            Date:
            </td>
            <td class="""">
            {{item.PrimaryReceipt.CreatedOn.toDate().Locale().toUpperCase()}}
            </td>
            <td class=""onethird"">
            Submission No:
            </td>
            <td class=""text-right"">
            {{item.PrimaryReceipt.SubmissionNo}}
            </td>
            </tr>
            <tr ng-if=""item.PrimaryReceipt.Stream"">
            <td style=""width: 100px"">
            Study Stream:
            </td>
            <td class=""""
            colspan=""3"">
            {{item.PrimaryReceipt.Stream.Name}}
            </td>
            </tr>
            <tr ng-if=""item.PrimaryReceipt.Author"">
            <td style=""width: 100px"">
            Submitted By:
            </td>
            <td class=""""
            colspan=""3"">
            {{item.PrimaryReceipt.Author.FirstName}} {{item.PrimaryReceipt.Author.LastName}} ({{item.PrimaryReceipt.Author.Username}})
            </td>
            </tr>
            </table>
            <hr />
            <h3>
            Preference List:
            </h3>
            <table class=""full print-transparent"">
            <tr ng-repeat=""preference in item.PrimaryReceipt.PreferencesOnly()"">
            <td style=""width: 50px"">
            </td>
            <td>
            Preference {{$index+1}}: {{preference.Subject.Name}}{{preference.Subject.CapType > 0 && preference.Subject.CapCount > 0 && preference.Subject.AppendCap ? ' (Places Limited)' : ''}} ({{preference.Subject.UnitValue + ' Unit' + (preference.Subject.UnitValue === 1 ? '' : 's')}}) {{preference.Subject.SubjectValue}} <span class=""error""> {{preference.IsManagerOverride ? ' (Manager Overridden ' + preference.EditedOn.toDate().Locale().toUpperCase() + ')': ''}} </span>
            </td>
            </tr>
            <tr ng-repeat=""preference in item.PrimaryReceipt.ReservesOnly()"">
            <td style=""width: 50px"">
            </td>
            <td>
            Reserve {{$index+1}}: {{preference.Subject.Name}}{{preference.Subject.CapType > 0 && preference.Subject.CapCount > 0 && preference.Subject.AppendCap ? ' (Places Limited)' : ''}} ({{preference.Subject.UnitValue + ' Unit' + (preference.Subject.UnitValue === 1 ? '' : 's')}}) {{preference.Subject.SubjectValue}}
            </td>
            </tr>
            </table>
            <div class=""""
            ng-if=""model.questionSet.length > 0"">
            <h3>
            Student Text Entry Answers
            </h3>
            <table class=""full print-transparent"">
            <tr ng-repeat=""question in model.questionSet"">
            <td style=""width: 50px"">
            </td>
            <td style=""white-space: normal; vertical-align: top"">
            {{question.Text}}
            </td>
            <td style=""width: 60%; white-space: normal; vertical-align: top"">
            {{actions.getCompiledAnswer(item.PrimaryReceipt, question)}}
            </td>
            </tr>
            </table>
            </div>
            <hr />
            <div class=""""
            ng-bind-html=""model.studentGroup.ReceiptInstructions"">
            </div>
            </div>

            </div>
            </div>";
            // The helpers read this.Preferences, so they work only when called as methods of a
            // receipt. SubjectTotal skips preferences without a Subject or with a null
            // SubjectValue, removes the first dollar sign and sums the numbers: values $120 and 80
            // give 200. UnitTotal sums the UnitValue of every preference that has a Subject.
            // PreferencesOnly and ReservesOnly split entries that have a SubjectID by the Reserve
            // flag. getCompiledAnswer takes the first preference whose GroupSubjectID equals
            // question.ID. It returns that preference's Response, or Yes or No from YesNo when
            // Response is falsy, and prints nothing when no preference matches.
            _jsFunctions = new Dictionary<string, string>(){
                {"SubjectTotal", @"function () {
                            return this.Preferences
                                .filter(function(item) {return item.Subject !== undefined && item.Subject.SubjectValue !== null;})
                                .map(function(item) {return Number(item.Subject.SubjectValue.replace('$', ''));})
                                .sum();
                        }"}, 
                {"UnitTotal", @"function () {
                        return this.Preferences
                            .filter(function(item) {return item.Subject !== undefined;})
                            .map(function(item) {return item.Subject.UnitValue;})
                            .sum();
                    }"}, 
                {"PreferencesOnly", @"function () {
                        return this.Preferences
                            .filter(function(x){return x.SubjectID !== undefined && !x.Reserve;})
                    }"}, 
                {"ReservesOnly", @"function () {
                        return this.Preferences
                            .filter(function(x) {return x.SubjectID !== undefined && x.Reserve;})
                    }"}, 
                {"getCompiledAnswer", @"function(receipt, question) {
                        var temp = receipt.Preferences.find(function(item) {return item.GroupSubjectID === question.ID;});
                        if (temp) {
                            if (temp.Response)
                                return temp.Response;
                            else
                                return temp.YesNo ? 'Yes' : 'No';
                        }
                        else
                            return '';
                    }"
                }
            };
        }
    }
}
