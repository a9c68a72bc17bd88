/*
 * Integration tests that build folder trees, list files and table rows under a scratch root, then
 * run one file-copy job or the whole service and check the copied files and the log text. xUnit
 * creates a fresh instance per test, so the constructor wipes Root and the log and starts
 * sqlserver.py under python3, and Dispose kills that process. AddRow only works while that process
 * is listening. Every expected output folder is named after Period.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using DataAccess;
using Xunit;

namespace DorbeLix.Tests
{
    /// <summary>
    /// Runs the jobs with the settings in this project's App.config, whose folders lie under Root,
    /// against the SQL Server stand-in in stubs/ on port 14331.
    /// </summary>
    public class JobTests : IDisposable
    {
        const string Root = "/tmp/dorbelix-tests/";
        /// <summary>
        /// Yesterday's date formatted yyyyMMdd from the local clock, taken once when the class
        /// loads; the jobs are expected to read and write folders named the same way.
        /// </summary>
        static readonly string Period = DateTime.Now.AddDays(-1).ToString("yyyyMMdd");
        /// <summary>
        /// The assertions read the jobs' log text back from this file in the test output folder.
        /// </summary>
        static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DorbeLix.log");
        readonly Process sqlServer;

        public JobTests()
        {
            // Root also holds the data folder handed to the SQL process, so this clears earlier
            // files and rows that could otherwise satisfy this test's asserts.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            File.Delete(LogPath);
            // Four levels up from the test binaries gives the project root that holds the stubs
            // and src folders.
            var project = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../"));
            // Arguments are the port, a data folder under Root and the tblM_MoveFileList.sql
            // script.
            sqlServer = Process.Start("python3", string.Format("{0}stubs/sqlserver.py 14331 {1}data {0}src/tblM_MoveFileList.sql", project, Root));
            // Polls until the port accepts a connection, sleeping 100 ms between tries; once tries
            // reaches 50 the filter is false and the SocketException escapes, so setup fails after
            // about five seconds.
            for (var tries = 0; ; tries++)
            {
                try
                {
                    new TcpClient("127.0.0.1", 14331).Close();
                    break;
                }
                catch (SocketException) when (tries < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            // Kills and waits so the port and Root are free before the next test's constructor
            // runs.
            sqlServer.Kill();
            sqlServer.WaitForExit();
        }

        static void Write(string path)
        {
            // Each file's content is its own path, which lets an assert tell which source file a
            // copy came from.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, path);
        }

        /// <summary>
        /// Inserts one five-column row into tblM_MoveFileList; null becomes DBNull.Value because
        /// AddWithValue with a plain null leaves the parameter without a value.
        /// </summary>
        static void AddRow(params object[] values)
        {
            using (var connection = new SqlConnection(AppConfig.CommonConnectionString))
            using (var command = new SqlCommand("INSERT INTO Dalvotia_Common..tblM_MoveFileList VALUES (@p0, @p1, @p2, @p3, @p4)", connection))
            {
                for (var i = 0; i < values.Length; i++)
                    command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        static void WriteList(params string[] lines)
        {
            // The header line comes first, then the entries, each with five fields split by | in
            // the header's order.
            File.WriteAllLines(Root + "FileConfig.txt", new[] { "name|date format|source folder|target folder|date subfolder flag" });
            File.AppendAllLines(Root + "FileConfig.txt", lines);
        }

        [Fact]
        public void ServiceTickRunsEveryJob()
        {
            // One input per job: a file in the period folder, a listed file under a dated
            // subfolder, and a table row with null format fields.
            Write(Root + "Source/" + Period + "/day.txt");
            Write(Root + "List/" + Period + "/listed.txt");
            WriteList("listed.txt|yyyyMMdd|" + Root + "List/|" + Root + "ListOut/|true");
            Write(Root + "Table/table.csv");
            AddRow(Root + "Table", null, Root + "TableOut", "table.csv", null);

            // Constructing Service1 is expected to start its timer; the loop waits up to 90
            // seconds for the table job's output before the three checks.
            var service = new Service1();
            try
            {
                for (var seconds = 0; seconds < 90 && !File.Exists(Root + "TableOut/" + Period + "/table.csv"); seconds++)
                    Thread.Sleep(1000);
            }
            finally
            {
                // Stopping in finally keeps a timeout or failed wait from leaving the service
                // ticking into later tests.
                service.Stop();
            }

            Assert.True(File.Exists(Root + "Target/" + Period + "/day.txt"));
            Assert.True(File.Exists(Root + "ListOut/" + Period + "/listed.txt"));
            Assert.True(File.Exists(Root + "TableOut/" + Period + "/table.csv"));
        }

        [Fact]
        public void ServiceRunsTheJobsOnTheFirstTickOfAnHourOnly()
        {
            Write(Root + "Source/" + Period + "/day.txt");
            var service = new Service1();
            // The private handler is invoked directly with null sender and arguments, so no timer
            // wait is needed.
            var tick = typeof(Service1).GetMethod("timer1_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                tick.Invoke(service, new object[] { null, null });
                Assert.True(File.Exists(Root + "Target/" + Period + "/day.txt"));
                File.Delete(Root + "Target/" + Period + "/day.txt");
                // A second tick in the same hour must not copy again, shown by the deleted output
                // staying absent.
                tick.Invoke(service, new object[] { null, null });
            }
            finally
            {
                service.Stop();
            }

            Assert.False(File.Exists(Root + "Target/" + Period + "/day.txt"));
        }

        [Fact]
        public void TransferFileCopiesTopLevelFilesOfThePeriodFolder()
        {
            Write(Root + "Source/" + Period + "/a.txt");
            Write(Root + "Source/" + Period + "/old1.txt");
            Write(Root + "Source/" + Period + "/old2.txt");
            Write(Root + "Source/" + Period + "/sub/b.txt");
            // old1 and old2 already exist in the target, and the test expects their target paths
            // to appear in the log.
            Write(Root + "Target/" + Period + "/old1.txt");
            Write(Root + "Target/" + Period + "/old2.txt");

            new TransferFile().DailyTransferFile();

            Assert.Equal(Root + "Source/" + Period + "/a.txt", File.ReadAllText(Root + "Target/" + Period + "/a.txt"));
            Assert.Contains(Root + "Target/" + Period + "/old1.txt", File.ReadAllText(LogPath));
            Assert.Contains(Root + "Target/" + Period + "/old2.txt", File.ReadAllText(LogPath));
            // Only top-level files count, so the sub folder must not be created in the target.
            Assert.False(Directory.Exists(Root + "Target/" + Period + "/sub"));
        }

        [Fact]
        public void TransferFileLogsAndSkipsAMissingPeriodFolder()
        {
            // Only a folder not named after Period exists, so the job finds no source folder for
            // the period.
            Write(Root + "Source/other/a.txt");

            new TransferFile().DailyTransferFile();

            Assert.Contains("Source directory does not exist or could not be found: " + Root + "Source/" + Period, File.ReadAllText(LogPath));
            Assert.False(Directory.Exists(Root + "Target/" + Period));
        }

        [Fact]
        public void TransferFileDetailsCopiesListedFiles()
        {
            Write(Root + "List/" + Period + "/data_" + Period + ".txt");
            Write(Root + "List/plain.txt");
            // The # in the name is expected to become Period and the true flag adds the Period
            // subfolder to the source, while plain.txt with false is read straight from List; both
            // land under ListOut/Period.
            WriteList("data_#.txt|yyyyMMdd|" + Root + "List/|" + Root + "ListOut/|true",
                "plain.txt|yyyyMMdd|" + Root + "List/|" + Root + "ListOut/|false");

            new TransferFileDetails().DailyTransferFileDetails();

            Assert.True(File.Exists(Root + "ListOut/" + Period + "/data_" + Period + ".txt"));
            Assert.True(File.Exists(Root + "ListOut/" + Period + "/plain.txt"));
        }

        [Fact]
        public void TransferFileDetailsLogsAMissingListedFileAndGoesOnToTheNextLine()
        {
            Write(Root + "List/plain.txt");
            // A missing file and a line with no | fields come before plain.txt, which must still
            // be copied.
            WriteList("missing.txt|yyyyMMdd|" + Root + "List/|" + Root + "ListOut/|false", "bad line",
                "plain.txt|yyyyMMdd|" + Root + "List/|" + Root + "ListOut/|false");

            new TransferFileDetails().DailyTransferFileDetails();

            // A regex match, so the dots in the path match any character.
            Assert.Matches("ERROR Message : Could not find .*" + Root + "List/missing.txt", File.ReadAllText(LogPath));
            Assert.True(File.Exists(Root + "ListOut/" + Period + "/plain.txt"));
        }

        [Fact]
        public void MoveFileMinioCopiesRowFilesIntoThePeriodFolder()
        {
            Write(Root + "Minio/" + Period + "/report_" + Period + "_1.csv");
            Write(Root + "Minio/" + Period + "/report_" + Period + "_2.csv");
            Write(Root + "Minio/" + Period + "/other.csv");
            // The # in the folder and pattern becomes Period, and the * wildcard must match both
            // report files but not other.csv.
            AddRow(Root + "Minio/#", "yyyyMMdd", Root + "MinioOut", "report_#*.csv", "yyyyMMdd");

            new MoveFileMinio().MoveFileMinioInit();

            var copied = Array.ConvertAll(Directory.GetFiles(Root + "MinioOut/" + Period), Path.GetFileName);
            // GetFiles gives no fixed order, so the names are sorted before comparing.
            Array.Sort(copied);
            Assert.Equal(new[] { "report_" + Period + "_1.csv", "report_" + Period + "_2.csv" }, copied);
        }

        [Fact]
        public void MoveFileMinioLogsAMissingFileAndGoesOnToTheNextRow()
        {
            Write(Root + "Minio/found.csv");
            Write(Root + "Minio/old.csv");
            Write(Root + "MinioOut/" + Period + "/old.csv");
            // Rows in order: a missing file, a missing folder with a wildcard, a file already in
            // the target, then one that exists; found.csv must still be copied.
            AddRow(Root + "Minio", null, Root + "MinioOut", "missing.csv", null);
            AddRow(Root + "Minio/none", null, Root + "MinioOut", "*.csv", null);
            AddRow(Root + "Minio", null, Root + "MinioOut", "old.csv", null);
            AddRow(Root + "Minio", null, Root + "MinioOut", "found.csv", null);

            new MoveFileMinio().MoveFileMinioInit();

            Assert.Contains("Could Not Find \"" + Root + "Minio/missing.csv\"", File.ReadAllText(LogPath));
            Assert.Contains("Could Not Find \"" + Root + "Minio/none/*.csv\"", File.ReadAllText(LogPath));
            Assert.True(File.Exists(Root + "MinioOut/" + Period + "/found.csv"));
        }

        [Fact]
        public void MoveFileMinioLogsAnEmptyTable()
        {
            // No rows were inserted, so the job's query finds nothing.
            new MoveFileMinio().MoveFileMinioInit();

            Assert.Contains("Data not found or exists", File.ReadAllText(LogPath));
        }
    }
}
