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
            // OnStart is also called from the constructor, so the timer is already started before
            // the service manager starts the service.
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
        /// Runs on every timer tick; each job checks the hour itself, so a job runs on every tick
        /// that falls within a configured hour.
        /// </summary>
        private void timer1_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                TransferFile transferFile = new TransferFile();
                transferFile.DailyTransferFile();

                TransferFileDetails transferFileDetails = new TransferFileDetails();
                transferFileDetails.DailyTransferFileDetails();

                MoveFileMinio moveFile = new MoveFileMinio();
                moveFile.MoveFileMinioInit();
            }
            catch (Exception ex)
            {
                // Only errors that a job does not catch itself end up here, and they skip the jobs
                // after it.
                AppLogger.Logger.Error("PROCESS Daily Process ERR: " + ex.Message);
            }
        }
    }
}
