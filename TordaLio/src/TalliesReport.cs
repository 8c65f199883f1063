/*
 * Defines the markup for the subject tallies report as an AngularJS template: a table with one row
 * per entry in model.data, plus extra columns taken from model.cols.
 */
namespace TordaLio
{
    public class TalliesReport:
        ReportBase
    {
        public TalliesReport()
        {
            // Eight fixed columns come first. Each model.cols entry then adds a header from its
            // label and a cell read from the item property named by its fieldName, so a col whose
            // fieldName is Year shows item.Year. Status shows Yes when truthy and No otherwise.
            _template =
                @"<table class=""table"">
            <thead>
            <tr>
            <th class=""title"">Subject Name</th>
            <th class=""title"">Subject Code</th>
            <th class=""title"">Unit Value</th>
            <th class=""title"">Subject Value</th>
            <th class=""title"">Gender</th>
            <th class=""title"">Enabled</th>
            <th class=""title"">Preferences</th>
            <th class=""title"">Reserves</th>
            <th ng-repeat=""col in model.cols"">{{col.label}}
            </th>
            </tr>
            </thead>
            <tbody>
            <tr ng-repeat=""item in model.data"">
            <td>{{item.Name}}</td>
            <td>{{item.Code}}</td>
            <td>{{item.UnitValue}}</td>
            <td>{{item.SubjectValue}}</td>
            <td>{{item.Gender}}</td>
            <td>{{item.Status ? 'Yes' : 'No'}}</td>
            <td>{{item.preferences}}</td>
            <td>{{item.reserves}}</td>
            <td ng-repeat=""col in model.cols"">{{item[col.fieldName]}}</td>
            </tr>
            </tbody>
            </table>";
        }
    }
}
