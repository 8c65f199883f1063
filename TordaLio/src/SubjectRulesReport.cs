/*
 * Prints the rules attached to each subject: its code and name, then four labelled lists of
 * prerequisites, corequisites, restrictions and subject areas. Only the template is set.
 * ReportBase renders it against model.data after filtering by model.filterValue and ordering by
 * model.sortValue.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    /// <summary>
    /// Template for SubjectRulesReport
    /// </summary>
    public class SubjectRulesReport : ReportBase {
        /// <summary>
        /// Public Constructor
        /// </summary>
        public SubjectRulesReport() : base() {
            // Each heading sits in its own table and always prints, so a subject with no
            // prerequisites still shows the Prerequisites heading with nothing beneath it.
            // Headings use a 100px spacer and entries a 150px one, which indents entries under
            // their heading. Prerequisites, Corequisites and Restrictions repeat with track by
            // $index and show Display, so repeated entries are allowed. SubjectAreas shows Name
            // and has no track by, so ng-repeat raises a duplicates error if one entry appears
            // twice. Adding a fifth list means copying both a heading table and an entry table.
            _template = @"<div ng-class=""{'top-clearance':$index>0}""
                     ng-repeat=""item in model.data | filter: model.filterValue | orderBy: model.sortValue"">
                    <table class=""print-transparent full"">
                        <tr>
                            <td class=""onethird"">
                                <h3>Subject Code: {{item.Code}}</h3>
                            </td>
                            <td class=""twothirds"">
                                <h3>Subject Name: {{item.Name}}</h3>
                            </td>
                        </tr>
                    </table>
                    <hr />
                    <table class=""print-transparent full"">
                        <tr>
                            <td style=""width: 100px""></td>
                            <td>
                                <h4>Prerequisites</h4>
                            </td>
                        </tr>
                    </table>
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""subItem in item.Prerequisites track by $index"">
                            <td style=""width: 150px""></td>
                            <td>
                                {{subItem.Display}}
                            </td>
                        </tr>
                    </table>
                    <table class=""print-transparent full"">
                        <tr>
                            <td style=""width: 100px""></td>
                            <td>
                                <h4>Corequisites</h4>
                            </td>
                        </tr>
                    </table>
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""subItem in item.Corequisites track by $index"">
                            <td style=""width: 150px""></td>
                            <td>
                                {{subItem.Display}}
                            </td>
                        </tr>
                    </table>
                    <table class=""print-transparent full"">
                        <tr>
                            <td style=""width: 100px""></td>
                            <td>
                                <h4>Restrictions</h4>
                            </td>
                        </tr>
                    </table>
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""subItem in item.Restrictions track by $index"">
                            <td style=""width: 150px""></td>
                            <td>
                                {{subItem.Display}}
                            </td>
                        </tr>
                    </table>
                    <table class=""print-transparent full"">
                        <tr>
                            <td style=""width: 100px""></td>
                            <td>
                                <h4>Subject Areas</h4>
                            </td>
                        </tr>
                    </table>
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""subItem in item.SubjectAreas"">
                            <td style=""width: 150px""></td>
                            <td>
                                {{subItem.Name}}
                            </td>
                        </tr>
                    </table>
                </div>
            </div>";
        }
    }
}
