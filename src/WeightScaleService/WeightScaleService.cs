/*
 * Windows service that hosts the scale reader. `OnStart` reports start-pending, then running, to
 * the service control manager and starts a 6-second timer. Each tick with no reader running reads
 * the config path from a machine environment variable, builds and starts a reader, and sets
 * `running`; a failed start is logged and retried on the next tick. `OnStop` stops the timer,
 * clears `running` and stops the reader.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Timers;
using KafkaQueue.Config;
using KafkaQueue.Clients;
using WeightScaleReader;
using RecordWeight.Wrappers;



namespace WeightScaleService
{
    public class WeightScaleService : ServiceBase
    {
        private bool running;
        private int eventId = 1;
        private ScaleSenderRS232 weightScaleReader;
        private System.Diagnostics.EventLog eventLog;
        private System.Timers.Timer timer;

        public WeightScaleService()
        {
            InitializeComponent();

            eventLog = new System.Diagnostics.EventLog();
           if (!System.Diagnostics.EventLog.SourceExists("ERP_Weight_Scale_Service"))
           {
               System.Diagnostics.EventLog.CreateEventSource("ERP_Weight_Scale_Service", "ERP_Weight_Scale_Log");
           }
           eventLog.Source = "ERP_Weight_Scale_Service";
           eventLog.Log = "ERP_Weight_Scale_Log";
        }

        protected override void OnStart(string[] args)
        {
            // Update the service state to Start Pending.
            ServiceStatus serviceStatus = new ServiceStatus();
            serviceStatus.dwCurrentState = ServiceState.SERVICE_START_PENDING;
            // The wait hint, in milliseconds, tells the service control manager how long to allow
            // before the next status update.
            serviceStatus.dwWaitHint = 100000;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);

            this.timer = new System.Timers.Timer();
            timer.Interval = 6000;
            timer.Elapsed += new System.Timers.ElapsedEventHandler(this.OnTimer);
            // The first tick comes 6000 ms after start, so the reader starts about six seconds
            // after `OnStart` returns; later ticks keep retrying until a start succeeds.
            timer.Start();
            
            eventLog.WriteEntry("In OnStart.");
            // Update the service state to Running.
            serviceStatus.dwCurrentState = ServiceState.SERVICE_RUNNING;
            SetServiceStatus(this.ServiceHandle, ref serviceStatus);
        }

        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            try
            {
                // Once a reader is running, ticks do nothing.
                if (IsRunning()) return;

                string filePath  = Environment.GetEnvironmentVariable("ERP_WEIGHT_SCALE_FILE", EnvironmentVariableTarget.Machine);                

                // An unset variable gives a null path, so the reader constructor throws; the catch
                // logs it with event id 4 and the next tick tries again.
                this.weightScaleReader = new ScaleSenderRS232(filePath, this.eventLog);
                this.weightScaleReader.Start();

                // Set only after `Start` returns without throwing, so a port that fails to open is
                // retried.
                running = true;
            } catch (Exception ex) {
                this.eventLog.WriteEntry("Start Error: " + ex.ToString(), EventLogEntryType.Error, 4);
                running = false;
            }
        }

        protected override void OnStop()
        {
            this.eventLog.WriteEntry("In OnStop.");

            // No tick builds a new reader after the stop. The timer is null if OnStart never ran.
            this.timer?.Stop();
            // The timer is stopped before the flag is cleared, so no tick sees `running` as false
            // and starts a new reader.
            this.running = false;

            this.weightScaleReader?.Stop();
        }

        protected override void OnContinue()
        {
            this.eventLog.WriteEntry("In OnContinue.");
        }

        private bool IsRunning()
        {
            return running;
        }


        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool SetServiceStatus(IntPtr handle, ref ServiceStatus serviceStatus);

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {

            this.eventLog = new System.Diagnostics.EventLog();
           ((System.ComponentModel.ISupportInitialize)(this.eventLog)).BeginInit();
           // WeightScaleService
           this.ServiceName = "Service1";
           ((System.ComponentModel.ISupportInitialize)(this.eventLog)).EndInit();

        }
    }
}
