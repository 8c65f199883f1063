/*
 * Defines the AngularJS template for a student listing: one table row per model.data item, showing
 * name, code, roll class, home group, house, year level and gender.
 */
namespace TordaLio
{
    public class TextEntryListingReport:
        ReportBase
    {
        public TextEntryListingReport()
        {
            // Columns from model.cols follow the eight fixed ones, with the header taken from
            // col.label and the cell from item[col.fieldName]. LastName comes before FirstName,
            // matching the Family Name then First Name header order.
            _template =
                @"<table class=""table"">
            <thead>
            <tr>
            <th class=""title"">Family Name</th>
            <th class=""title"">First Name</th>
            <th class=""title"">Student Code</th>
            <th class=""title"">Roll Class</th>
            <th class=""title"">Home Group</th>
            <th class=""title"">House</th>
            <th class=""title"">Year Level</th>
            <th class=""title"">Gender</th>
            <th ng-repeat=""col in model.cols"">{{col.label}}
            </th>
            </tr>
            </thead>
            <tbody>
            <tr ng-repeat=""item in model.data"">
            <td>{{item.LastName}}</td>
            <td>{{item.FirstName}}</td>
            <td>{{item.Code}}</td>
            <td>{{item.RollClass}}</td>
            <td>{{item.HomeGroup}}</td>
            <td>{{item.House}}</td>
            <td>{{item.YearLevel}}</td>
            <td>{{item.Gender}}</td>
            <td ng-repeat=""col in model.cols"">{{item[col.fieldName]}}</td>
            </tr>
            </tbody>
            </table>";
        }
    }
}
