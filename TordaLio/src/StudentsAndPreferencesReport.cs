/*
 * Prints each student's details and the preferences and reserves from that student's primary
 * receipt; only the template is set, and ReportBase renders it.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class StudentsAndPreferencesReport : ReportBase {
        public StudentsAndPreferencesReport() : base() {
            // The whole report is removed when model.data is missing or empty, and the remaining
            // entries are filtered by model.filterValue and ordered by model.sortValue. Receipts
            // shows ReceiptCount, but only the lists of PrimaryReceipt are printed, so the
            // contents of other receipts appear nowhere. Preference and reserve numbers each start
            // at 1 through their own $index. ReceiptDate must be a string because toUpperCase is
            // called on it directly.
            _template = @"<div class=""pane double-buffer no-print-buffer scaling-pane center""
            ng-if= ""model.data&&model.data.length>0"">
            <div ng-class=""{'top-clearance':$index>0}""
            ng-repeat=""item in model.data | filter: model.filterValue | orderBy: model.sortValue"">
            <table class=""print-transparent full"">
            <tr>
            <td class=""half"">
            <h3>Student Code: {{item.Code}}
            </h3>
            </td>
            <td class= ""half"">
            <h3> Receipt Date: {{ item.ReceiptDate.toUpperCase()}}</h3>
            </td>
            </tr>
            <tr>
            <td class= ""half"">
            <h3> Student Name: {{ item.Display}}</h3>
            </td>
            <td class= ""half"">
            <h3> Receipts: {{ item.ReceiptCount}}</h3>
            </td>
            </tr>
            <tr>
            <td colspan=""2""
            class= ""full"">
            <h3> Home Group: {{ item.HomeGroup}}</h3>
            </td>
            </tr>
            </table>
            <hr />
            <table class= ""print-transparent full"">
            <tr ng-repeat=""preference in item.PrimaryReceipt.DisplayPreferences"">
            <td style=""width: 100px"">
            </td>
            <td>
            Preference {{$index + 1}}: {{ preference.Subject.Display}} <span class= ""error""> {{ preference.IsManagerOverride ? ' (Manager Overridden [' + preference.EditedOn.toDate().Locale().toUpperCase() + '])' : ''}} </span>
            </td>
            </tr>
            <tr ng-repeat=""preference in item.PrimaryReceipt.DisplayReserves"">
            <td style=""width: 100px"">
            </td>
            <td>
            Reserve {{$index + 1}}: {{ preference.Subject.Display}}
            </td>
            </tr>
            </table>
            </div>
            </div>";
        }
    }
}
