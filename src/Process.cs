/*
 * Runs two scheduled copy jobs driven by configuration, each when the current hour is in the times
 * setting. TransferFile copies every file directly inside SourcePath plus the period folder into
 * the same period folder under TargetPath. TransferFileDetails reads a '|'-delimited list file and
 * copies one named file per line, putting the formatted date into the file name and folders. Both
 * keep the run date in a static gDateTime that the Daily method must set before the copy method
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace DorbeLix
{
    public class TransferFile
    {
        /// <summary>
        /// Static and shared by all instances; DailyTransferFile sets it before DirectoryCopy
        /// formats the period from it.
        /// </summary>
        static DateTime gDateTime;

        public void DailyTransferFile()
        {
            var times  = new List<string>(ConfigurationManager.AppSettings["times"].Split(';'));
            // Hour.ToString has no leading zero, so a times entry of "8" matches and "08" does
            // not.
            gDateTime = DateTime.Now.AddDays(Helper.Converter.convertToInteger(ConfigurationManager.AppSettings["DateConfig"]));
            AppLogger.Logger.Info(gDateTime.Hour.ToString());
            foreach (string hour in times)
            {
                AppLogger.Logger.Info("times : "+ hour);
                if (hour == gDateTime.Hour.ToString()) {
                    DirectoryCopy();
                }
            }
        }

        private static void DirectoryCopy()
        {
            var sourcePath = ConfigurationManager.AppSettings["SourcePath"];
            var targetPath = ConfigurationManager.AppSettings["TargetPath"];

            // period is both the source and the target subfolder name, so files land in a folder
            // named like the one they came from.
            var period = gDateTime.ToString(ConfigurationManager.AppSettings["FormatPeriod"]);

            var isOverwrite = Helper.Converter.convertToBoolean(ConfigurationManager.AppSettings["IsOverwrite"]);
         

            // Paths are concatenated without Path.Combine, so SourcePath and TargetPath must end
            // with a directory separator.
            var sourceDirPath = sourcePath + period + Path.DirectorySeparatorChar;

            var dir = new DirectoryInfo(sourceDirPath);

            if (!dir.Exists)
            {
                AppLogger.Logger.ErrorFormat("Source directory does not exist or could not be found: " + sourceDirPath);
                return;
            }

            try
            {
                var targetDirPath = targetPath + period + Path.DirectorySeparatorChar;

                if (!Directory.Exists(targetDirPath))
                {
                    Directory.CreateDirectory(targetDirPath);
                }

                // GetFiles lists only the files directly in the folder; subfolders and their
                // contents are not copied.
                foreach (var file in dir.GetFiles())
                {

                    var targetFilePath = Path.Combine(targetDirPath, file.Name);

                    // A file that can't be copied is logged, and the files after it are still
                    // copied.
                    try
                    {
                        file.CopyTo(targetFilePath, isOverwrite);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.Logger.ErrorFormat("Message : " + ex.Message);
                    }

                }

            }
            catch (Exception ex)
            {
                AppLogger.Logger.ErrorFormat("Message : " + ex.Message);
            }
        }
    }

    public class TransferFileDetails
    {
        /// <summary>
        /// Read once per process when the type is first used; every later run reuses these values.
        /// </summary>
        static readonly string textFile = ConfigurationManager.AppSettings["FileConfigPath"];

        static readonly bool isOverwrite = Helper.Converter.convertToBoolean(ConfigurationManager.AppSettings["IsOverwrite"]);
        static DateTime gDateTime;

        public void DailyTransferFileDetails()
        {
            var times = new List<string>(ConfigurationManager.AppSettings["times"].Split(';'));
          

            gDateTime = DateTime.Now.AddDays(Helper.Converter.convertToInteger(ConfigurationManager.AppSettings["DateConfig"]));
            AppLogger.Logger.Info(gDateTime.Hour.ToString());
            foreach (string hour in times)
            {
                AppLogger.Logger.Info("times : " + hour);
                if (hour == gDateTime.Hour.ToString())
                {
                    FileCopy();
                }
            }
        }


        private static void FileCopy()
        {
            // A missing list file makes this job do nothing and log nothing.
            if (File.Exists(textFile))
            {
                var lines = File.ReadAllLines(textFile);

                // The first line is skipped as a header; each following line is filename|date
                // format|source folder|target folder|flag.
                foreach (string line in lines.Skip(1))
                {
                    try
                    {
                        // A line with fewer than five fields throws at the index, and the catch
                        // logs it and goes on to the next line.
                        var item = new List<string>(line.Split('|'));

                        // Each line formats the date with its own pattern; that result fills '#'
                        // in the name and also names the target subfolder.
                        var period = gDateTime.ToString(item[1]);

                        var sf = item[2];
                        var tf = item[3];
                        var fname = item[0].Replace("#", period);
                        // The flag says whether the source file sits in a period subfolder. A line
                        // "r_#.csv|yyyyMMdd|S\|T\|true" copies S\<period>\r_<period>.csv to
                        // T\<period>\r_<period>.csv; with false, it reads S\r_<period>.csv.
                        var hasSubPathDateOnSource = Helper.Converter.convertToBoolean(item[4]);


                        // The source and target folders on each line must end with a separator,
                        // since the period is appended by concatenation.
                        var sp = sf + (hasSubPathDateOnSource ? period + Path.DirectorySeparatorChar : string.Empty);
                        var tp = tf + period + Path.DirectorySeparatorChar;

                        var fs = Path.Combine(sp, fname);
                        var ft = Path.Combine(tp, fname);
                        // CreateDirectory does nothing when the folder exists, so it is called for
                        // every line without a check.
                        Directory.CreateDirectory(tp);
                        File.Copy(fs, ft, isOverwrite);
                    }
                    catch (Exception ex)
                    {
                        // A bad or missing file on one line is logged, and the lines after it are
                        // still copied.
                        AppLogger.Logger.ErrorFormat("Message : " + ex.Message);
                    }
                }
            }
        }
    }
}
