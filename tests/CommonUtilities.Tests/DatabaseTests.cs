/*
 * Covers the database dialect helpers and the name manager for built-in tables and columns.
 * DBUtilities.CreateInstance hands out one shared dialect object per database type, and the tests
 * compare the dialects' table naming, create options, stored type mapping and supported
 * operations. Other tests check internal table detection, reading row values, cleaning SQL Server
 * default expressions, the display-name maps of both name managers, filtering of table definitions
 * and TableDefine. UserInfoTableNameTests changes a static machine name, so it runs with the other
 * process-state tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace CommonUtilities.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void CreateInstance_GivesOneSharedDialectPerType()
        {
            var sqlServer = DBUtilities.CreateInstance(DataBaseType.SqlServer);

            // Repeated calls return the same object. SQL Server brackets both table and schema
            // when a schema, such as its default dbo, is passed.
            Assert.IsType<SqlServerDButilities>(sqlServer);
            Assert.Same(sqlServer, DBUtilities.CreateInstance(DataBaseType.SqlServer));
            Assert.Equal("[dbo].[Orders]", sqlServer.GetWrapperTableName("Orders", sqlServer.GetDefaultTableSchema()));
            Assert.IsType<OracleDButilities>(DBUtilities.CreateInstance(DataBaseType.Oracle));
            Assert.IsType<SqliteDButilities>(DBUtilities.CreateInstance(DataBaseType.Sqlite));
            Assert.IsType<AccessDButilities>(DBUtilities.CreateInstance(DataBaseType.Access));
            Assert.IsType<OdbcDButilities>(DBUtilities.CreateInstance(DataBaseType.Odbc));
            Assert.IsType<MySqlDButilities>(DBUtilities.CreateInstance(DataBaseType.MySql));
            // Other and SqlServerCompact have no dialect and throw NotImplementedException.
            Assert.Throws<NotImplementedException>(() => DBUtilities.CreateInstance(DataBaseType.Other));
            Assert.Throws<NotImplementedException>(() => DBUtilities.CreateInstance(DataBaseType.SqlServerCompact));
        }

        [Fact]
        public void Dialects_DifferInNamesOptionsTypesAndSupport()
        {
            var sqlServer = DBUtilities.CreateInstance(DataBaseType.SqlServer);
            var oracle = DBUtilities.CreateInstance(DataBaseType.Oracle);
            var sqlite = DBUtilities.CreateInstance(DataBaseType.Sqlite);
            var mySql = DBUtilities.CreateInstance(DataBaseType.MySql);
            var access = DBUtilities.CreateInstance(DataBaseType.Access);
            var odbc = DBUtilities.CreateInstance(DataBaseType.Odbc);

            // Without a schema SQL Server gives the bare name, and the other working dialects
            // ignore the schema altogether. Access and ODBC support neither naming nor a default
            // schema.
            Assert.Equal("Orders", sqlServer.GetWrapperTableName("Orders"));
            Assert.Equal("Orders", oracle.GetWrapperTableName("Orders", "HR"));
            Assert.Equal("Orders", sqlite.GetWrapperTableName("Orders", "main"));
            Assert.Equal("Orders", mySql.GetWrapperTableName("Orders", "shop"));
            Assert.Throws<NotImplementedException>(() => access.GetWrapperTableName("Orders"));
            Assert.Throws<NotImplementedException>(() => odbc.GetWrapperTableName("Orders"));

            // Oracle, SQLite and MySQL report an empty default schema, unlike the dbo seen for SQL
            // Server.
            Assert.Equal("", oracle.GetDefaultTableSchema());
            Assert.Equal("", sqlite.GetDefaultTableSchema());
            Assert.Equal("", mySql.GetDefaultTableSchema());
            Assert.Throws<NotImplementedException>(() => access.GetDefaultTableSchema());
            Assert.Throws<NotImplementedException>(() => odbc.GetDefaultTableSchema());

            // Only Oracle maps create options to text, and it gives an empty string for TEMP; the
            // other dialects throw for TEMP.
            Assert.Equal("GLOBAL TEMPORARY", oracle.GetCreateObjectOptionString(CreateObjectOption.TEMPORARY));
            Assert.Equal("OR REPLACE", oracle.GetCreateObjectOptionString(CreateObjectOption.ORREPLACE));
            Assert.Equal("", oracle.GetCreateObjectOptionString(CreateObjectOption.TEMP));
            Assert.Throws<NotImplementedException>(() => sqlServer.GetCreateObjectOptionString(CreateObjectOption.TEMP));
            Assert.Throws<NotImplementedException>(() => sqlite.GetCreateObjectOptionString(CreateObjectOption.TEMP));
            Assert.Throws<NotImplementedException>(() => mySql.GetCreateObjectOptionString(CreateObjectOption.TEMP));

            // SQLite stores dates and times as double and booleans as long, and leaves strings
            // alone. SQL Server keeps DateTime as it is.
            Assert.Equal(typeof(double), sqlite.GetDatabaseType(typeof(DateTime)));
            Assert.Equal(typeof(double), sqlite.GetDatabaseType(typeof(TimeSpan)));
            Assert.Equal(typeof(long), sqlite.GetDatabaseType(typeof(bool)));
            Assert.Equal(typeof(string), sqlite.GetDatabaseType(typeof(string)));
            Assert.Equal(typeof(DateTime), sqlServer.GetDatabaseType(typeof(DateTime)));

            // Each dialect reports its own set of supported operations. Access and ODBC return the
            // struct's default value.
            var sqliteSupport = sqlite.DBSupportability;
            Assert.True(sqliteSupport.IsSupportDropTable && sqliteSupport.IsSupportCreateView && sqliteSupport.IsSupportChangeColumnDataType);
            Assert.False(sqliteSupport.IsSupportRowversionColumn);
            var sqlServerSupport = sqlServer.DBSupportability;
            Assert.True(sqlServerSupport.IsSupportRowversionColumn && sqlServerSupport.IsSupportCreateTable);
            Assert.False(sqlServerSupport.IsSupportInsertColumn || sqlServerSupport.IsSupportDropTable);
            var mySqlSupport = mySql.DBSupportability;
            Assert.True(mySqlSupport.IsSupportInsertColumn && mySqlSupport.IsSupportRowversionColumn);
            Assert.False(mySqlSupport.IsSupportChangeColumnRequired);
            var oracleSupport = oracle.DBSupportability;
            Assert.True(oracleSupport.IsSupportDropColumn && oracleSupport.IsSupportRenameTable);
            Assert.False(oracleSupport.IsSupportInsertColumn || oracleSupport.IsSupportRowversionColumn);
            Assert.Equal(default(DBSupportability), access.DBSupportability);
            Assert.Equal(default(DBSupportability), odbc.DBSupportability);
        }

        [Fact]
        public void GetTableName_QualifiesOnlyWithASchema()
        {
            // The schema is joined with a dot and no quoting; an omitted or empty schema leaves
            // the bare name.
            Assert.Equal("Orders", DBUtilities.GetTableName("Orders"));
            Assert.Equal("Orders", DBUtilities.GetTableName("Orders", ""));
            Assert.Equal("sales.Orders", DBUtilities.GetTableName("Orders", "sales"));
        }

        [Fact]
        public void IsInternalTable_SpotsHistoryAndUserInfoTables()
        {
            // The _FGC_WHT history suffix is matched case-sensitively, while the user-info table
            // name is matched in any case. FGC_US_W_HOST counts as internal too.
            Assert.True(DBUtilities.IsInternalTable("Orders_FGC_WHT"));
            Assert.True(DBUtilities.IsInternalTable("fgc_userinfotable"));
            Assert.True(DBUtilities.IsInternalTable("FGC_US_W_HOST"));
            Assert.False(DBUtilities.IsInternalTable("Orders"));
            Assert.False(DBUtilities.IsInternalTable("Orders_fgc_wht"));
        }

        [Fact]
        public void GetRowValue_SkipsAutoIncrementAndReadOnlyColumns()
        {
            var table = new DataTable("Orders");
            table.Columns.Add("ID", typeof(int)).AutoIncrement = true;
            table.Columns.Add("Total", typeof(int)).ReadOnly = true;
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Qty", typeof(int));
            var row = table.Rows.Add(null, 5, "pen", 3);

            // The auto-increment ID and the read-only Total are skipped. The rest come back keyed
            // by column name, in column order.
            var values = DBUtilities.CreateInstance(DataBaseType.Sqlite).GetRowValue(row, table);

            Assert.Equal(new[] { "Name", "Qty" }, values.Keys);
            Assert.Equal("pen", values["Name"]);
            Assert.Equal(3, values["Qty"]);

            // The row may belong to a clone: the columns are taken from the table argument, and
            // the clone's values still come out as ink and 4.
            var copy = table.Clone();
            var copiedRow = copy.Rows.Add(null, 6, "ink", 4);
            Assert.Equal(new object[] { "ink", 4 }, DBUtilities.CreateInstance(DataBaseType.Sqlite).GetRowValue(copiedRow, table).Values);
        }

        [Fact]
        public void GetRealDefaultValueStr_StripsWrappingParenthesesAndQuotes()
        {
            var sqlServer = SqlServerDButilities.Instance;

            // Spaces are trimmed, and the outer parenthesis pairs and the enclosing quotes are
            // removed, so " (('abc')) " gives abc. An empty quoted string or blank text gives
            // null.
            Assert.Equal("abc", sqlServer.GetRealDefaultValueStr(" (('abc')) "));
            Assert.Equal("0", sqlServer.GetRealDefaultValueStr("((0))"));
            Assert.Null(sqlServer.GetRealDefaultValueStr("('')"));
            Assert.Null(sqlServer.GetRealDefaultValueStr("   "));
        }

        [Fact]
        public void GetRealDefaultValueStr_KeepsParenthesesAndQuotesThatAreNotOuterPairs()
        {
            var sqlServer = SqlServerDButilities.Instance;

            // A parenthesis that is not part of an outer pair is kept, as in getdate(), and
            // parentheses inside quotes survive once the quotes are removed. Null input throws
            // NullReferenceException.
            Assert.Equal("getdate()", sqlServer.GetRealDefaultValueStr("(getdate())"));
            Assert.Equal("newid()", sqlServer.GetRealDefaultValueStr("(newid())"));
            Assert.Equal("(none)", sqlServer.GetRealDefaultValueStr("('(none)')"));
            Assert.Throws<NullReferenceException>(() => sqlServer.GetRealDefaultValueStr(null));
        }

        [Fact]
        public void ColumnKinds_AreRecognisedByTheirLists()
        {
            // Each Is...Column check tests membership in its own list of built-in names, and the
            // lists differ: the concurrency column is not a workflow column, and State is not a
            // built-in control column.
            Assert.True(DBNameManager.IsForguncyColumn(DBNameManager.AssignTo));
            Assert.True(DBNameManager.IsForguncyColumn(DBNameManager.UpdateHelpColumnName));
            Assert.True(DBNameManager.IsForguncyColumn(DBNameManager.HistoryTableColumnName.LASTMODIFYDATE));
            Assert.False(DBNameManager.IsForguncyColumn("Price"));

            Assert.True(DBNameManager.IsWorkflowColumn(DBNameManager.LastNotificationTime));
            Assert.False(DBNameManager.IsWorkflowColumn(DBNameManager.ConcurrenceControlColumnName));
            Assert.True(DBNameManager.IsBuiltinControlColumns(DBNameManager.LimitationTime));
            Assert.False(DBNameManager.IsBuiltinControlColumns(DBNameManager.State));
            Assert.True(DBNameManager.IsCreatorModifierColumns(DBNameManager.HistoryTableColumnName.CREATOR));
            Assert.False(DBNameManager.IsCreatorModifierColumns(DBNameManager.HistoryTableColumnName.ID));
        }

        [Fact]
        public void DisplayColumnNames_MapBackToStoredNames()
        {
            // Built-in columns have readable display names that GetRealColumnName maps back,
            // ignoring case, as STATE shows.
            Assert.Equal("Assigned To", DBNameManager.GetDisplayColumnName(DBNameManager.AssignTo));
            Assert.Equal("Last Modified Date", DBNameManager.GetDisplayColumnName(DBNameManager.HistoryTableColumnName.LASTMODIFYDATE));
            foreach (var name in new[]
            {
                DBNameManager.AssignTo, DBNameManager.State,
                DBNameManager.HistoryTableColumnName.CREATOR, DBNameManager.HistoryTableColumnName.CREATEDATE,
                DBNameManager.HistoryTableColumnName.LASTMODIFIER, DBNameManager.HistoryTableColumnName.LASTMODIFYDATE
            })
            {
                Assert.Equal(name, DBNameManager.GetRealColumnName(DBNameManager.GetDisplayColumnName(name)));
            }

            Assert.Equal(DBNameManager.State, DBNameManager.GetRealColumnName("STATE"));
            // The concurrency column shows as Row Version, but GetRealColumnName leaves that text
            // as it is. Unknown names pass through unchanged in both directions.
            Assert.Equal("Row Version", DBNameManager.GetDisplayColumnName(DBNameManager.ConcurrenceControlColumnName));
            Assert.Equal("Row Version", DBNameManager.GetRealColumnName("Row Version"));
            Assert.Equal("Price", DBNameManager.GetDisplayColumnName("Price"));
            Assert.Equal("Price", DBNameManager.GetRealColumnName("Price"));
        }

        [Fact]
        public void BuiltInvisibleTables_AreUserInfoOrHistoryTables()
        {
            // The history check here ignores case, unlike IsInternalTable. Designer and user-info
            // tables, including machine-suffixed ones, are hidden too.
            Assert.True(DBNameManager.IsWorflowHistoryTable("orders_fgc_wht"));
            Assert.True(DBNameManager.IsBuiltInvisibleTable("Orders_FGC_WHT"));
            Assert.True(DBNameManager.IsBuiltInvisibleTable("FGC_DesignerUserInfoTable"));
            Assert.True(DBNameManager.IsBuiltInvisibleTable("fgc_usd_s_host"));
            Assert.False(DBNameManager.IsBuiltInvisibleTable("Orders"));
            // The built-in user-info name carries no machine suffix.
            Assert.Equal("FGC_UserInfoTable", DBNameManager.UserColumnTemporaryTable.GetBuiltInUserInfoTableName());
        }

        [Fact]
        public void NameManagerV3_MapsOnlyItsOwnColumns()
        {
            // V3 recognises only its own column names: the older manager's LimitationTime and
            // CREATOR are not V3 columns.
            Assert.True(DBNameManagerV3.IsWorkflowColumn(DBNameManagerV3.State));
            Assert.False(DBNameManagerV3.IsWorkflowColumn(DBNameManager.LimitationTime));
            Assert.True(DBNameManagerV3.IsCreatorModifierColumns(DBNameManagerV3.TableExtraColumnName.LastModifyDate));
            Assert.False(DBNameManagerV3.IsCreatorModifierColumns(DBNameManager.HistoryTableColumnName.CREATOR));

            // V3 display names map back ignoring case, but GetRealColumnName returns "Created By"
            // unchanged.
            Assert.Equal("Created By", DBNameManagerV3.GetDisplayColumnName(DBNameManagerV3.TableExtraColumnName.Creator));
            Assert.Equal("Last Modified By", DBNameManagerV3.GetDisplayColumnName(DBNameManagerV3.TableExtraColumnName.LastModifiyer));
            Assert.Equal(DBNameManagerV3.AssignTo, DBNameManagerV3.GetRealColumnName("assigned to"));
            Assert.Equal(DBNameManagerV3.State, DBNameManagerV3.GetRealColumnName("State"));
            Assert.Equal("Created By", DBNameManagerV3.GetRealColumnName("Created By"));
        }

        [Fact]
        public void GetFiltedServerDBTableDefine_HidesInternalTablesAndBuiltInColumns()
        {
            var orders = new DataTable("Orders");
            // The table mixes a user column, AssignTo and three built-in columns that the filter
            // is expected to drop.
            foreach (var name in new[] { "Name", DBNameManager.AssignTo, DBNameManager.ConcurrenceControlColumnName, DBNameManager.LimitationTime, DBNameManager.HistoryTableColumnName.CREATOR })
            {
                orders.Columns.Add(name);
            }
            var ordersDefine = new TableDefine(orders);
            var input = new List<TableDefine> { new TableDefine(new DataTable("FGC_UserInfoTable")), ordersDefine, new TableDefine(new DataTable("Orders_FGC_WHT")) };

            // The user-info and history tables are dropped. The remaining definition is the same
            // object, with its built-in columns removed in place and AssignTo kept.
            var result = DataMigrateMappingInfoHelper.GetFiltedServerDBTableDefine(input);

            Assert.Same(ordersDefine, Assert.Single(result));
            Assert.Equal(new[] { "Name", DBNameManager.AssignTo }, ordersDefine.Columns.Select(c => c.ColumnName));
            // A null list, or a list holding a null definition, gives null instead of a filtered
            // list.
            Assert.Null(DataMigrateMappingInfoHelper.GetFiltedServerDBTableDefine(null));
            Assert.Null(DataMigrateMappingInfoHelper.GetFiltedServerDBTableDefine(new List<TableDefine> { new TableDefine(orders), null }));
        }

        [Fact]
        public void TableDefine_TakesColumnTypesRequiredAndUniqueFromTheTable()
        {
            var table = new DataTable("Orders");
            table.Columns.Add("Code", typeof(string)).Unique = true;
            table.Columns.Add("Qty", typeof(int)).AllowDBNull = false;
            table.Columns.Add("Note", typeof(string)).SetUnique(true);
            table.Columns.Add("When", typeof(DateTime));

            // Require comes from AllowDBNull being false, and IsUnique comes from either
            // DataColumn.Unique or the flag set by SetUnique. A null table leaves both the name
            // and the columns null.
            var define = new TableDefine(table);

            Assert.Equal("Orders", define.TableName);
            Assert.Equal(new[] { "Code", "Qty", "Note", "When" }, define.Columns.Select(c => c.ColumnName));
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(string), typeof(DateTime) }, define.Columns.Select(c => c.Type));
            Assert.Equal(new[] { false, true, false, false }, define.Columns.Select(c => c.Require));
            Assert.Equal(new[] { true, false, true, false }, define.Columns.Select(c => c.IsUnique));
            var empty = new TableDefine((DataTable)null);
            Assert.Null(empty.TableName);
            Assert.Null(empty.Columns);
        }
    }

    /// <summary>
    /// Runs in the process-state collection because it changes the static MachineName, which other
    /// tests would see.
    /// </summary>
    [Collection(ProcessStateCollection.Name)]
    public class UserInfoTableNameTests
    {
        [Fact]
        public void GetUserInfoTableName_BuildsPrefixAndCleanedMachineName()
        {
            var oldMachineName = DBNameManager.UserColumnTemporaryTable.MachineName;
            try
            {
                // A 43-character machine name with a non-ASCII letter and a hyphen shows the
                // cleaning. For SQL Server the hyphen becomes an underscore and the name is cut to
                // 40 characters: 10 for the prefix, then Bü_, then 27 x.
                DBNameManager.UserColumnTemporaryTable.MachineName = "Bü-" + new string('x', 40);

                // SQLite with the Form provider and false as the second argument gets the plain
                // table name, with no machine part.
                Assert.Equal("FGC_UserInfoTable", DBNameManager.UserColumnTemporaryTable.GetUserInfoTableName(DataBaseType.Sqlite, false, UserProviderType.Form));
                var sqlServerName = DBNameManager.UserColumnTemporaryTable.GetUserInfoTableName(DataBaseType.SqlServer, true, UserProviderType.Windows);
                Assert.Equal("FGC_USD_W_Bü_" + new string('x', 27), sqlServerName);
                Assert.True(DBUtilities.IsInternalTable(sqlServerName));
                // MySQL and Oracle names are cut to 28 characters, and the ü is replaced by an
                // underscore too, giving FGC_US_ plus B__ plus 18 x. The SecurityProvider name has
                // an extra S_ part and so keeps two fewer x.
                Assert.Equal("FGC_US_B__" + new string('x', 18), DBNameManager.UserColumnTemporaryTable.GetUserInfoTableName(DataBaseType.MySql, false, UserProviderType.Form));
                Assert.Equal("FGC_US_S_B__" + new string('x', 16), DBNameManager.UserColumnTemporaryTable.GetUserInfoTableName(DataBaseType.Oracle, false, UserProviderType.SecurityProvider));
            }
            finally
            {
                // Restoring the name in finally keeps the change from leaking into later tests.
                DBNameManager.UserColumnTemporaryTable.MachineName = oldMachineName;
            }
        }
    }
}
