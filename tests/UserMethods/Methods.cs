/*
 * Static methods run inside the database server, taking and returning SQL values. Some of them run
 * statements on the calling session through SAServerSideConnection.Connection, so the work they do
 * shares that session's state.
 */
using System;
using System.Data;
using System.IO;
using Sap.Data.SQLAnywhere;
using Sap.SQLAnywhere.Server;

namespace UserMethods
{
    public class Methods
    {
        public static int Add(int a, string b)
        {
            // Add(2, "40") returns 42, and text that isn't an integer makes Parse throw.
            return a + Int32.Parse(b);
        }

        public static void Swap(ref int a, out string b)
        {
            // The text is built before the doubling, so a of 5 gives b "was 5" and a 10.
            b = "was " + a;
            a = a * 2;
        }

        public static void Numbers(int count, IDataReader[] results)
        {
            SACommand cmd = SAServerSideConnection.Connection.CreateCommand();
            cmd.CommandText = "SELECT g AS n, 'row ' || g AS label FROM generate_series(1, ?) g";
            SAParameter parm = cmd.CreateParameter();
            parm.Value = count;
            cmd.Parameters.Add(parm);
            // The reader goes back through the results array still open, with one row per value
            // from 1 to count and no rows when count is below 1.
            results[0] = cmd.ExecuteReader();
        }

        public static int CountNotes(string note)
        {
            SACommand cmd = SAServerSideConnection.Connection.CreateCommand();
            // The temporary table lasts for the session, so repeated calls count every note so
            // far: the first call returns 1 and the second returns 2.
            cmd.CommandText = "CREATE TEMP TABLE IF NOT EXISTS clr_notes (note text)";
            cmd.ExecuteNonQuery();
            cmd.CommandText = "INSERT INTO clr_notes VALUES (?)";
            SAParameter parm = cmd.CreateParameter();
            parm.Value = note;
            cmd.Parameters.Add(parm);
            cmd.ExecuteNonQuery();
            // A fresh command keeps the insert's parameter off the count query.
            cmd = SAServerSideConnection.Connection.CreateCommand();
            cmd.CommandText = "SELECT count(*) FROM clr_notes";
            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        public static void Hello(string name)
        {
            Console.WriteLine("hello " + name);
        }

        public static byte[] Reverse(byte[] bytes)
        {
            // The array is reversed in place, and the same array is returned.
            Array.Reverse(bytes);
            return bytes;
        }

        public static DateTime AddDays(DateTime date, int days)
        {
            return date.AddDays(days);
        }

        // whether this process holds the file open: an open handle refuses a handle of its own
        public static bool CanOpenAlone(string path)
        {
            try
            {
                // A missing file also raises an IOException, so it gives false as well.
                new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public static int Fail()
        {
            throw new InvalidOperationException("the user method failed");
        }
    }
}
