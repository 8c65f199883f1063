/*
 * Renders one table row per student with counts, class details and contact addresses; the
 * constructor only sets the template, which ReportBase renders.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    public class StudentDetailsReport : ReportBase {
        public StudentDetailsReport() : base() {
            // Header and cell order must stay in step, since columns are matched by position. The
            // headers are numbered from 1 but the fields from 0, so Email 1 shows ContactEmail0
            // and Email 4 shows ContactEmail3. Online prints Yes when Status is truthy and No
            // otherwise. Rows follow model.data order with no filtering or sorting.
            _template = @"<table class=""table"">
                <thead>
                <tr>
                <th class=""title"">Name</th>
                <th class=""title"">Student Code</th>
                <th class=""title"">Receipts</th>
                <th class=""title"">Preferences</th>
                <th class=""title"">Home Group</th>
                <th class=""title"">Year Level</th>
                <th class=""title"">House</th>
                <th class=""title"">Roll Class</th>
                <th class=""title"">Online</th>
                <th class=""title"">Parent/Caregiver Email 1</th>
                <th class=""title"">Parent/Caregiver Email 2</th>
                <th class=""title"">Parent/Caregiver Email 3</th>
                <th class=""title"">Parent/Caregiver Email 4</th>
                </tr>
                </thead>
                <tbody>
                <tr ng-repeat=""item in model.data"">
                <td>{{item.FullName}}</td>
                <td>{{item.Code}}</td>
                <td>{{item.ReceiptCount}}</td>
                <td>{{item.PreferenceCount}}</td>
                <td>{{item.HomeGroup}}</td>
                <td>{{item.YearLevel}}</td>
                <td>{{item.House}}</td>
                <td>{{item.RollClass}}</td>
                <td>{{item.Status ? 'Yes' : 'No'}}</td>
                <td>{{item.ContactEmail0}}</td>
                <td>{{item.ContactEmail1}}</td>
                <td>{{item.ContactEmail2}}</td>
                <td>{{item.ContactEmail3}}</td>
                </tr>
                </tbody>
                </table>";
        }
    }
}
