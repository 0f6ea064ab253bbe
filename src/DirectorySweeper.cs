using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Threading;
using FileExchangeService2015.FES;
using FileExchangeService2015.Controls;
using System.Windows;
using System.Windows.Threading;

namespace FileExchangeService2015
{
    public class DirectorySweeper
    {
        private Thread threadLoop = null;

        public delegate void FileEvent(DirectorySweeper sender, FileInfo file);
        public delegate void FileEventFailed(DirectorySweeper sender, FileInfo file, Exception error);
        public delegate void SweepCompleted(DirectorySweeper sender);

        public event FileEvent OnFileDetected;
        public event FileEvent OnFileSentToServer;
        public event FileEventFailed OnFileSendToServerFailed;
        public event SweepCompleted OnSweepCompleted;

        public bool ExitAfterOneSweep { get; set; }
        public bool OneSweepCompleted { get; internal set; } 

        private FES.TransferSetting _settings;
        public FES.TransferSetting Settings 
        {
            get { return _settings; }
            set
            {
                // Assignment is done under the old settings' lock so a thread holding that lock
                // does not see the reference change mid-way; the first assignment has nothing to
                // lock on.
                if (_settings != null)
                {
                    lock (_settings)
                    {
                        _settings = value;                    
                    }
                }
                else _settings = value;
                // Refreshes the countdown display with the full interval in seconds, e.g. 60000 ms
                // shows 60.
                RefreshGUI(Settings.SweepIntervalMS / 1000);
            }
        }

        private bool _abort = false;
        private string _fekey;
        public string FEKey { get { return _fekey; } set { _fekey = value; } }

        private Controls.TSInstance _gui = null;
        private ActiveSendSetting _ctrlSender = null;
        private Window OwnerWindow = null;

        public DirectorySweeper(FES.TransferSetting settings, bool exitAfterOneSweep, string feKey, Controls.TSInstance Gui, Window ownerWindow)
        {
            this.ExitAfterOneSweep = exitAfterOneSweep;
            OwnerWindow = ownerWindow;
            _gui = Gui;
            this.Settings = settings;
            FEKey = feKey;

            // Create GUI
            CreateGUIControl();
            
            RefreshGUI(Settings.SweepIntervalMS / 1000);
        }

        public void Dispose()
        {
            Stop();

            if (_gui != null && _ctrlSender != null)
            {
                _gui.RemoveSetting(this.Settings);
            }
        }
        
        /// <summary>
        /// Only one loop thread runs per sweeper; calling Start again while it runs does nothing.
        /// </summary>
        public void Start()
        {
            if (_settings != null && threadLoop == null)
            {
                _abort = false;
                threadLoop = new Thread(sweeperLoop);
                threadLoop.Start();
            }
        }

        public void Stop()
        {
            _abort = true;
            if (threadLoop != null)
            {
                // Without a window the loop is waited for while it is alive, asleep between polls
                // or not, so it cannot run on beside a later one. With a window it may be waiting
                // on the window's thread, or be the thread that asked for this stop, so there only
                // a running loop is waited for.
                if (threadLoop.ThreadState == System.Threading.ThreadState.Running || (threadLoop.IsAlive && OwnerWindow == null)) threadLoop.Join();
                threadLoop = null;
            }
        }

        /// <summary>
        /// The sweeper loop for rescanning and updating the folder
        /// </summary>
        private void sweeperLoop()
        {
            DateTime lastSweep = DateTime.Now;
            int seconds = 0;
            while (!_abort)
            {
                // Sweep all files
                SweepFiles();
                OneSweepCompleted = true;

                // Check to see if we need to exit now that one sweep is completed
                if (ExitAfterOneSweep && _ctrlSender != null)
                {
                    _ctrlSender.MarkAsOkay();
                }

                // Trigger the sweep completed event after every sweep
                if (OnSweepCompleted != null) OnSweepCompleted(this);

                if (ExitAfterOneSweep)
                {
                    _abort = true;
                    return;
                }                

                // Wait until the next sweep time
                lastSweep = DateTime.Now.AddMilliseconds(_settings.SweepIntervalMS);                
                // The countdown works in whole seconds: with an interval of 90000 ms this starts
                // at 90 and the screen is refreshed only when the truncated value changes, not
                // every 20 ms poll.
                seconds = (int)(lastSweep - DateTime.Now).TotalSeconds;
                while (lastSweep > DateTime.Now && !_abort)
                {
                    Thread.Sleep(20);
                    int cur = (int)(lastSweep - DateTime.Now).TotalSeconds;
                    if (seconds != cur)
                    {
                        // Checked again here because Stop may have been called during the sleep;
                        // returning avoids touching the control after it has been told to stop.
                        if (_abort) return;
                        RefreshGUI(cur);
                        seconds = cur;
                    }
                }
            }
        }

