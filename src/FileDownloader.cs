/*
 * Polls a file exchange web service for the files waiting for one transfer setting, and writes
 * each file into that setting's local folder on a background thread. Start creates a thread that
 * runs filedownloadLoop. The loop calls DownloadFiles, raises OnDownloadCompleted, then waits
 * SweepIntervalMS while it pushes a countdown in seconds to a receive control through RefreshGUI.
 * Stop sets the shared _abort flag, which both the loop and RefreshGUI check, and may join the
 * thread. The receive control is created on the GUI's dispatcher thread, so it exists only when a
 * GUI was given, and RefreshGUI updates it only when an owner window is also set.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;

using FileExchangeService2015.FES;
using System.Windows.Controls;
using FileExchangeService2015.Controls;

using System.Xml.Serialization;

namespace FileExchangeService2015
{
    public class FileDownloader
    {
        /// <summary>
        /// Handlers are called on the loop thread after each sweep, not on the GUI thread.
        /// </summary>
        public delegate void DownloadCompleted(FileDownloader sender);
        public event DownloadCompleted OnDownloadCompleted;

        /// <summary>
        /// When true, the loop performs one sweep, marks the receive control okay and ends instead
        /// of waiting for the next interval.
        /// </summary>
        public bool ExitAfterOneSweep { get; set; }
        /// <summary>
        /// Set by the loop after each sweep and never set back to false here.
        /// </summary>
        public bool OneSweepCompleted { get; internal set; }
        public string FEKey { get; set; }
        
        public FileExchangeService2015.FES.TransferSetting Settings
        {
            get
            {
                return _settings;
            }
            // Each assignment refreshes the countdown with the full interval in whole seconds;
            // e.g. 90000 ms shows 90.
            set
            {
                if (_settings != null)
                    lock (_settings) { _settings = value; }
                else
                    _settings = value;

                RefreshGUI(this.Settings.SweepIntervalMS / 1000);
            }
        }

        private FileExchangeService2015.FES.TransferSetting _settings;

        #region Local Variables
        private System.Threading.Thread threadLoop = null;
        /// <summary>
        /// Shared between the thread that calls Stop and the loop thread; the loop, its countdown
        /// and RefreshGUI all stop acting once it is true.
        /// </summary>
        private bool _abort = false;
        private FileExchangeService2015.Controls.TSInstance _gui = null;
        private FileExchangeService2015.Controls.ActiveReceiveSetting _ctrlReceiver = null;
        /// <summary>
        /// Without an owner window, RefreshGUI writes only debug output, and Stop joins any loop
        /// thread that is still alive.
        /// </summary>
        private Window OwnerWindow = null;
        #endregion

        public FileDownloader(FileExchangeService2015.FES.TransferSetting settings, bool exitAfterOneSweep, string feKey, FileExchangeService2015.Controls.TSInstance Gui, Window ownerWindow)
        {
            this.ExitAfterOneSweep = exitAfterOneSweep;
            this.OwnerWindow = ownerWindow;
            
            _gui = Gui;

            this.Settings = settings;
            this.FEKey = feKey;
            CreateGUIControl();

            // Repeated here because the Settings assignment above ran before the receive control
            // existed, so its refresh reached only the debug output.
            RefreshGUI(this.Settings.SweepIntervalMS / 1000);
        }

        /// <summary>
        /// The loop is stopped before this setting's entry is removed from the GUI; the removal
        /// happens only when a receive control was created.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            if (_gui != null && _ctrlReceiver != null)
            {
                _gui.RemoveSetting(this.Settings);
            }
        }

        public void Start()
        {
            // A second Start while a thread exists does nothing; Stop clears threadLoop, so the
            // downloader can be started again afterwards.
            if (_settings != null && threadLoop == null)
            {
                _abort = false;

                threadLoop = new Thread(filedownloadLoop);
                threadLoop.Start();
            }
        }

        public void Stop()
        {
            _abort = true;

            if (threadLoop != null)
            {
                // Join waits for the loop to notice _abort. The loop sleeps in 20 ms steps, so it
                // exits soon after the current DownloadFiles call ends. Without a window it is
                // waited for while it is alive, asleep or not; with a window it may be waiting on
                // the window's thread, or be the thread that asked for this stop, so there only a
                // running loop is waited for.
                if (threadLoop.ThreadState == System.Threading.ThreadState.Running || (threadLoop.IsAlive && OwnerWindow == null))
                    threadLoop.Join();
                
                threadLoop = null;
            }
        }

        private void filedownloadLoop()
        {
            DateTime nextRunTime = DateTime.Now;
            int prevDiffSecs = 0;

            while (!_abort)
            {
                this.DownloadFiles();
                this.OneSweepCompleted = true;

                // In single-sweep mode the control is marked okay after the sweep and before the
                // event is raised.
                if (ExitAfterOneSweep && _ctrlReceiver != null)
                {
                    _ctrlReceiver.MarkAsOkay();
                }
                if (OnDownloadCompleted != null) OnDownloadCompleted(this);

                if (ExitAfterOneSweep) {
                    // Setting _abort on the way out makes later RefreshGUI calls skip the control.
                    _abort = true;
                    return;   
                }

                nextRunTime = DateTime.Now.AddMilliseconds(_settings.SweepIntervalMS);
                // The remaining time is truncated to whole seconds; the display is refreshed only
                // when that number changes, about once a second, not on every 20 ms wake-up.
                prevDiffSecs = (int)(nextRunTime - DateTime.Now).TotalSeconds;

                while (nextRunTime > DateTime.Now && !_abort)
                {
                    Thread.Sleep(20);

                    int newDiffSec = (int)((nextRunTime - DateTime.Now).TotalSeconds);
                    if (prevDiffSecs != newDiffSec)
                    {
                        // Checked again so that a Stop arriving during the sleep does not push one
                        // more refresh to the control.
                        if (_abort) return;
                        this.RefreshGUI(newDiffSec);
                        prevDiffSecs = newDiffSec;
                    }
                }
            } //while (!_abort)
        }

        /// <summary>
        /// Performs one sweep: it creates the target folder if needed, asks the service for the ids
        /// waiting for this setting, then downloads, stores and acknowledges each file. A failure
        /// on one file marks the setting ERROR and is logged, and the next id is still tried. A
        /// file is marked downloaded only after its bytes were written.
        /// </summary>
        public void DownloadFiles()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(_settings.Path);
                if (!dir.Exists) dir.Create();

                FileExchangeService svc = new FileExchangeService();
                FilesAvailableForDownload filesAvailable = svc.GetFilesFromServer(FEKey, this.Settings);
                if (filesAvailable != null && filesAvailable.FileToClientId != null)
                {
                    foreach (int id in filesAvailable.FileToClientId)
                    {
                        try
                        {
                            FileDownload file = svc.DownloadFileFromServer(FEKey, this.Settings, id);

                            // The name comes from the server; it is joined to the folder and
                            // rejected if it resolves outside it, e.g. a name of ..\x.txt.
                            string newFilePath = System.IO.Path.Combine(this.Settings.Path, file.FileName);
                            if (!IsInsideFolder(this.Settings.Path, newFilePath))
                                throw new IOException("Invalid file name: " + file.FileName);

                            // An existing file is never overwritten; a numbered name is chosen
                            // instead.
                            while (System.IO.File.Exists(newFilePath))
                                newFilePath = this.getNextFileName(newFilePath);

                            try
                            {
                                using (FileStream stream = new FileStream(newFilePath, FileMode.Create))
                                    stream.Write(file.Binary, 0, file.Binary.Length);

                                svc.MarkFileAsDownloaded(FEKey, this.Settings, id);
                            }
                            catch (Exception ex)
                            {
                                svc.TransferSettingsUpdateStatus(FEKey, this.Settings, "ERROR");
                                svc.LogException(FEKey, this.Settings, ex);
                            }
                        }
                        catch (Exception ex)
                        {
                            svc.TransferSettingsUpdateStatus(FEKey, this.Settings, "ERROR");
                            svc.LogException(FEKey, this.Settings, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query or folder marks the setting as failing and is logged, as a failed
                // sweep is; the service may be out of reach for both.
                try
                {
                    FileExchangeService svc = new FileExchangeService();
                    svc.TransferSettingsUpdateStatus(FEKey, this.Settings, "ERROR");
                    svc.LogException(FEKey, this.Settings, ex);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Both paths are made absolute, and the folder gets exactly one trailing separator, so
        /// C:\In matches C:\In\a.txt but not C:\Inbox\a.txt; case is ignored.
        /// </summary>
        private static bool IsInsideFolder(string folder, string filePath)
        {
            string baseFull = System.IO.Path.GetFullPath(folder).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(filePath);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Inserts (1), (2), and so on before the extension until the name is free; e.g. report.txt
        /// becomes report(1).txt, then report(2).txt. Numbering restarts at 1 on every call.
        /// </summary>
        private string getNextFileName(string fileName)
        {
            //make sure we have a unique filename
            string file_ext = System.IO.Path.GetExtension(fileName);
            string file_base = fileName.Substring(0, fileName.Length - file_ext.Length);
            int addNo = 0;
            while (System.IO.File.Exists(fileName))
            {
                fileName = file_base + "(" + ++addNo + ")" + file_ext;
            }
            return fileName;
        }

        /// <summary>
        /// When called off the GUI thread, it calls itself synchronously through the GUI's
        /// dispatcher, because the control must be created and added to pnlReceiving on that
        /// thread. Nothing is created when no GUI was given.
        /// </summary>
        private void CreateGUIControl()
        {
            if (_gui != null)
            {
                if (!_gui.Dispatcher.CheckAccess()) //make sure the code runs in the hosting thread
                {
                    _gui.Dispatcher.Invoke(new Action(() =>
                    {
                        CreateGUIControl();
                    }));
                    return;
                }

                _ctrlReceiver = new FileExchangeService2015.Controls.ActiveReceiveSetting();
                _gui.pnlReceiving.Children.Add(_ctrlReceiver);
            }
        }

        /// <summary>
        /// Called from the loop thread as well as from the constructor and the Settings setter; it
        /// passes the settings and seconds to the control without switching to the GUI thread
        /// itself.
        /// </summary>
        private void RefreshGUI(int seconds)
        {
            System.Diagnostics.Debug.WriteLine("DOWNLOADING " + _settings.Path + " in " + seconds + " seconds...");
            if (_ctrlReceiver != null && OwnerWindow != null && !_abort) _ctrlReceiver.RefreshContent(_settings, seconds);
        }
    }
}
