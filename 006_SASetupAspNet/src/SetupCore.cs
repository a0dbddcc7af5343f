/*
 * Sets up the web site providers' tables in a database: a common part (applications, users and
 * the schema version table) and one set of tables for each feature, all in the owner's schema.
 * Additions and removals are registered first, then run together; each statement run is written
 * to the log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Sap.Data.SQLAnywhere;

namespace SASetupAspNet {
    /// <summary>
    /// Callers have to follow this order: InitConnection opens the connection that every query
    /// uses. SetResourceOwner picks the schema that the queries name. Features are then registered,
    /// and RunAspNetSetup runs them.
    /// </summary>
    public class SetupCore {
        // the version table's name of the common part and of each feature, in Feature's order
        private static readonly string[] s_featureNames = { "common", "membership", "role manager", "profile", "personalization", "health monitoring" };

        /// <summary>
        /// Entry 0 is the common part and entries 1 to 5 follow Feature's numbers. Each string is a
        /// table name, a space and then its columns. RunAspNetSetup reads the name up to the first
        /// space, so "aspnet_Roles (RoleId ..." gives aspnet_Roles.
        /// </summary>
        private static readonly string[][] s_tables = {
            new string[] {
                "aspnet_Applications (ApplicationId serial PRIMARY KEY, ApplicationName varchar(256) NOT NULL UNIQUE)",
                "aspnet_Users (UserId serial PRIMARY KEY, ApplicationId int NOT NULL, UserName varchar(256) NOT NULL, LastActivityDate timestamp)",
                "aspnet_SchemaVersions (Feature varchar(128) PRIMARY KEY, CompatibleSchemaVersion varchar(128) NOT NULL)" },
            new string[] { "aspnet_Membership (UserId int PRIMARY KEY, Password varchar(128) NOT NULL, Email varchar(256), IsApproved boolean NOT NULL, CreateDate timestamp NOT NULL)" },
            new string[] {
                "aspnet_Roles (RoleId serial PRIMARY KEY, ApplicationId int NOT NULL, RoleName varchar(256) NOT NULL)",
                "aspnet_UsersInRoles (UserId int NOT NULL, RoleId int NOT NULL, PRIMARY KEY (UserId, RoleId))" },
            new string[] { "aspnet_Profile (UserId int PRIMARY KEY, PropertyNames text NOT NULL, PropertyValuesString text NOT NULL, LastUpdatedDate timestamp NOT NULL)" },
            new string[] {
                "aspnet_Paths (PathId serial PRIMARY KEY, ApplicationId int NOT NULL, Path varchar(256) NOT NULL)",
                "aspnet_PersonalizationAllUsers (PathId int PRIMARY KEY, PageSettings bytea NOT NULL)",
                "aspnet_PersonalizationPerUser (Id serial PRIMARY KEY, PathId int NOT NULL, UserId int NOT NULL, PageSettings bytea NOT NULL)" },
            new string[] { "aspnet_WebEvent_Events (EventId char(32) PRIMARY KEY, EventTime timestamp NOT NULL, EventType varchar(256) NOT NULL, Message text, Details text)" }
        };

        private TextWriter log;
        private SAConnection conn;
        /// <summary>
        /// This is the schema name. It is pasted into the SQL text rather than bound as a
        /// parameter.
        /// </summary>
        private string owner = "DBA";
        /// <summary>
        /// When true, a removal deletes only the feature's version row and keeps its tables and
        /// data.
        /// </summary>
        private bool preserveData;
        /// <summary>
        /// The dictionary is sorted by Feature, so the run follows the enum's order whatever order
        /// features were registered in. It holds one action per feature.
        /// </summary>
        private SortedDictionary<Feature, char> modifications = new SortedDictionary<Feature, char>();

        public SetupCore(TextWriter log) {
            this.log = log;
        }

        /// <summary>
        /// The old connection is closed first. If the new one fails to open, conn stays null and
        /// the provider's error becomes the inner exception.
        /// </summary>
        public void InitConnection(string connectionString) {
            if (conn != null) {
                conn.Close();
                conn = null;
            }
            try {
                SAConnection newConn = new SAConnection(connectionString);
                newConn.Open();
                conn = newConn;
            }
            catch (Exception exc) {
                throw new Exception("Could not connect to the database.", exc);
            }
        }

        public void ValidateOwner(string owner) {
            // The role name is compared case-insensitively. The method only checks the name and
            // does not change the owner that is used.
            if (Convert.ToInt32(Command("SELECT count(*) FROM pg_roles WHERE lower(rolname) = lower(?)", owner).ExecuteScalar()) == 0) {
                throw new Exception("The database has no user " + owner + ".");
            }
        }

        public void SetResourceOwner(string owner) {
            this.owner = owner;
        }

        public void SetPreserveData(bool preserveData) {
            this.preserveData = preserveData;
        }

        // The version of the common part and of each feature, "0" where it is not installed.
        public string[] GetInstalledFeatureVersions() {
            // Index 0 is the common part and indexes 1 to 5 are the Feature values.
            string[] versions = { "0", "0", "0", "0", "0", "0" };
            // The schema and table were created with unquoted names, which PostgreSQL folds to
            // lower case. That is why the owner is lowered here: "DBA" is looked up as the schema
            // dba.
            if (Convert.ToInt32(Command("SELECT count(*) FROM information_schema.tables WHERE table_schema = lower(?) AND table_name = 'aspnet_schemaversions'", owner).ExecuteScalar()) == 0) {
                return versions;
            }
            using (System.Data.IDataReader reader = Command("SELECT Feature, CompatibleSchemaVersion FROM " + owner + ".aspnet_SchemaVersions").ExecuteReader()) {
                while (reader.Read()) {
                    // Names the array does not know are skipped. A row ("role manager", "1") sets
                    // versions[2] to "1".
                    int index = Array.IndexOf(s_featureNames, reader.GetString(0));
                    if (index >= 0) {
                        versions[index] = reader.GetString(1);
                    }
                }
            }
            return versions;
        }

        // action: 'A' adds the feature, 'R' removes it
        public void RegisterFeatureModification(Feature feature, char action) {
            // Registering the same feature again replaces its earlier action.
            modifications[feature] = action;
        }

        public void ClearModificationLists() {
            modifications.Clear();
        }

        // Runs the registered additions and removals; false when a statement failed, whose error it shows.
        public bool RunAspNetSetup() {
            try {
                foreach (KeyValuePair<Feature, char> modification in modifications) {
                    // The enum value is used as the index into both s_featureNames and s_tables.
                    int index = (int)modification.Key;
                    // Any action other than 'A' is treated as a removal.
                    if (modification.Value == 'A') {
                        // IF NOT EXISTS and ON CONFLICT DO NOTHING let the common part be created
                        // again for each added feature. They also let a failed run be repeated.
                        // Adding Membership and then Roles creates the common tables only once.
                        Run("CREATE SCHEMA IF NOT EXISTS " + owner);
                        // the common part first, then the feature
                        foreach (int part in new int[] { 0, index }) {
                            foreach (string table in s_tables[part]) {
                                Run("CREATE TABLE IF NOT EXISTS " + owner + "." + table);
                            }
                            Run("INSERT INTO " + owner + ".aspnet_SchemaVersions VALUES (?, ?) ON CONFLICT DO NOTHING", s_featureNames[part], "1");
                        }
                    }
                    else {
                        // A removal never touches the common part, because no Feature has the
                        // value 0.
                        Run("DELETE FROM " + owner + ".aspnet_SchemaVersions WHERE Feature = ?", s_featureNames[index]);
                        if (!preserveData) {
                            foreach (string table in s_tables[index]) {
                                Run("DROP TABLE IF EXISTS " + owner + "." + table.Substring(0, table.IndexOf(' ')));
                            }
                        }
                    }
                }
            }
            catch (SAException exc) {
                log.WriteLine(exc.Message);
                // the page clears the log after a failed run: the user is told why here
                MessageBox.Show(exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The list is cleared only after every statement has succeeded.
            modifications.Clear();
            return true;
        }

        private void Run(string sql, params string[] values) {
            // The statement is logged before it runs, so a failing statement is the last line in
            // the log.
            log.WriteLine(sql + ";");
            Command(sql, values).ExecuteNonQuery();
        }

        // a command with its '?' parameters bound in order
        private SACommand Command(string sql, params string[] values) {
            // InitConnection must have succeeded first, or conn is null. Every value is bound as a
            // string.
            SACommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach (string value in values) {
                SAParameter parm = cmd.CreateParameter();
                parm.Value = value;
                cmd.Parameters.Add(parm);
            }
            return cmd;
        }
    }
}
