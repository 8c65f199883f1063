/*
 * Configures the primary and foreign keys of two link tables inside a create-table migration, one
 * that ties receipts to contacts and one that ties students to classes. Each Configure method
 * names a two-column primary key and two foreign keys, each pointing at the ID column of another
 * table. Because the column type is generic, the key and column selectors are built at run time
 * from property names rather than written as lambdas. TColumns must therefore expose properties
 * with exactly the names passed in.
 */
using System;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations.Builders;

#nullable disable

namespace SelteRia.Migrations
{
    public partial class InitialCreate : Migration
    {
        private sealed partial class TableBuilders
        {
            internal void ConfigureParentConfirmation<TColumns>(CreateTableBuilder<TColumns> table)
            {
                // Composite key, so a receipt and contact pair can appear only once, while either
                // ID may repeat with other partners.
                table.PrimaryKey("PK__WP_Paren__5B0B7D74784D66B4", KeyOf<TColumns>("WP_ReceiptID", "ContactID"));
                table.ForeignKey(
                    name: "FK_WP_ParentConfirmation_Person",
                    column: ColumnOf<TColumns>("ContactID"),
                    principalTable: "Person",
                    principalColumn: "ID");
                table.ForeignKey(
                    name: "FK_WP_ParentConfirmation_WP_Receipt",
                    column: ColumnOf<TColumns>("WP_ReceiptID"),
                    principalTable: "WP_Receipt",
                    principalColumn: "ID");
            }

            internal void ConfigureRestrictedClass<TColumns>(CreateTableBuilder<TColumns> table)
            {
                // Key order is student then class, so the pair (student, class) is unique.
                table.PrimaryKey("PK_WP_RestrictedClass", KeyOf<TColumns>("WP_StudentID", "WP_ClassID"));
                table.ForeignKey(
                    name: "FK_WP_RestrictedClass_WP_Class",
                    column: ColumnOf<TColumns>("WP_ClassID"),
                    principalTable: "WP_Class",
                    principalColumn: "ID");
                table.ForeignKey(
                    name: "FK_WP_RestrictedClass_WP_Student",
                    column: ColumnOf<TColumns>("WP_StudentID"),
                    principalTable: "WP_Student",
                    principalColumn: "ID");
            }

            /// <summary>
            /// Builds x =&gt; (object)x.column; Expression.Property throws if TColumns has no such
            /// property.
            /// </summary>
            private static Expression<Func<TColumns, object>> ColumnOf<TColumns>(string column)
            {
                ParameterExpression x = Expression.Parameter(typeof(TColumns), "x");
                // The Convert boxes value-type columns, such as an int ID, so the body fits the
                // object return type.
                return Expression.Lambda<Func<TColumns, object>>(
                    Expression.Convert(Expression.Property(x, column), typeof(object)), x);
            }

            private static Expression<Func<TColumns, object>> KeyOf<TColumns>(string first, string second)
            {
                ParameterExpression x = Expression.Parameter(typeof(TColumns), "x");
                MemberExpression firstColumn = Expression.Property(x, first);
                MemberExpression secondColumn = Expression.Property(x, second);
                // The tuple's type arguments come from the property types, so (int, int) columns
                // give Tuple<int, int>.
                Type keyType = typeof(Tuple<,>).MakeGenericType(firstColumn.Type, secondColumn.Type);
                // The two constructor arguments, first then second, give the key its column order.
                NewExpression key = Expression.New(
                    keyType.GetConstructor(new[] { firstColumn.Type, secondColumn.Type }),
                    firstColumn,
                    secondColumn);
                return Expression.Lambda<Func<TColumns, object>>(key, x);
            }
        }
    }
}
