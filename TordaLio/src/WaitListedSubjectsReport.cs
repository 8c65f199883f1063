/*
 * Defines the AngularJS template for the subject wait list report. Each model.data item is a
 * subject, shown with a heading that sums up its values and status. Below the heading is a table
 * of its waiting preferences, giving order, student, preference number and selection date. A
 * footer shows the as-at date from model.date, and a fallback message appears when there is no
 * data.
 */
namespace TordaLio
{
    public class WaitListedSubjectsReport:
        ReportBase
    {
        public WaitListedSubjectsReport()
        {
            // The subject blocks and the No data message have opposite ng-if conditions, so
            // exactly one of them renders. The as-at line sits outside both, so it appears even
            // when the data is empty. The column titles are a separate table from the rows and
            // repeat the same cell classes. Status shows Enabled when truthy and Disabled
            // otherwise. Angular expressions are case sensitive, so item.preferences must match
            // the model's field name exactly.
            _template =
                @"
            <div 
                class=""pane double-buffer no-print-buffer scaling-pane center""
                ng-if=""model.data&&model.data.length!=0"">
                <div
                    ng-class=""{'top-clearance':$index!=0}""
                    ng-repeat=""item in model.data"">
                    <h3>
                        {{item.Display}} - wait list/{{item.UnitValue}}/{{item.SubjectValue}}/{{item.Gender}}/{{item.Status ? 'Enabled' : 'Disabled'}}
                    </h3>
                    <hr />
                    <table class=""print-transparent full"">
                        <tr>
                            <td style=""width: 50px"">
                            </td>
                            <td>
                                <table class=""print-transparent full"">
                                    <tr>
                                        <td class=""onefifth"">
                                            <h4>Order</h4>
                                        </td>
                                        <td class=""onequarter"">
                                            <h4>Student</h4>
                                        </td>
                                        <td class=""onequarter"">
                                            <h4>Preference Number</h4>
                                        </td>
                                        <td class=""text-right"">
                                            <h4>Selection Date</h4>
                                        </td>
                                    </tr>
                                </table>
                                <hr />
                                <table class=""print-transparent full"">
                                    <tr ng-repeat=""preference in item.preferences"">
                                        <td class=""onefifth"">
                                            {{preference.Order}}
                                        </td>
                                        <td class=""onequarter"">
                                            {{preference.Student}}
                                        </td>
                                        <td class=""onequarter"">
                                            {{preference.PrefNo}}
                                        </td>
                                        <td class=""text-right"">
                                            {{preference.Date.Locale().toUpperCase()}}
                                        </td>
                                    </tr>
                                </table>
                            </td>
                        </tr>
                    </table>
                </div>
            </div>

            <div class=""top-clearance"">
                Wait List as at {{model.date.Locale().toUpperCase()}}
            </div>

            <div ng-if=""!model.data||model.data.length==0"">
                No data to report on.
            </div>";
        }
    }
}
