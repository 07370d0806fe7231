/*
 * Tests two shared helpers that need no phone. JsonUtilsTests checks that a CommonContract
 * survives a JSON round trip with its enums written as numbers and its GUID and non-ASCII Data
 * kept. It also checks that a truncated frame parses to null instead of throwing.
 * SQLiteDBHelperTests creates a database file from a schema and runs a two-statement batch with a
 * parameter, a scalar count, and parameterized and plain table queries on it. It skips itself
 * where the native library will not load.
 */
using System;
using System.IO;
using System.Data.SQLite;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    public class JsonUtilsTests
    {
        [Fact]
        public void CommonContractTravelsWithEnumsAsNumbersAndComesBack()
        {
            CommonContract cc = new CommonContract
            {
                Cmd = DeviceCmd.APK,
                CmdParam = CommandParams.Export,
                CmdStatus = CommandStatus.Canceled,
                Data = "{\"x\":\"é\"}"
            };

            string json = JsonUtils.GetJson(cc);
            CommonContract back = JsonUtils.ParseFromJson<CommonContract>(json);

            // The expected numbers are the enum values APK = 17, Export = 6 and Canceled = 3, so
            // renumbering these enums changes what goes on the wire.
            Assert.Contains("\"Cmd\":17", json);
            Assert.Contains("\"CmdParam\":6", json);
            Assert.Contains("\"CmdStatus\":3", json);
            Assert.Equal(DeviceCmd.APK, back.Cmd);
            Assert.Equal(CommandParams.Export, back.CmdParam);
            Assert.Equal(cc.Data, back.Data);
            Assert.Equal(cc.GUID, back.GUID);
        }

        [Fact]
        public void ACutFrameGivesNull()
        {
            // The frame breaks off after "Cmd":, and ParseFromJson returns null for it.
            Assert.Null(JsonUtils.ParseFromJson<CommonContract>("{\"Cmd\":"));
        }
    }

    public class SQLiteDBHelperTests
    {
        private readonly Xunit.Abstractions.ITestOutputHelper mOut;

        public SQLiteDBHelperTests(Xunit.Abstractions.ITestOutputHelper output)
        {
            mOut = output;
        }

        /// <summary>
        /// System.Data.SQLite ships its native part for some machines only (linux-x64 here, not
        /// Arm): where it doesn't load, tests that open a database say so and don't run.
        /// </summary>
        internal static bool SqliteLoads(Xunit.Abstractions.ITestOutputHelper output)
        {
            try
            {
                using (SQLiteConnection c = new SQLiteConnection("Data Source=:memory:"))
                {
                    c.Open();
                }
                return true;
            }
            catch (Exception e)
            {
                output.WriteLine("Not run: System.Data.SQLite's native library doesn't load on this machine (" + e.GetType().Name + ").");
                return false;
            }
        }

        [Fact]
        public void RunsBatchesAndParametersOnAFileItCreated()
        {
            // Returns early, so the test passes without running, where SQLite cannot load.
            if (!SqliteLoads(mOut)) return;
            string file = Path.Combine(Path.GetTempPath(), "sqlitedbhelper-test.db");
            // Removes a file left by an earlier run so CreateDB starts fresh; File.Delete does
            // nothing when the file is absent.
            File.Delete(file);
            SQLiteDBHelper.CreateDB(file, new[] { "CREATE TABLE backup(num INTEGER, name TEXT)" });
            SQLiteDBHelper db = new SQLiteDBHelper(file);

            int rows = db.ExecuteNonQuery("INSERT INTO backup VALUES(1,'a'); INSERT INTO backup VALUES(@num,'b');", new SQLiteParameter("@num", 2));

            // ExecuteNonQuery counts the rows changed by both statements of the batch, 1 + 1.
            Assert.Equal(2, rows);
            // Comparing the ToString form avoids depending on the numeric type the scalar comes
            // back as.
            Assert.Equal("2", db.ExecuteScalar("SELECT COUNT(*) FROM backup", null).ToString());
            Assert.Equal("b", db.ExecuteDataTable("SELECT name FROM backup WHERE num=@num", new SQLiteParameter("@num", 2)).Rows[0]["name"]);
            Assert.Equal(2, db.ExecuteDataTable("SELECT * FROM backup").Rows.Count);
            File.Delete(file);
        }
    }
}
