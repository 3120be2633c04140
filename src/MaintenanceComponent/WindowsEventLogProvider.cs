/*
 * Copies every Error entry of the Windows Application event log into a temporary file and returns
 * the file's path, or null when any step throws. Each error is written as a START/FINISH block
 * listing its category, index, machine, message, source, times and user, appended one entry at a
 * time through the IO wrapper.
 */
using System;
using System.Diagnostics;
using System.Text;
using CydaRel.Tracker.Core.Common;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class WindowsEventLogProvider: IEventLogProvider
    {
        private readonly ILoggingManager _loggingManager;
        private readonly IIoWrapper _ioWrapper;

        public WindowsEventLogProvider(ILoggingManager loggingManager, IIoWrapper ioWrapper)
        {
            _loggingManager = loggingManager;
            _ioWrapper = ioWrapper;
        }

        public string GenerateEventLogErrorsFile()
        {
            try
            {
                _loggingManager.Enter($"{nameof(WindowsEventLogProvider)} {nameof(GenerateEventLogErrorsFile)}");

                string applicationLogSource = "Application";
                // The temp path comes from the IO wrapper. If no entry is an error, nothing is
                // appended and this path is still returned.
                string applicationEventsTempFileName = _ioWrapper.PathGetTempFileName();
                using EventLog eventLogger = new EventLog
                {
                    Log = applicationLogSource
                };
                // Collecting all the Errors and Writing it into a temp file.
                foreach (EventLogEntry evenEntry in eventLogger.Entries)
                {
                    // Warnings and information entries are skipped; only entries of type Error are
                    // written.
                    if (evenEntry.EntryType == EventLogEntryType.Error)
                    {
                        StringBuilder entryCollection = new StringBuilder();
                        entryCollection.AppendLine("START ======================================= START");
                        entryCollection.AppendLine("Category = " + evenEntry.Category);
                        entryCollection.AppendLine("CategoryNumber = " + evenEntry.CategoryNumber);
                        entryCollection.AppendLine("Index = " + evenEntry.Index);
                        entryCollection.AppendLine("MachineName = " + evenEntry.MachineName);
                        entryCollection.AppendLine("Message = " + evenEntry.Message);
                        entryCollection.AppendLine("Source = " + evenEntry.Source);
                        entryCollection.AppendLine("TimeGenerated = " + evenEntry.TimeGenerated);
                        entryCollection.AppendLine("TimeWritten = " + evenEntry.TimeWritten);
                        entryCollection.AppendLine("UserName = " + evenEntry.UserName);
                        entryCollection.AppendLine("FINISH ======================================= FINISH");
                        // Each block is appended as soon as it is built, so a failure partway
                        // through leaves the earlier blocks on disk even though the method then
                        // returns null.
                        _ioWrapper.FileAppendAllText(applicationEventsTempFileName, entryCollection.ToString());
                    }

                }


                return applicationEventsTempFileName;
            }
            catch (Exception ex)
            {

                _loggingManager.Error(ex);
                // Null tells the caller the file could not be produced; the exception itself is
                // only logged.
                return null;
            }
            finally
            {
                _loggingManager.Exit($"{nameof(WindowsEventLogProvider)} {nameof(GenerateEventLogErrorsFile)}");
            }
        }
    }
}
