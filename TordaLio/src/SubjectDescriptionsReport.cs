/*
 * Prints each subject's name followed by its description, with ReportBase doing the rendering.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class SubjectDescriptionsReport : ReportBase {
        public SubjectDescriptionsReport() : base() {
            // track by $index lets model.data hold the same entry twice, and ng-bind-html inserts
            // Description as HTML markup rather than as escaped text.
            _template = @"<div ng-class=""{'top-clearance':$index>0}""
                    ng-repeat=""item in model.data track by $index"">
                <h3>
                    {{item.Display}}
                </h3>
                <hr />
                <table class=""print-transparent full"">
                    <tr>
                        <td style=""width: 100px"">
                        </td>
                        <td>
                            <div class=""small-buffer subject-description-container""
                                    ng-bind-html=""item.Description"">
                            </div>
                        </td>
                    </tr>
                </table>
            </div>";
        }
    }
}
