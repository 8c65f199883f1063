/*
 * Prints, one page per student, the subjects a student has completed next to the subjects chosen
 * on a receipt. Only the constructor's template is supplied, and the base class renders it against
 * model.data. That list is narrowed by model.filterValue and sorted by model.sortValue before any
 * page is built.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class CompletedSubjectandPreferencesReport : ReportBase {
        public CompletedSubjectandPreferencesReport() : base() {
            // The outer ng-if drops the whole report when model.data is missing or empty, and
            // page-break-before puts each student on a new page. The inner repeats reuse the name
            // item, so inside those rows item is the subject, not the student, and the student's
            // fields cannot be reached there. Selected rows are sorted by Type. Each subject
            // prints as Display/UnitValue/SubjectValue/Gender followed by Enabled or Disabled from
            // Status. The receipt date span renders only when ReceiptDate is set.
            _template = @"<div class=""pane double-buffer no-print-buffer scaling-pane center""
                 ng-if=""model.data&&model.data.length>0"">
                <div style=""page-break-before: always""
                     ng-class=""{'top-clearance':$index>0}""
                     ng-repeat=""item in model.data | filter: model.filterValue | orderBy: model.sortValue"">
                    <table class=""print-transparent"">
                        <tr>
                            <td>
                                <h4>Student:</h4>
                            </td>
                            <td>
                                {{item.ReportDisplay}}
                            </td>
                        </tr>
                        <tr>
                            <td>
                                <h4>Receipt:</h4>
                            </td>
                            <td>
                                {{item.ReceiptKey}}
                            </td>
                        </tr>
                        <tr>
                            <td>
                                <h4>Receipt Date:</h4>
                            </td>
                            <td>
                                <span ng-if=""item.ReceiptDate"">
                                    {{item.ReceiptDate.Locale().toUpperCase()}}
                                </span>
                            </td>
                        </tr>
                    </table>
                    <hr />
                    <h4>Completed Subjects</h4>
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""item in item.Completed"">
                            <td style=""width: 50px"">
                            </td>
                            <td class="""">
                                {{item.Display}}/{{item.UnitValue}}/{{item.SubjectValue}}/{{item.Gender}}/{{item.Status ? 'Enabled' : 'Disabled'}}
                            </td>
                        </tr>
                    </table>
                    <br />
                    <h4>Selected Subjects</h4>
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""item in item.Preferences | orderBy: ['Type']"">
                            <td style=""width: 50px"">
                            </td>
                            <td class="""">
                                {{item.Type}} {{item.Display}}/{{item.UnitValue}}/{{item.SubjectValue}}/{{item.Gender}}/{{item.Status ? 'Enabled' : 'Disabled'}}
                            </td>
                        </tr>
                    </table>
                </div>
            </div>";
        }
    }
}
