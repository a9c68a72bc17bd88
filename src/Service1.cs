/*
 * Windows service whose timer runs the three copy jobs in turn, letting each job decide from the
 * hour whether to copy.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using DataAccess;

namespace DorbeLix
{
    public partial class Service1 : ServiceBase
    {
        public Service1()
        {
            InitializeComponent();
            OnStart(new string[1]);
        }

        protected override void OnStart(string[] args)
        {
            AppLogger.Logger.Info("Agent Starting");

            this.timer1.Start();
        }

        protected override void OnStop()
        {
            AppLogger.Logger.Info("Service Stopped.");
            this.timer1.Dispose();
        }

        /// <summary>
        /// Elapsed events of a System.Timers.Timer are raised on pool threads and can overlap; the
        /// lock makes a tick wait until a running one ends.
        /// </summary>
        private readonly object tickLock = new object();
        /// <summary>
        /// Holds the last handled hour as yyyyMMddHH and is null until the first tick, so the first
        /// tick always runs the jobs.
        /// </summary>
        private string lastTickHour;

        /// <summary>
        /// Runs on the first timer tick of each hour, one tick at a time; each job checks the hour
        /// itself, so a job runs once in each configured hour.
        /// </summary>
        private void timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (tickLock)
            {
                var tickHour = DateTime.Now.ToString("yyyyMMddHH");
                if (tickHour == lastTickHour)
                {
                    return;
                }
                // Set before the jobs run, so an hour whose jobs throw is not retried on later
                // ticks of that hour.
                lastTickHour = tickHour;
                try
                {
                    // The jobs run in this order, and an exception escaping one skips the jobs
                    // after it for this hour.
                    TransferFile transferFile = new TransferFile();
                    transferFile.DailyTransferFile();

                    TransferFileDetails transferFileDetails = new TransferFileDetails();
                    transferFileDetails.DailyTransferFileDetails();

                    MoveFileMinio moveFile = new MoveFileMinio();
                    moveFile.MoveFileMinioInit();
                }
                catch (Exception ex)
                {
                    AppLogger.Logger.Error("PROCESS Daily Process ERR: " + ex.Message);
                }
            }
        }
    }
}
