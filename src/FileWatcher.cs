/*
 * Watches one named file in the appName folder under common application data and turns file-system
 * events into two parameterless events. The constructor only records the file name and folder, and
 * watching starts only when CreateFileWatcher is called. For a non-pin file, one shared flag lets
 * only the first change or rename raise anything, and nothing here resets it. A pin file raises
 * SettingFileChanged on every change and ignores renames.
 */
using System;
using System.Configuration;
using System.IO;

namespace HelloDoor
{
    // Define a class to receive events
    internal class FileWatcher
    {
        public delegate void RenamedFileEventHandler();

        public delegate void SettingFileChangedEventHandler();

        private string _fileFilter;
        private string _filePath;
        private FileSystemWatcher _settingFileWatcher;
        /// <summary>
        /// This flag is set by the first handled change or rename of a non-pin file. After that,
        /// both handlers stay silent for the life of this object.
        /// </summary>
        private bool _isOnChangedAlreadyProcessed;
        private bool _isPinFile;
        public event SettingFileChangedEventHandler SettingFileChanged;
        public event RenamedFileEventHandler RenamedFile;
        public FileWatcher(string FileName, bool isPinFile)
        {
            _isOnChangedAlreadyProcessed = false;
            _isPinFile = isPinFile;
            _fileFilter = FileName;
            var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            _filePath = Path.Combine(commonPath, ConfigurationManager.AppSettings["appName"]);
        }

        public void CreateFileWatcher()
        {
            _settingFileWatcher = new FileSystemWatcher();
            // The folder must exist when this runs, or setting Path throws ArgumentException.
            _settingFileWatcher.Path = _filePath;

            /* Watch for changes in LastAccess and LastWrite times, and
               the renaming of files or directories. */
            _settingFileWatcher.NotifyFilter =
                NotifyFilters.FileName | NotifyFilters.DirectoryName
                                       | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

            // Only watch the given file.
            _settingFileWatcher.Filter = _fileFilter;

            // Add event handlers.
            _settingFileWatcher.Renamed += OnRenamed;
            // FileSystemWatcher raises these events on a thread-pool thread, so subscribers run
            // off the UI thread.
            _settingFileWatcher.Changed += OnChanged;

            // Begin watching.
            _settingFileWatcher.EnableRaisingEvents = true;
        }

        // Define the event handlers. 
        private void OnRenamed(object source, RenamedEventArgs e)
        {
            if (!_isPinFile && !_isOnChangedAlreadyProcessed)
            {
                LoggingManager.log.Info(e.OldFullPath + " has been renamed to " + e.FullPath);
                _isOnChangedAlreadyProcessed = true;
                if (RenamedFile != null)
                {
                    RenamedFile();
                }
            }
        }

        // Specify what is done when a file is changed.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            if (!_isPinFile)
            {
                if (!_isOnChangedAlreadyProcessed)
                {
                    LoggingManager.log.Info(e.Name + " has been modified.");
                    _isOnChangedAlreadyProcessed = true;
                    if (SettingFileChanged != null)
                    {
                        SettingFileChanged();
                    }
                }
            }
            else
            {
                // Pin-file changes are not de-duplicated, so one save that produces several
                // Changed notifications raises SettingFileChanged several times.
                LoggingManager.log.Info(e.Name + " has been modified.");
                if (SettingFileChanged != null)
                {
                    SettingFileChanged();
                }
            }
        }
    }
}
