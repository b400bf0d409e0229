/*
 * Checks the static SQL helpers that build query text from expressions over table types:
 * table-qualified column names, aliases, predicates compiled into conditions and values written as
 * literals. The expected strings fix the exact formatting, including the spaces carried by
 * constants such as SQL.From and SQL.In.
 */
using System;
using TraceApp.DAL;
using TraceApp.Model;
using TraceApp.Model.SQLTableModel;
using Xunit;

namespace TraceApp.Tests.Model
{
    public class SqlBuilderTests
    {
        [Fact]
        public void NamesComeFromTheTableMapping()
        {
            // Names take the form Table.Column.
            Assert.Equal("Scan.LastUpdate", SQL.GetSQLColumnName<Scan>(x => x.LastUpdate));
            Assert.Equal("GenericData.Type", SQL.GetSQLColumnName<GenericData, GenericType>(x => x.Type));
            // The light form drops the table name, for use after an alias such as Exclude.
            Assert.Equal("Type", SQL.GetSQLColumnLightName<GenericData, GenericType>(x => x.Type));
            Assert.Equal("Scan.Synced AS ScanSync", SQL.TransformAs<Scan, GetTracking>(x => x.Synced, x => x.ScanSync));
            Assert.Equal("SELECT Scan.ScanId FROM Scan WHERE Scan.ScanId IN (1)",
                SQL.Select + SQL.GetSQLColumnName<Scan>(x => x.ScanId) + SQL.From + nameof(Scan) + SQL.Where + SQL.GetSQLColumnName<Scan>(x => x.ScanId) + SQL.In + "(1)");
        }

        [Fact]
        public void PredicatesCompileToConditionsOnQualifiedColumns()
        {
            // Captured locals are inlined as literal values, and the quote in this one must come
            // out doubled.
            var scanId = "O'Neil";
            var rank = 2;

            // Negation and bare booleans become comparisons with 0 and 1.
            Assert.Equal("(LinkedProduct.Synced = 0)", SQL.CompileExpr<LinkedProduct>(x => !x.Synced));
            Assert.Equal("(GFProduct.Standard = 1)", SQL.CompileExpr<TraceApp.Model.SQLTableModel.GFProduct>(x => x.Standard));
            Assert.Equal("((GenericData.Type = 0) OR (GenericData.Type = 1))",
                SQL.CompileExpr<GenericData>(x => x.Type == GenericType.IdentJob || x.Type == GenericType.PtvJob));
            // Casts to int are dropped and the enum member is written as its number.
            Assert.Equal("(VirtualQR.Type = 0)", SQL.CompileExpr<VirtualQR>(x => (int)x.Type == (int)ManufacturerType.Gf));
            // && chains nest from the left, each pair in its own parentheses.
            Assert.Equal("(((Picture.ScanId = 'O''Neil') AND (Picture.Rank = 2)) AND (Picture.Sent = 1))",
                SQL.CompileExpr<Picture>(i => i.ScanId == scanId && i.Rank == rank && i.Sent));
            Assert.Equal("(Scan.UserId IS NULL)", SQL.CompileExpr<Scan>(x => x.UserId == null));
            // Method calls such as StartsWith are not translated.
            Assert.Throws<NotSupportedException>(() => SQL.CompileExpr<Scan>(x => x.ScanId.StartsWith("a")));
        }

        [Fact]
        public void ValuesAreWrittenAsSqliteNetStoresThem()
        {
            var date = new DateTime(2024, 5, 1);

            // Dates are written as their tick count.
            Assert.Equal(date.Ticks.ToString(), SQL.GetSQLValue(date));
            Assert.Equal("600", SQL.GetSQLValue(WeldingStatus.PrecommissionedAir));
            Assert.Equal("1.5", SQL.GetSQLValue(1.5));
            Assert.Equal("0", SQL.GetSQLValue(false));
            Assert.Equal("NULL", SQL.GetSQLValue(null));
            // Strings are quoted and inner quotes doubled.
            Assert.Equal("'a''b'", SQL.GetSQLValue("a'b"));
        }
    }
}