        public void SweepFiles()
        {
            try
            {
                DirectoryInfo di = new DirectoryInfo(_settings.Path);
                FileInfo[] fileIs = di.GetFiles();
                foreach (FileInfo fileI in fileIs)
                {
                    if (OnFileDetected != null) OnFileDetected(this, fileI);
                    Debug.WriteLine("TRYING TO SEND FILE: " + fileI.FullName + " WITH AGE: " + (DateTime.Now - fileI.CreationTime).TotalMilliseconds);
                    // Age is measured from the creation time, not the last write; a file whose age
                    // equals MinimumFileAgeMS exactly is still treated as too young.
                    if ((DateTime.Now - fileI.CreationTime).TotalMilliseconds <= _settings.MinimumFileAgeMS)
                    {
                        if (OnFileSendToServerFailed != null) OnFileSendToServerFailed(this, fileI, new Exception("File \"" + fileI.FullName + "\" is too young (Created: " + fileI.CreationTime.ToString("dd-MM-yyyy HH:mm:ss") + ", Age: " + Program.ToRelativeTimeSpan(DateTime.Now - fileI.CreationTime) + ")"));
                        continue;
                    }
                    // A file that is still held open by another process is skipped this sweep and
                    // retried on the next one rather than sent half-written.
                    if (fileI.IsLocked())
                    {
                        if (OnFileSendToServerFailed != null) OnFileSendToServerFailed(this, fileI, new Exception("File \"" + fileI.FullName + "\" is in use."));
                        continue;
                    }
                    else
                    {
                        if (SendFileToServer(fileI))
                        {
                            if (OnFileSentToServer != null) OnFileSentToServer(this, fileI);
                        }
                        else
                        {
                            if (OnFileSendToServerFailed != null) OnFileSendToServerFailed(this, fileI, new Exception("Server side storage error for file \"" + fileI.FullName + "\""));
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                // Error
                try
                {
                    FileExchangeService fesl = new FileExchangeService();
                    fesl.TransferSettingsUpdateStatus(FEKey, this.Settings, "ERROR");
                    fesl.LogException(FEKey, this.Settings, ex);
                }
                catch (Exception)
                {
                    // Ignore if not connected
                }
                return;
            }
        }

        /// <summary>
        /// Send a file to the server using the feSettings. Also moves the file to the next folder (Processed).
        /// </summary>
        /// <param name="file">The file that needs to be send to the remote server</param>
        private bool SendFileToServer(FileInfo file)
        {
            FileExchangeService fesl = new FileExchangeService();
            if (fesl.SendFileToServer(FEKey, this.Settings, file))
            {
                // Move to folder
                DirectoryInfo diProcessed = new DirectoryInfo(System.IO.Path.Combine(file.Directory.FullName, "Processed_" + DateTime.Now.Year + "_" + DateTime.Now.Month.ToString("#00")));
                if (!diProcessed.Exists) diProcessed.Create();
                FileInfo procFile = new FileInfo(System.IO.Path.Combine(diProcessed.FullName, file.Name));
                // An existing file of the same name is never overwritten; a numbered name is found
                // instead.
                if (procFile.Exists)
                {
                    procFile = new FileInfo(getNextFileName(procFile.FullName));
                }
                // The move happens only after the server confirmed storage, so a failed upload
                // leaves the file in place to be retried.
                file.MoveTo(procFile.FullName);

                // Update Status
                fesl.TransferSettingsUpdateStatus(FEKey, _settings, "OKAY");
                return true;
            }
            else
            {
                // Update Status
                fesl.TransferSettingsUpdateStatus(FEKey, _settings, "ERROR");

                // Log Exception
                fesl.LogException(FEKey, _settings, new Exception("Server side storage error for file: \"" + file.FullName + "\"!"));
                return false;
            }
        }

        /// <summary>
        /// Returns the first free name by inserting a counter before the extension: "a.txt" becomes
        /// "a(1).txt", then "a(2).txt". The name passed in is returned unchanged if no file has it.
        /// </summary>
        private string getNextFileName(string fileName)
        {
            string ext = System.IO.Path.GetExtension(fileName);
            string fileBase = fileName.Substring(0, fileName.Length - ext.Length);
            int i = 0;
            while (System.IO.File.Exists(fileName))
            {
                fileName = fileBase + "(" + (++i) + ")" + ext;
            }
            return fileName;
        }

        /// <summary>
        /// Create the GUI elements where we show our data
        /// </summary>
        private void CreateGUIControl()
        {
            if (_gui != null)
            {
                // Controls can only be created on the UI thread, so a call from another thread is
                // redirected through the dispatcher and this call returns.
                if (!_gui.Dispatcher.CheckAccess())
                {
                    _gui.Dispatcher.Invoke(new System.Action(delegate()
                    {
                        CreateGUIControl();
                    }));
                    return;
                }

                // The Sender control holds the information about the files that should be transferred
                _ctrlSender = new ActiveSendSetting();
                _gui.pnlSending.Children.Add(_ctrlSender);
            }
        }

        /// <summary>
        /// Update the control with the current settings and the time until the next sweep
        /// </summary>
        /// <param name="seconds">Seconds until the next sweep</param>
        private void RefreshGUI(int seconds)
        {
            Debug.WriteLine("SWEEP " + this.Settings.Path + " in " + seconds + " seconds...");
            // Nothing is drawn once the sweeper is stopping or when there is no owner window.
            if (_ctrlSender != null && OwnerWindow != null && !_abort) _ctrlSender.RefreshContent(_settings, seconds);
        }

    }
}
