/*
 * Copies files named by rows of a database table into a dated folder under each row's destination
 * when the current hour matches a configured run hour. MoveFileMinioInit works out the run date
 * and hour, then calls MoveFile once for each matching hour. MoveFile reads every row and turns
 * '#' placeholders in the source folder and file name into the formatted run date. It then finds
 * the files, either by a wildcard search or by one exact path, and copies each into DestFolderPath
 * joined with the period folder. A file that fails to copy is logged and skipped, and the run goes
 * on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Configuration;
using System.IO;
using DataAccess;

namespace DorbeLix
{
    /// <summary>
    /// Copies files listed in the Dalvotia_Common..tblM_MoveFileList table into a per-period folder
    /// under each row's destination path.
    /// </summary>
    public class MoveFileMinio
    {
        public void MoveFileMinioInit()
        {
            // moveTimes is a ';'-separated list of hours compared as text with Hour.ToString(), so
            // entries must have no leading zero: "7;19" matches hours 7 and 19, while "07" never
            // matches.
            var times = new List<string>(ConfigurationManager.AppSettings["moveTimes"].Split(';'));
            // DateConfig shifts only the date, by whole days, and keeps the time of day. With -1,
            // a run at hour 7 still matches "7" but formats yesterday's date into the period and
            // patterns.
            DateTime gDateTime = DateTime.Now.AddDays(Helper.Converter.convertToInteger(ConfigurationManager.AppSettings["DateConfig"]));
            AppLogger.Logger.Info(gDateTime.Hour.ToString());
            foreach (string hour in times)
            {
                AppLogger.Logger.Info("moveTimes : " + hour);
                // Each matching entry calls MoveFile, so an hour listed twice copies twice.
                if (hour == gDateTime.Hour.ToString())
                {
                    MoveFile(gDateTime);
                }
            }
        }

        public void MoveFile(DateTime gDateTime)
        {
            try
            {
                var isOverwrite = Helper.Converter.convertToBoolean(ConfigurationManager.AppSettings["IsOverwrite"]);
                // period names the subfolder created under each row's destination; it comes from
                // the FormatPeriod setting, not from the row's own patterns.
                var period = gDateTime.ToString(ConfigurationManager.AppSettings["FormatPeriod"]);

                List<string> filePaths = new List<string>();

                QueryObject qo;
                qo = new QueryObject();
                qo.Query = "SELECT * FROM Dalvotia_Common..tblM_MoveFileList";
                qo.CommandType = CommandType.Text;
                // Every row of the table is read, and each row drives one copy job.
                var dt = new QueryDAL(AppConfig.CommonConnectionString).GetData(qo);

                if (dt.Rows.Count == 0)
                {
                    AppLogger.Logger.ErrorFormat("Data not found or exists, please check Dalvotia_Common..tblM_MoveFileList");
                    return;
                }

                foreach (DataRow dr in dt.Rows)
                {
                    // Convert.ToString turns a NULL column into an empty string, so an empty
                    // pattern column skips its substitution below.
                    var sourceFolderPath = Convert.ToString(dr["SourceFolderPath"]);
                    var sourceFolderPattern = Convert.ToString(dr["SourceFolderPattern"]);
                    var destFolderPath = Convert.ToString(dr["DestFolderPath"]);
                    
                    var filename = Convert.ToString(dr["Filename"]);
                    var filenamePattern = Convert.ToString(dr["Pattern"]);
                    
                    if (!string.IsNullOrEmpty(sourceFolderPattern))
                    {
                        // Every '#' in the source folder takes the date formatted with the row's
                        // pattern; with pattern "yyyyMM", a folder ending in "\#" ends instead in
                        // the six-digit year and month.
                        var formattedDate = gDateTime.ToString(sourceFolderPattern);
                        sourceFolderPath = sourceFolderPath.Replace("#", formattedDate);
                    }

                    if (!string.IsNullOrEmpty(filenamePattern))
                    {
                        var formattedDate = gDateTime.ToString(filenamePattern);
                        filename = filename.Replace("#", formattedDate);
                    }

                    // Only '*' selects the search branch; a name with '?' but no '*' is treated as
                    // one exact file name.
                    if (filename.Contains('*'))
                    {
                        // A missing source folder finds no files, so it is logged as a missing
                        // file is.
                        filePaths = Directory.Exists(sourceFolderPath) ? Directory.GetFiles(sourceFolderPath, filename).ToList() : new List<string>();

                        if (filePaths.Count == 0)
                        {
                            AppLogger.Logger.ErrorFormat(@"Could Not Find """ + Path.Combine(sourceFolderPath, filename) + @""", please check Dalvotia_Common..tblM_MoveFileList");
                            continue;
                        }
                    } 
                    else
                    {
                        var filePath = Path.Combine(sourceFolderPath, filename);
                        
                        if (File.Exists(filePath) == false)
                        {
                            AppLogger.Logger.ErrorFormat(@"Could Not Find """ + Path.Combine(sourceFolderPath, filename) + @""", please check Dalvotia_Common..tblM_MoveFileList");
                            continue;
                        }

                        // filePaths is shared across rows, so it is cleared before the single path
                        // is added; the wildcard branch replaces it with a new list instead.
                        filePaths.Clear();
                        filePaths.Add(filePath);
                    }

                    foreach (var sourceFile in filePaths)
                    {
                        // filename is overwritten with each match's own name, so a wildcard copy
                        // keeps the source file names.
                        filename = Path.GetFileName(sourceFile);

                        var targetFolder = Path.Combine(destFolderPath, period);
                       
                        if (!Directory.Exists(targetFolder))
                        {
                            // The period folder is created on the first file copied into it and
                            // reused for the rest.
                            Directory.CreateDirectory(targetFolder);
                        }

                        var destFile = Path.Combine(targetFolder, filename);
                        // A file that can't be copied is logged, and the files and rows after it
                        // are still copied.
                        try
                        {
                            // With IsOverwrite false, an existing destination file makes File.Copy
                            // throw, and the catch below logs it as a skipped file.
                            File.Copy(sourceFile, destFile, isOverwrite);
                        }
                        catch (Exception ex)
                        {
                            AppLogger.Logger.ErrorFormat("Message : " + ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error outside a file's copy, such as a failed query, stops the rest of the
                // rows.
                AppLogger.Logger.ErrorFormat("Message : " + ex.Message);
            }
        }
    }
}
