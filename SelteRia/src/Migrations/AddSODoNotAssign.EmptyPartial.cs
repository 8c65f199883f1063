using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;

namespace SelteRia.Migrations
{
    /// <inheritdoc />
    public partial class AddSODoNotAssign : Migration
    {
    }
}
