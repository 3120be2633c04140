/*
 * Launches the product uninstaller from a temporary copy. The work is handed to
 * ExecuteFunctionInNewThread: it searches the product base folder recursively for the uninstaller
 * executable, copies it to a fresh .exe path in the temp folder, and starts that copy as a new
 * process. If the executable is not found, the work stops after logging.
 */
using System;
using System.Diagnostics;
using System.IO; 
using System.Linq; 
using CydaRel.Tracker.Core.Common; 
using CydaRel.Tracker.Core.Common.Constants;
using CydaRel.Tracker.Core.Common.Interfaces;
using CydaRel.Tracker.Core.MaintenanceComponent.Interfaces;

namespace CydaRel.Tracker.Windows.MaintenanceComponent
{
    public class CydaRelUninstallService : ICydaRelUninstallService
    {
        private readonly ITaskWrapper _taskWrapper;
        private readonly ILoggingManager _loggingManager;
        private readonly IIoWrapper _ioWrapper;
        private readonly ICydaRelDerivedConstantsProvider _cydaRelDerivedConstantsProvider;

        public CydaRelUninstallService(
            ITaskWrapper taskWrapper,
            ILoggingManager loggingManager,
            IIoWrapper ioWrapper,
            ICydaRelDerivedConstantsProvider cydaRelDerivedConstantsProvider
        )
        {
            _taskWrapper = taskWrapper;
            _loggingManager = loggingManager;
            _ioWrapper = ioWrapper;
            _cydaRelDerivedConstantsProvider = cydaRelDerivedConstantsProvider;
        }

        public void Uninstall()
        {
            _taskWrapper.ExecuteFunctionInNewThread("Kick Starting Process Uninstall with path as " + _cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder, () =>
            {
                _loggingManager.Info("Found base folder path for uninstall as - " + _cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder);

                // The search is recursive and case-insensitive, and null means no file of that
                // name exists anywhere under the base folder.
                var uninstallExeFullPath = FindFileFullPath(_cydaRelDerivedConstantsProvider.CydaRelProductBaseFolder, "CydaRel.Tracker.Windows.Uninstall.exe");
                _loggingManager.Info("Found uninstall path as " + uninstallExeFullPath);

                if (string.IsNullOrEmpty(uninstallExeFullPath))
                {
                    _loggingManager.Info("Returning from uninstall process as the uninstallExeFullPath was empty");
                    return;
                }

                // Create temp file path
                var tmpFile = Path.GetTempFileName();
                _loggingManager.Info("Found temp path as " + tmpFile);

                // The empty file that reserved the name goes; the copy takes that name as an .exe.
                File.Delete(tmpFile);
                // Example: a reserved name tmp1A2B.tmp becomes tmp1A2B.exe in the same temp
                // folder, and the uninstaller is copied there.
                tmpFile = Path.ChangeExtension(tmpFile, ".exe");
                _ioWrapper.FileCopy(uninstallExeFullPath, tmpFile);
                _loggingManager.Info("file copied to " + tmpFile);

                // Disposing the Process object does not stop the started program, and nothing here
                // waits for it to exit.
                using (var process = new Process())
                {
                    // Configure the process using the StartInfo properties.
                    // The copy runs, so the uninstaller can remove the folder it came from.
                    process.StartInfo.FileName = tmpFile;
                    process.Start();
                    _loggingManager.Info("Uninstall process started with " + tmpFile);
                }
            });
        }

        /// <summary>
        /// Depth-first search that returns the first path whose file name matches fileName ignoring
        /// case, or null when no folder under parentDirectory holds it, including when every folder
        /// is empty.
        /// </summary>
        private string FindFileFullPath(string parentDirectory, string fileName)
        {
            // Files in the current folder are checked before any subfolder, so a match here wins
            // over any match deeper in this branch.
            var files = Directory.GetFiles(parentDirectory).OrderByDescending(x => x.ToLower()).ToList();
            foreach (var file in files)
            {
                if (Path.GetFileName(file).ToLower() == fileName.ToLower())
                {
                    return file;
                }
            }

            // Subfolders are searched in descending lowercase path order. For example, if both
            // ...\v1 and ...\v2 contain the file, the copy under v2 is returned.
            var directories = Directory.GetDirectories(parentDirectory).OrderByDescending(x => x.ToLower()).ToList();
            foreach (var directory in directories)
            {
                var filePath = FindFileFullPath(directory, fileName);
                if (!string.IsNullOrWhiteSpace(filePath))
                {
                    return filePath;
                }
            }

            return null;
        }
    }
}
