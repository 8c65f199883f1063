/*
 * Defines the AngularJS template for a per-student preferences printout. Each model.data item gets
 * a block with the student's details and the primary receipt's submission number and date. One
 * section then follows for each display group, listing its preferences, reserves and question
 * responses. Nothing renders when model.data is missing or empty, because the outer ng-if needs a
 * non-empty array.
 */
namespace TordaLio
{
    public class TextEntryAndPreferencesReport:
        ReportBase
    {
        public TextEntryAndPreferencesReport()
        {
            // Blocks after the first get the top-clearance class through $index>0. Preference and
            // reserve numbers are $index + 1 and count separately, so each list starts at 1. A
            // group with no Group object, or with no name, is titled No Group, because
            // (group.Group || {}).Name avoids reading Name from a missing object. A
            // manager-overridden preference also shows its edit date in a span classed error.
            _template =
                @"<div class=""pane double-buffer no-print-buffer scaling-pane center""
                 ng-if=""model.data&&model.data.length>0"">
            <div ng-class=""{'top-clearance':$index>0}""
            ng-repeat=""item in model.data"">
            <h2>
            Student: {{item.FullName}}
            </h2>
            <hr />
            <table class= ""print-transparent full"">
            <tr>
            <td class= ""half"">
            House: {{ item.House}}
            </td>
            <td class= ""half"">
            Student Code: {{ item.Code}}
            </td>
            </tr>
            <tr>
            <td class= ""half"">
            Year Level: {{ item.YearLevel}}
            </td>
            <td class= ""half"">
            Home Group: {{ item.HomeGroup}}
            </td>
            </tr>
            <tr>
            <td colspan=""2""
            class= ""full"">
            Roll Class: {{ item.RollClass}}
            </td>
            </tr>
            </table>
            <hr />
            <h3>
            Preference Receipt Submission: {{ item.PrimaryReceipt.SubmissionNo}} - {{ item.PrimaryReceipt.CreatedOn.toDate().Locale().toUpperCase()}}
            </h3>
            <hr />
            <table class= ""print-transparent full"">
            <tr ng-repeat=""group in item.DisplayGroups"">
            <td style=""width: 50px"">
            </td>
            <td>
            <h4>
            Preference Group: {{ (group.Group ||{ }).Name || 'No Group'}}
            </h4>
            <hr />
            <table class= ""print-transparent full"">
            <tr ng-repeat=""preference in group.DisplayPreferences"">
            <td style=""width: 50px"">
            </td>
            <td>
            Preference {{$index + 1}}: {{ preference.Subject.Display}} <span class= ""error""> {{ preference.IsManagerOverride ? ' (Manager Overridden [' + preference.EditedOn.toDate().Locale().toUpperCase() + '])' : ''}} </span>
            </td>
            </tr>
            <tr ng-repeat=""preference in group.DisplayReserves"">
            <td style=""width: 50px"">
            </td>
            <td>
            Reserve {{$index + 1}}: {{ preference.Subject.Display}}
            </td>
            </tr>
            <tr ng-repeat=""question in group.DisplayQuestions"">
            <td style=""width: 50px"">
            </td>
            <td>
            {{ question.Question}}: {{ question.Response}}
            </td>
            </tr>
            </table>
            </td>
            </tr>
            </table>
            </div>
            </div>";
        }
    }
}
