/*
 * Summarises which students have and have not submitted preferences. The template reads three
 * lists from the model, unpreferenced, preferenced and unconfirmed, plus a parentConfirmRequired
 * flag. That flag changes a heading and decides whether the third list appears. Only the template
 * is set, and ReportBase renders it. Every list is narrowed by model.filterValue and sorted by
 * model.sortValue before printing.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class StudentStatusReport : ReportBase {
        /// <summary>
        /// No helper functions are assigned, so ReceiptDate must arrive as text, since toUpperCase
        /// is a string method called on it directly. The House, Home Group and Roll Class headings
        /// sit in a separate table from the unpreferenced rows and line up only through matching
        /// onefifth cells. A new column must therefore be added to both tables.
        /// </summary>
        public StudentStatusReport() : base() {
            // The two counts at the top read length from the whole unpreferenced and preferenced
            // arrays, while the lists below are filtered. With 30 students without preferences and
            // a filter matching 4 of them, the box still shows 30 but only 4 rows print. The
            // checkbox in each row is only drawn, with an empty checkmark span beside the name.
            // When parentConfirmRequired is truthy, the second heading mentions confirmation and a
            // third section lists model.unconfirmed. When it is falsy, that section is removed and
            // unconfirmed is not read.
            _template = @"
            <div class=""pane double-buffer no-print-buffer scaling-pane center"">
                <div 
                    class=""full buffer""
                    style=""border: 1px solid #000"">
                    <table class=""print-transparent full"">
                        <tr>
                            <td class=""half"">
                                Number of students without preferences:
                            </td>
                            <td class=""half"">
                                <div class=""left-half-buffer""
                                style=""border: 1px solid #000"">
                                {{model.unpreferenced.length}}
                                </div>
                            </td>
                        </tr>
                        <tr>
                            <td class=""half"">
                                Number of students with preferences:
                            </td>
                            <td class=""half"">
                                <div 
                                    class=""left-half-buffer""
                                    style=""border: 1px solid #000"">
                                    {{model.preferenced.length}}
                                </div>
                            </td>
                        </tr>
                    </table>
                </div>

                <div class=""buffer"">
                    <table class=""print-transparent full"">
                        <tr>
                            <td>
                                <h3>
                                    Students Without Preferences
                                </h3>
                            </td>
                            <td class=""onefifth"">
                                <h4>
                                    House
                                </h4>
                            </td>
                            <td class=""onefifth"">
                                <h4>
                                    Home Group
                                </h4>
                            </td>
                            <td class=""onefifth"">
                                <h4>
                                    Roll Class
                                </h4>
                            </td>
                        </tr>
                    </table>
                    <hr />
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""item in model.unpreferenced | filter: model.filterValue | orderBy: model.sortValue"">
                            <td>
                                <label 
                                    class=""checkbox hasLabel""
                                    style=""margin: 0"">
                                    <input 
                                        type=""checkbox""
                                        class=""print""
                                        style=""vertical-align: middle""
                                        readonly=""readonly"" />
                                    <span class=""checkmark""></span>
                                    <span class=""text"">{{item.FullName}}</span>
                                </label>
                            </td>
                            <td
                                class=""onefifth""
                                style=""vertical-align: middle"">
                                {{item.House}}
                            </td>
                            <td
                                class=""onefifth""
                                style=""vertical-align: middle"">
                                {{item.HomeGroup}}
                            </td>
                            <td
                                class=""onefifth""
                                style=""vertical-align: middle"">
                                {{item.RollClass}}
                            </td>
                        </tr>
                    </table>
                </div>

                <div class=""buffer top-clearance"">
                    <h3 ng-if=""!model.parentConfirmRequired"">
                        Students With Preferences
                    </h3>
                    <h3 ng-if=""model.parentConfirmRequired"">
                        Students With Preferences and Parent/Caregiver Confirmation
                    </h3>
                    <hr />
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""item in model.preferenced | filter: model.filterValue | orderBy: model.sortValue"">
                            <td style=""width: 20px"">
                            </td>
                            <td>
                                {{item.Display}}
                            </td>
                            <td class=""onefifth"">
                                {{item.Code}}
                            </td>
                            <td class=""onequarter text-right"">
                                {{item.ReceiptDate.toUpperCase()}}
                            </td>
                        </tr>
                    </table>
                </div>
                
                <div class=""buffer top-clearance"" ng-if=""model.parentConfirmRequired"">
                    <h3>
                        Student with Preferences(Parent/Caregiver Confirmation pending)
                    </h3>
                    <hr />
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""item in model.unconfirmed | filter: model.filterValue | orderBy: model.sortValue"">
                            <td style=""width: 20px"">
                            </td>
                            <td>
                                {{item.Display}}
                            </td>
                            <td class=""onefifth"">
                                {{item.Code}}
                            </td>
                            <td class=""onequarter text-right"">
                                {{item.ReceiptDate.toUpperCase()}}
                            </td>
                        </tr>
                    </table>
                </div>
            </div>";
        }
    }
}
