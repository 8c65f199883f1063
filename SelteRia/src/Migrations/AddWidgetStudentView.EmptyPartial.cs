using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddWidgetStudentView : Migration
    {
    }
}
