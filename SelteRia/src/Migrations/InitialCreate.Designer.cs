using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using SelteRia.DBData.Primary;
using Column = Microsoft.EntityFrameworkCore.Migrations.Operations.Builders.OperationBuilder<Microsoft.EntityFrameworkCore.Migrations.Operations.AddColumnOperation>;

#nullable disable

namespace SelteRia.Migrations
{
    public partial class InitialCreate : Migration
    {
        private sealed partial class TableBuilders
        {
            public static readonly TableBuilders Instance = new();

            internal void BuildTeacherCacheTable(
                CreateTableBuilder<ColumnGroup<Column, Column, Column, Column, Column, Column, Column, Column,
                    Column, Column, Column, Column, Column, Column, Column, Column>> table)
            {
                table.PrimaryKey("PK_DO_TeacherCache",
                    x => new TeacherCacheRow<Column, Column, Column>(x.CalendarID, x.Date, x.Code));
            }
        }
    }
}
