/*
 * Prints every receipt each student has submitted, grouped by student. Like the other reports, it
 * is a ReportBase subclass that only sets an AngularJS template in its constructor, and
 * GenerateReport on the base class binds that template to the supplied data. Each entry in
 * model.data is a student carrying a list of display receipts, and each receipt carries its own
 * preference and reserve lists. The markup therefore nests three ng-repeat levels: student, then
 * receipt, then preference rows.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class AllReceiptsByStudentReport : ReportBase {
        /// <summary>
        /// Assigns only _template. _jsFunctions is left null, so the template can call no helper
        /// functions beyond what the bound objects already provide.
        /// </summary>
        public AllReceiptsByStudentReport() : base() {
            // Every student block except the first gets the top-clearance class through $index>0.
            // Preference and reserve numbers come from $index+1 in separate ng-repeats, so both
            // restart at 1 in each receipt: two preferences and one reserve print as Preference 1,
            // Preference 2, Reserve 1. The override note appears only when IsManagerOverride is
            // truthy, and only then is EditedOn read. The Submitted By row is dropped by ng-if
            // when Author is missing. Doubled quotes are how a verbatim C# string holds one quote
            // character.
            _template = @"<div ng-class=""{'top-clearance':$index>0}""
                 ng-repeat=""item in model.data"">

                <table class=""print-transparent full"">
                    <tr>
                        <td class=""onethird"">
                            {{item.Code}}
                        </td>
                        <td class=""twothirds"">
                            {{item.FullName}}
                        </td>
                    </tr>
                </table>
                <hr />
                <table class=""print-transparent full"">
                    <tr>
                        <td style=""width: 50px"">
                        </td>
                        <td>
                            <table class=""print-transparent full""
                                    ng-repeat=""receipt in item.DisplayReceipts"">
                                <tr>
                                    <td>
                                        Submission No: {{receipt.SubmissionNo}}
                                    </td>
                                    <td class=""text-right"">
                                        {{receipt.CreatedOn.toDate().Locale().toUpperCase()}}
                                    </td>
                                </tr>
                                <tr>
                                    <td colspan=""2"">
                                        <hr />
                                        <table class=""print-transparent full"">
                                            <tr ng-repeat=""preference in receipt.DisplayPreferences"">
                                                <td style=""width: 50px"">
                                                </td>
                                                <td>
                                                    Preference {{$index+1}}: {{preference.Subject.Display}} <span class=""error""> {{preference.IsManagerOverride ? ' (Manager Overridden [' + preference.EditedOn.toDate().Locale().toUpperCase() + '])' : ''}} </span>
                                                </td>
                                            </tr>
                                            <tr ng-repeat=""preference in receipt.DisplayReserves"">
                                                <td></td>
                                                <td>
                                                    Reserve {{$index+1}}: {{preference.Subject.Display}}
                                                </td>
                                            </tr>
                                            <tr ng-if=""receipt.Author"">
                                                <td></td>
                                                <td class=""text-right"">
                                                    Submitted By: {{receipt.Author.FirstName}} {{receipt.Author.LastName}} ({{receipt.Author.Username}})
                                                </td>
                                            </tr>
                                            <tr>
                                                <td></td>
                                                <td>
                                                    <hr />
                                                </td>
                                            </tr>
                                        </table>
                                    </td>
                                </tr>
                            </table>
                        </td>
                    </tr>
                </table>
            </div>";
        }
    }
}
