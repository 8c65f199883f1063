/*
 * Lists, for each entry in model.data, its code and display name as a heading and then every
 * completed subject beneath it; only the template is set, and ReportBase does the rendering.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class CompletedSubjectsReport : ReportBase {
        public CompletedSubjectsReport() : base(){
            // No filter or orderBy is applied, so entries print in the order the data arrives. An
            // empty CompletedSubjects list leaves just the heading and the rule.
            _template = @"<div ng-class=""{'top-clearance':$index>0}""
                 ng-repeat=""item in model.data"">
                <table class=""print-transparent full"">
                    <tr>
                        <td class=""onethird"">
                            <h3>{{item.Code}}</h3>
                        </td>
                        <td class=""twothirds"">
                            <h3>{{item.Display}}</h3>
                        </td>
                    </tr>
                </table>
                <hr />
                <table class=""print-transparent full"">
                    <tr ng-repeat=""subject in item.CompletedSubjects"">
                        <td style=""width: 100px"">
                        </td>
                        <td>
                            {{subject.Display}}
                        </td>
                    </tr>
                </table>
            </div>";
        }
    }
}
