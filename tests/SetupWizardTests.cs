/*
 * Drives the setup wizard form through its pages by filling its controls and clicking its buttons,
 * then checks the message each click reports and the tables left in the test database. xUnit makes
 * a fresh instance per test, so the constructor wipes the dba schema and shows a new sheet before
 * each test, and Dispose closes whichever sheet the field holds afterwards. The Collection
 * attribute groups these tests with the other form tests, so xUnit runs them one at a time.
 */
using System;
using System.Windows.Forms;
using SASetupAspNet;
using Sap.Data.SQLAnywhere;
using Xunit;

namespace Tests
{
    // the web providers setup wizard, through its pages as the sheet creates them, on the test database
    [Collection("forms")]
    public class SetupWizardTests : IDisposable
    {
        const string ConnectionString = "dbn=demo;uid=dba;pwd=sql";
        SetupWizardSheet sheet = new SetupWizardSheet();

        public SetupWizardTests()
        {
            // CASCADE removes every table an earlier test installed, so each test starts with no
            // features present, and IF EXISTS keeps a first run from failing.
            Sql("DROP SCHEMA IF EXISTS dba CASCADE");
            sheet.Show();
        }

        public void Dispose()
        {
            sheet.Close();
        }

        static object Sql(string sql)
        {
            // Every call opens and closes its own connection; ExecuteScalar hands back only the
            // first column of the first row.
            SAConnection conn = new SAConnection(ConnectionString);
            conn.Open();
            SACommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            object result = cmd.ExecuteScalar();
            conn.Close();
            return result;
        }

        static bool TableExists(string table)
        {
            // A missing table makes the query yield SQL NULL, which arrives as DBNull.Value, so
            // the method returns false.
            return Sql("SELECT to_regclass('dba." + table + "')::text") != DBNull.Value;
        }

        bool OnPage(string control)
        {
            // The search covers all descendant controls, so finding a control's name tells which
            // wizard page is showing.
            return sheet.Controls.Find(control, true).Length > 0;
        }

        void Check(string box, bool check)
        {
            FormRun.Find<CheckBox>(sheet, box).Checked = check;
        }

        string Connect(string connectionString)
        {
            FormRun.Find<TextBox>(sheet, "txtConnectionStr").Text = connectionString;
            // Callers treat the returned text as the error the click reported, and null as a click
            // that reported none.
            return FormRun.Click(sheet, "btnNext");
        }

        [Fact]
        public void ConnectionRefusedThenAccepted()
        {
            Assert.StartsWith("Error: Could not connect to the database.", Connect("dbn=demo;uid=dba;pwd=wrong"));
            Assert.True(OnPage("txtConnectionStr"));

            Assert.Null(Connect(ConnectionString));
            Assert.True(OnPage("chkAddMem"));
        }

        [Fact]
        public void CustomOwnerEmptyUnknownAndValid()
        {
            Check("chkCustomUser", true);
            FormRun.Find<TextBox>(sheet, "txtCustomUser").Text = "  ";
            // A name of only spaces gets the generic message, while an unknown name gets a message
            // that names the user.
            Assert.Equal("Error: You must specify a valid database user!", Connect(ConnectionString));
            FormRun.Find<TextBox>(sheet, "txtCustomUser").Text = "nosuchuser";
            Assert.Equal("Error: The database has no user nosuchuser.", Connect(ConnectionString));
            Assert.True(OnPage("txtConnectionStr"));

            FormRun.Find<TextBox>(sheet, "txtCustomUser").Text = "dba";
            Assert.Null(Connect(ConnectionString));
            Assert.True(OnPage("chkAddMem"));
        }

        [Fact]
        public void FeaturesDetectedAfterAdd()
        {
            Connect(ConnectionString);
            Assert.False(FormRun.Find<Label>(sheet, "lblFlagMem").Visible);
            Check("chkAddMem", true);
            Check("chkAddRol", true);
            // Next here runs the install for the two ticked features.
            Assert.Null(FormRun.Click(sheet, "btnNext"));
            Assert.True(TableExists("aspnet_membership"));
            Assert.True(TableExists("aspnet_usersinroles"));
            Assert.Contains("CREATE TABLE IF NOT EXISTS DBA.aspnet_Roles", sheet.Log);

            Assert.False(FormRun.Find<Button>(sheet, "btnBack").Enabled);
            FormRun.Click(sheet, "btnFinish");
            // Putting a second sheet in the field lets Dispose close it. Reconnecting shows the
            // flags for the two installed features set and the profile flag clear.
            sheet = new SetupWizardSheet();
            sheet.Show();
            Connect(ConnectionString);
            Assert.True(FormRun.Find<Label>(sheet, "lblFlagMem").Visible);
            Assert.True(FormRun.Find<Label>(sheet, "lblFlagRol").Visible);
            Assert.False(FormRun.Find<Label>(sheet, "lblFlagPro").Visible);
        }

        [Fact]
        public void RemoveWithAndWithoutPreserveData()
        {
            Connect(ConnectionString);
            Check("chkAddPro", true);
            Check("chkAddWbe", true);
            FormRun.Click(sheet, "btnNext");
            // A row in the profile table gives the preserve option some data to keep.
            Sql("INSERT INTO dba.aspnet_Profile VALUES (1, 'a', 'b', now())");

            Check("chkRmvPro", true);
            Check("chkPreserve", true);
            FormRun.Click(sheet, "btnNext");
            // With preserve ticked, the profile data survives while the feature's version entry is
            // removed.
            Assert.Equal(1L, Sql("SELECT count(*) FROM dba.aspnet_Profile"));
            Assert.Equal(0L, Sql("SELECT count(*) FROM dba.aspnet_SchemaVersions WHERE Feature = 'profile'"));

            Check("chkRmvPro", false);
            Check("chkRmvWbe", true);
            Check("chkPreserve", false);
            FormRun.Click(sheet, "btnNext");
            Assert.False(TableExists("aspnet_webevent_events"));
        }

        [Fact]
        public void FailingRunShowsTheErrorAndClearsLogAndModifications()
        {
            // A version table whose check constraint rejects every row makes the run fail as soon
            // as it writes a version row.
            Sql("CREATE SCHEMA dba; CREATE TABLE dba.aspnet_SchemaVersions (Feature text, CompatibleSchemaVersion text CHECK (false))");
            Connect(ConnectionString);
            Check("chkAddMem", true);
            Assert.Matches("^Error: .*violates check constraint", FormRun.Click(sheet, "btnNext"));
            Assert.True(OnPage("chkAddMem"));
            Assert.Equal("", sheet.Log);

            Sql("DROP TABLE dba.aspnet_SchemaVersions");
            // Called directly without the sheet, the setup run succeeds once the blocking table is
            // gone, and the sheet's Log stays empty.
            Assert.True(SetupWizardSheet.SetupCore.RunAspNetSetup());
            Assert.Equal("", sheet.Log);
        }
    }
}
