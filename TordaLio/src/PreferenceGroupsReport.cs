/*
 * Prints each preference group with its limits and its subjects. The template is the only thing
 * set, and ReportBase renders it against model.data.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class PreferenceGroupsReport : ReportBase {
        public PreferenceGroupsReport() : base() {
            // The group number in the heading is $index+1, the position in model.data, so the
            // third entry prints as Preference Group 3 whatever its Name is, and reordering the
            // data renumbers the groups. MinPreferences, PreferenceTotal and ReserveTotal print as
            // given. The two subject tables have opposite ng-if tests, so exactly one shows. A
            // non-empty Subjects array lists each Display, while a missing or empty one, for
            // example Subjects = [], prints the placeholder row instead.
            _template = @"<div ng-class=""{'top-clearance':$index>0}""
                 ng-repeat=""item in model.data"">
                <table class=""print-transparent full"">
                    <tr>
                        <td class=""onethird"">
                            <h3>
                                Preference Group {{$index+1}}
                            </h3>
                        </td>
                        <td class=""twothirds"">
                            <h3>
                                {{item.Name}}
                            </h3>
                        </td>
                    </tr>
                </table>
                <hr />
                <table class=""print-transparent full"">
                    <tr>
                        <td class=""onethird"">
                            Minimum Preference Cutoff: {{item.MinPreferences}}
                        </td>
                        <td class=""onethird"">
                            Preference Boxes: {{item.PreferenceTotal}}
                        </td>
                        <td class=""onethird"">
                            Reserve Total: {{item.ReserveTotal}}
                        </td>
                    </tr>
                </table>
                <hr />
                <table class=""print-transparent full""
                       ng-if=""item.Subjects&&item.Subjects.length!==0"">
                    <tr ng-repeat=""subject in item.Subjects"">
                        <td style=""width: 100px"">
                        </td>
                        <td>
                            {{subject.Display}}
                        </td>
                    </tr>
                </table>
                <table class=""print-transparent full""
                       ng-if=""!item.Subjects||item.Subjects.length===0"">
                    <tr>
                        <td style=""width: 100px"">
                        </td>
                        <td>
                            [No subjects assigned]
                        </td>
                    </tr>
                </table>
            </div>";
        }
    }
}
