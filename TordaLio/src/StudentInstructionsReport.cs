/*
 * Produces a printable instruction sheet for each student. Each sheet is headed with that
 * student's house, code, year level, home group and roll class, followed by the same fixed steps
 * for entering subject preferences online. The template is the only state the class sets.
 * ReportBase.GenerateReport parses it against the data, so each entry of model.data becomes one
 * sheet after model.filterValue narrows the list and model.sortValue orders it.
 */
using static JalmeTo.AngularJsReports;

namespace TordaLio {
    /// <summary>
    /// No _jsFunctions are assigned, so the template relies only on fields already present on each
    /// student entry. A missing field prints as an empty value after its label.
    /// </summary>
    public class StudentInstructionsReport : ReportBase {
        /// <summary>
        /// The whole sheet, layout and wording alike, is fixed in the string assigned here. Inside
        /// this verbatim string a doubled quote yields one quote character in the HTML, so any
        /// quote added to the markup must be doubled too.
        /// </summary>
        public StudentInstructionsReport() : base() {
            // The page-break-before class on the repeated block separates the sheets, so a
            // student's details and steps stay together. Only Display, House, Code, YearLevel,
            // HomeGroup and RollClass are bound. Everything from the introductory paragraph down
            // is literal text, so a wording change or a new step is made in this string and
            // appears on every sheet. Each step's number cell repeats the same inline style, and
            // its !important flags override ordinary stylesheet rules. A new row needs that same
            // style to match.
            _template = @"<div class=""page-break-before""
                     ng-repeat=""item in model.data | filter: model.filterValue | orderBy: model.sortValue"">
                    <h1 class=""hide-first"">
                        Student Instructions Report
                    </h1>
                    <h2>
                        Student: {{item.Display}}
                    </h2>
                    <hr />
                    <table class=""print-transparent full"">
                        <tr>
                            <td class=""half"">
                                House: {{item.House}}
                            </td>
                            <td class=""half"">
                                Student Code: {{item.Code}}
                            </td>
                        </tr>
                        <tr>
                            <td class=""half"">
                                Year Level: {{item.YearLevel}}
                            </td>
                            <td class=""half"">
                                Home Group: {{item.HomeGroup}}
                            </td>
                        </tr>
                        <tr>
                            <td colspan=""2"" class=""full"">
                                Roll Class: {{item.RollClass}}
                            </td>
                        </tr>
                    </table>
                    <hr />
                    <p>
                        The following steps outline how to enter your subject preferences online.
                    </p>
                    <table class=""print-gridlines full"">
                        <tr>
                            <td style=""width: 20%; background: #007DC2; color: #fff !important; font-weight: 700 !important; font-size: 13pt !important; text-align: center; padding: 10px 0 !important;"">
                                1<br />
                                Internet<br />
                                Access
                            </td>
                            <td>
                                <div class=""buffer""
                                     style=""font-size: 10pt !important;"">
                                    <p>
                                        We recommend using Google Chrome or Firefox.
                                    </p>
                                </div>
                            </td>
                        </tr>
                        <tr>
                            <td style=""width: 20%; background: #007DC2; color: #fff !important; font-weight: 700 !important; font-size: 13pt !important; text-align: center;"">
                                2<br />
                                Log In
                            </td>
                            <td>
                                <div class=""buffer""
                                     style=""font-size: 10pt !important;"">
                                    <p>
                                        Go to <a href=""https://selection-portal.example"">https://selection-portal.example</a>
                                    </p>
                                    <p>
                                        Enter your school email address and password (click Forgot my Password if required)
                                    </p>
                                </div>
                            </td>
                        </tr>
                        <tr>
                            <td style=""width: 20%; background: #007DC2; color: #fff !important; font-weight: 700 !important; font-size: 13pt !important; text-align: center;"">
                                3<br />
                                Home Page
                            </td>
                            <td>
                                <div class=""buffer""
                                     style=""font-size: 10pt !important;"">
                                    <p>
                                        Click View Subject Details to view subject information.
                                    </p>
                                    <p>
                                        Click Add Preferences to begin your selection.
                                    </p>
                                </div>
                            </td>
                        </tr>
                        <tr>
                            <td style=""width: 20%; background: #007DC2; color: #fff !important; font-weight: 700 !important; font-size: 13pt !important; text-align: center; padding: 10px 0 !important;"">
                                4<br />
                                Preference<br />
                                Selection
                            </td>
                            <td>
                                <div class=""buffer""
                                     style=""font-size: 10pt !important;"">
                                    <p>
                                        Select your subjects, then click Submit.
                                    </p>
                                </div>
                            </td>
                        </tr>
                        <tr>
                            <td style=""width: 20%; background: #007DC2; color: #fff !important; font-weight: 700 !important; font-size: 13pt !important; text-align: center; padding: 10px 0 !important;"">
                                5<br />
                                Preference<br />
                                Validation
                            </td>
                            <td>
                                <div class=""buffer""
                                     style=""font-size: 10pt !important;"">
                                    <p>
                                        Your selection receipt/s can be viewed and downloaded
                                    </p>
                                </div>
                            </td>
                        </tr>
                    </table>
                </div>
            </div>";
        }
    }
}
