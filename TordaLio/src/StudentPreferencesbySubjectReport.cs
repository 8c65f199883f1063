/*
 * Lists, for each subject, the students whose receipts name it, with receipt code, preference
 * number and date; only the template is set, and ReportBase renders it.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class StudentPreferencesbySubjectReport : ReportBase {
        public StudentPreferencesbySubjectReport() : base() {
            // The report is dropped when model.data is missing or empty. The nested list is read
            // from the lowercase property preferences, and JavaScript names are case sensitive, so
            // the data must use that spelling. The receipt code is the part of Receipt.Key after
            // its last hyphen, uppercased: a key ending in -ab12 prints (AB12). A key with no
            // hyphen gives a lastIndexOf of -1 and a start of 0, so it prints whole.
            _template = @"<div class=""pane double-buffer no-print-buffer scaling-pane center""
                 ng-if=""model.data&&model.data.length>0"">
                <div ng-class=""{'top-clearance':$index>0}""
                     ng-repeat=""item in model.data"">
                    <table class=""print-transparent full"">
                        <tr>
                            <td>
                                {{item.Display}}/{{item.UnitValue}}/{{item.SubjectValue}}/{{item.Gender}}/{{item.Status ? 'Enabled' : 'Disabled'}}
                            </td>
                        </tr>
                    </table>
                    <hr />
                    <table class=""print-transparent full"">
                        <tr ng-repeat=""preference in item.preferences"">
                            <td class=""onefifth"">
                                {{preference.Student.FullName}}
                            </td>
                            <td class="""">
                                {{preference.Student.Code}}
                            </td>
                            <td class=""onefifth"">
                                ({{preference.Receipt.Key.substring(preference.Receipt.Key.lastIndexOf('-') + 1, preference.Receipt.Key.length).toUpperCase()}})
                            </td>
                            <td class=""onefifth"">
                                {{preference.PrefNo}}
                            </td>
                            <td class=""onequarter text-right"">
                                {{preference.Date.Locale().toUpperCase()}}
                            </td>
                        </tr>
                    </table>
                </div>
            </div>";
        }
    }
}
