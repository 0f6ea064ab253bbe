/*
 * Runs the transfer workers for one key. A background loop loads the transfer settings from the
 * exchange service and builds one DirectorySweeper per send setting and one FileDownloader per
 * receive setting, then keeps that set in step with later reloads. Start or StartAsync launches
 * the loop, setting FEKey or calling ReloadConfiguration makes it load again, and Stop makes it
 * stop every worker and waits for it. Worker events are passed on to the owning frmServiceGUI
 * window and to OnFileEvent subscribers, and in single-run mode OnSingleRunCompleted is raised
 * when every worker has finished one sweep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Threading;
using System.IO;
using System.Reflection;

using FileExchangeService2015.Controls;

namespace FileExchangeService2015 {
    public class ServiceController {
        /// <summary>
        /// Filled and emptied by _PopulateTransferSettings. The shutdown path in the loop and the
        /// single-run check walk these lists.
        /// </summary>
        public List<DirectorySweeper> Sweepers = null;
        public List<FileDownloader> Downloaders = null;

        private TSInstance guiInstance = null;
        /// <summary>
        /// The settings last applied to the workers. It is null until the first successful load and
        /// again briefly when the key changes. Each reload is diffed against it.
        /// </summary>
        private TransferSettings ts = null;
        private Thread threadLoop = null;
        private FileInfo exeFile;

        /// <summary>
        /// Both flags are written by callers on other threads and polled by the loop thread every
        /// 20 ms.
        /// </summary>
        private bool _abort = false;
        private bool _reloadConfiguration = false;
        private string _FEKey = null;
        /// <summary>
        /// Assigning the key also flags a reload, so a running loop fetches settings for the new
        /// key. The constructors set the field directly, because the loop's first pass loads
        /// anyway.
        /// </summary>
        public string FEKey {
            get { return _FEKey; }
            set {
                _FEKey = value;
                _reloadConfiguration = true;
            }
        }
        public event SingleRunCompleted OnSingleRunCompleted;
        public event FileEvent OnFileEvent;

        public Window OwnerWindow { get; set; }
        public string AccountName { get; internal set; }
        public bool ExitAfterOneSweep { get; set; }

        /// <summary>
        /// Set only by CheckForSingleRunCompleted.
        /// </summary>
        public bool SingleRunIsComplete { get; internal set; }

        public TSInstance GUIInstance {
            get {
                return guiInstance;
            }
            internal set {
                guiInstance = value;
            }
        }

        /// <summary>
        /// Console or service use with no GUI panel. guiInstance stays null unless CreateControl or
        /// the GUIInstance setter supplies one later.
        /// </summary>
        public ServiceController(String fEKey, Boolean exitAfterOneSweep) {
            ExitAfterOneSweep = exitAfterOneSweep;

            _FEKey = fEKey;

            Sweepers = new List<DirectorySweeper>();
            Downloaders = new List<FileDownloader>();

            //This will check for settings migration from older installation
            Migration.Settings.MigrateSettings();
        }

        /// <summary>
        /// The GUI variant. Every worker later built receives this TSInstance and window.
        /// </summary>
        public ServiceController(String fEKey, Boolean exitAfterOneSweep, TSInstance gui, Window ownerWindow) {
            ExitAfterOneSweep = exitAfterOneSweep;
            OwnerWindow = ownerWindow;

            _FEKey = fEKey;

            Sweepers = new List<DirectorySweeper>();
            Downloaders = new List<FileDownloader>();
            guiInstance = gui;

            //This will check for settings migration from older installation
            Migration.Settings.MigrateSettings();
        }

        public void ReloadConfiguration() {
            _reloadConfiguration = true;
        }
        /// <summary>
        /// Neither StartAsync nor Start waits for the loop; each starts a new thread and returns. A
        /// call while a loop thread exists only clears _abort.
        /// </summary>
        public void StartAsync() {
            _abort = false;
            if (threadLoop == null) { 
                threadLoop = new Thread(_ServiceControllerLoop);
                threadLoop.Start();
            }
        }
        public void Start() {
            _abort = false;
            if (threadLoop == null) {
                threadLoop = new Thread(_ServiceControllerLoop);
                threadLoop.Start();
            }
        }
        /// <summary>
        /// Join blocks until the loop has stopped every worker. Calling this from the loop thread
        /// itself would never return.
        /// </summary>
        public void Stop() {
            _abort = true;
            if (threadLoop != null) {
                threadLoop.Join();
                threadLoop = null;
            }
        }

        private void _ServiceControllerLoop() {
            exeFile = new FileInfo(Assembly.GetEntryAssembly().Location );
// A reload request jumps back here. The flag is cleared before loading, so a request that arrives
// during the load still triggers another pass.
WaitForConfiguration:

            _reloadConfiguration = false;

            _loadTransferSettings();
            // Example: setting FEKey while running flags a reload. Within about 20 ms the loop
            // jumps back and loads the new key's settings, and _PopulateTransferSettings then
            // rebuilds every worker.
            while (!_abort) {
                Thread.Sleep(20);
                if (_reloadConfiguration) goto WaitForConfiguration;
            }
            // Reached only after Stop sets _abort. Workers are stopped on this thread, which is
            // why Stop's Join waits for them.
            if ((Sweepers != null) && (Sweepers.Count > 0)) {
                foreach (DirectorySweeper dsw in Sweepers) {
                    dsw.Stop();
                }
            }
            if ((Downloaders != null) && (Downloaders.Count > 0)) {
                foreach (FileDownloader dl in Downloaders) {
                    dl.Stop();
                }
            }
        }

        /// <summary>
        /// The controller and its workers are stopped before the GUI is asked to exit.
        /// </summary>
        private void ShutDownDueToUpdate() {
            Stop();
            if (guiInstance != null) {
                guiInstance.ExitForUpdate();
            }
        }

        /// <summary>
        /// Any failure to reach the exchange service is swallowed. The current settings and workers
        /// stay as they are, and the next reload request tries again. A single run with no worker
        /// completes here.
        /// </summary>
        private void _loadTransferSettings() {
            FileExchangeService fes = new FileExchangeService();
            try {
                // If either call throws, the catch below leaves ts and the workers untouched.
                TransferSettings tsNew = fes.LoadTransferSetting(FEKey);
                AccountName = fes.GetAccountNameFromFEKey(FEKey);

                // Settings are applied only when the new object differs from the current one by
                // the != operator.
                if (ts != tsNew) {
                    _PopulateTransferSettings(tsNew);
                }
            }
            catch (Exception) {
            }
            finally {
                fes = null;
            }
            // With no worker to report a sweep, as after a failed first load or for a key with no
            // folders, nothing else would complete a single run. It is raised on a thread of its
            // own, since stopping the controllers waits for this loop.
            if (ExitAfterOneSweep && Sweepers.Count == 0 && Downloaders.Count == 0) new Thread(CheckForSingleRunCompleted).Start();
        }

        /// <summary>
        /// Workers are matched to settings by Id. A key change discards every worker; otherwise
        /// settings are updated in place, new Ids get workers and vanished Ids lose theirs. Every
        /// listed worker is started at the end, including ones that already existed.
        /// </summary>
        private void _PopulateTransferSettings(TransferSettings tsNew) {
            DirectorySweeper ds;
            FileDownloader fdl;
            int index;

            // A different key invalidates every worker. Setting ts to null sends the code into the
            // full rebuild branch below.
            if ((ts != null) && (tsNew.FEKey != ts.FEKey)) {
                // The loop runs backwards because RemoveAt shifts later items. Handlers are
                // detached with equal delegates, which C# removes like the originals.
                for (index = Sweepers.Count - 1; index >= 0; index--) {
                    Sweepers[index].OnSweepCompleted -= new DirectorySweeper.SweepCompleted(dsw_OnSweepCompleted);
                    Sweepers[index].OnFileSentToServer -= new DirectorySweeper.FileEvent(dsw_OnFileSentToServer);
                    Sweepers[index].OnFileDetected -= new DirectorySweeper.FileEvent(dsw_OnFileDetected);
                    Sweepers[index].OnFileSendToServerFailed -= new DirectorySweeper.FileEventFailed(dsw_OnFileSendToServerFailed);
                    Sweepers[index].Dispose();
                    Sweepers.RemoveAt(index);
                }

                for (index = Downloaders.Count - 1; index >= 0; index--) {
                    Downloaders[index].OnDownloadCompleted -= new FileDownloader.DownloadCompleted(fdl_OnDownloadCompleted);
                    Downloaders[index].Dispose();
                    Downloaders.RemoveAt(index);
                }

                ts = null;
            }

            if (ts == null) {
                ts = tsNew;

                foreach (FileExchangeService2015.FES.TransferSetting ts1 in ts.SendSettings) {
                    ds = new DirectorySweeper(ts1, ExitAfterOneSweep, ts.FEKey, guiInstance, OwnerWindow);
                    ds.OnSweepCompleted += new DirectorySweeper.SweepCompleted(dsw_OnSweepCompleted);
                    ds.OnFileSentToServer += new DirectorySweeper.FileEvent(dsw_OnFileSentToServer);
                    ds.OnFileDetected += new DirectorySweeper.FileEvent(dsw_OnFileDetected);
                    ds.OnFileSendToServerFailed += new DirectorySweeper.FileEventFailed(dsw_OnFileSendToServerFailed);

                    Sweepers.Add(ds);
                }

                foreach (FileExchangeService2015.FES.TransferSetting ts1 in ts.ReceiveSettings) {
                    fdl = new FileDownloader(ts1, ExitAfterOneSweep, ts.FEKey, guiInstance, OwnerWindow);
                    fdl.OnDownloadCompleted += new FileDownloader.DownloadCompleted(fdl_OnDownloadCompleted);

                    Downloaders.Add(fdl);
                }
            } else {
                // Example: old send Ids {1,2} and new {2,3}. Sweeper 2 gets the new setting if it
                // differs, a sweeper for 3 is added, and sweeper 1 is disposed and removed.
                foreach (FileExchangeService2015.FES.TransferSetting ts1 in tsNew.SendSettings) {
                    for (index = Sweepers.Count - 1; index >= 0; index--) {
                        if (Sweepers[index].Settings.Id == ts1.Id) {
                            if (Sweepers[index].Settings != ts1) {
                                Sweepers[index].Settings = ts1;
                            }
                        }
                    }
                }

                foreach (FileExchangeService2015.FES.TransferSetting ts1 in tsNew.ReceiveSettings) {
                    for (index = Downloaders.Count - 1; index >= 0; index--) {
                        if (Downloaders[index].Settings.Id == ts1.Id) {
                            if (Downloaders[index].Settings != ts1) {
                                Downloaders[index].Settings = ts1;
                            }
                        }
                    }
                }

                // Ids are compared against the old ts, so ts must stay unchanged until the end of
                // this branch. ts.FEKey equals tsNew.FEKey here, because a differing key was
                // handled above.
                foreach (FileExchangeService2015.FES.TransferSetting ts1 in tsNew.SendSettings.Where(p => !ts.SendSettings.Any(p2 => p2.Id == p.Id))) {
                    ds = new DirectorySweeper(ts1, ExitAfterOneSweep, ts.FEKey, guiInstance, OwnerWindow);
                    ds.OnSweepCompleted += new DirectorySweeper.SweepCompleted(dsw_OnSweepCompleted);
                    ds.OnFileSentToServer += new DirectorySweeper.FileEvent(dsw_OnFileSentToServer);
                    ds.OnFileDetected += new DirectorySweeper.FileEvent(dsw_OnFileDetected);
                    ds.OnFileSendToServerFailed += new DirectorySweeper.FileEventFailed(dsw_OnFileSendToServerFailed);

                    Sweepers.Add(ds);
                }

                foreach (FileExchangeService2015.FES.TransferSetting ts1 in tsNew.ReceiveSettings.Where(p => !ts.ReceiveSettings.Any(p2 => p2.Id == p.Id))) {
                    fdl = new FileDownloader(ts1, ExitAfterOneSweep, ts.FEKey, guiInstance, OwnerWindow);
                    fdl.OnDownloadCompleted += new FileDownloader.DownloadCompleted(fdl_OnDownloadCompleted);

                    Downloaders.Add(fdl);
                }

                // Matching sweepers are detached, disposed and removed, walking backwards so that
                // RemoveAt keeps the indexes valid.
                foreach (FileExchangeService2015.FES.TransferSetting ts1 in ts.SendSettings.Where(p => !tsNew.SendSettings.Any(p2 => p2.Id == p.Id))) {
                    for (index = Sweepers.Count - 1; index >= 0; index--) {
                        if (Sweepers[index].Settings.Id == ts1.Id) {
                            Sweepers[index].OnSweepCompleted -= new DirectorySweeper.SweepCompleted(dsw_OnSweepCompleted);
                            Sweepers[index].OnFileSentToServer -= new DirectorySweeper.FileEvent(dsw_OnFileSentToServer);
                            Sweepers[index].OnFileDetected -= new DirectorySweeper.FileEvent(dsw_OnFileDetected);
                            Sweepers[index].OnFileSendToServerFailed -= new DirectorySweeper.FileEventFailed(dsw_OnFileSendToServerFailed);
                            Sweepers[index].Dispose();
                            Sweepers.RemoveAt(index);
                        }
                    }
                }

                foreach (FileExchangeService2015.FES.TransferSetting ts1 in ts.ReceiveSettings.Where(p => !tsNew.ReceiveSettings.Any(p2 => p2.Id == p.Id))) {
                    for (index = Downloaders.Count - 1; index >= 0; index--) {
                        if (Downloaders[index].Settings.Id == ts1.Id) {
                            Downloaders[index].OnDownloadCompleted -= new FileDownloader.DownloadCompleted(fdl_OnDownloadCompleted);
                            Downloaders[index].Dispose();
                            Downloaders.RemoveAt(index);
                        }
                    }
                }

                // Replaced only now, because the add and remove filters above compare against the
                // old settings.
                ts = tsNew;
            }

            // The GUI is refreshed only when both a panel and an owner window exist, and the
            // toolbar only when the owner is a frmServiceGUI.
            if (guiInstance != null && OwnerWindow != null) {
                frmServiceGUI f = OwnerWindow as frmServiceGUI;
                if (f != null) f.RefreshToolbar();
                guiInstance.Controller = this;
                guiInstance.RefreshLayout();
            }
            // A forced collection and a half-second pause come before any worker is started.
            GC.Collect();
            Thread.Sleep(500);

            // Downloaders start before sweepers.
            foreach (FileDownloader thr in Downloaders) thr.Start();
            foreach (DirectorySweeper thr in Sweepers) thr.Start();
        }

        /// <summary>
        /// Must run on the window's dispatcher thread. From another thread it re-enters itself
        /// through a blocking Invoke, then creates the panel, hooks its selection to the window and
        /// adds it to pnlControllers.
        /// </summary>
        public void CreateControl(frmServiceGUI sender) {
            if (sender != null) {
                if (!sender.Dispatcher.CheckAccess()) {
                    sender.Dispatcher.Invoke(new Action(() => { CreateControl(sender); }));
                } else {
                    guiInstance = new TSInstance(this);
                    guiInstance.OnSelectionChanged += new TSInstance.SelectionChanged(sender.InstanceSelected);
                    sender.pnlControllers.Children.Add(guiInstance);
                }
            }
        }

        /// <summary>
        /// Only a frmServiceGUI owner receives these events; other windows and a null owner are
        /// skipped.
        /// </summary>
        private void RaiseToGUI(DirectorySweeper sender, FileInfo file, String message) {
            if (OwnerWindow != null) {
                frmServiceGUI f = OwnerWindow as frmServiceGUI;
                if (f != null) {
                    f.OnFileEvent(sender, file, message);
                }
            }
        }

        #region Events

        /// <summary>
        /// The window gets a lowercase message and OnFileEvent subscribers get a capitalised one.
        /// </summary>
        private void dsw_OnFileDetected(DirectorySweeper sender, FileInfo file) {
            RaiseToGUI(sender, file, "detected");
            if (OnFileEvent != null) OnFileEvent(this, file, "Detected");
        }

        private void dsw_OnFileSentToServer(DirectorySweeper sender, FileInfo file) {
            RaiseToGUI(sender, file, "sent");
            if (OnFileEvent != null) OnFileEvent(this, file, "Sent");
        }

        /// <summary>
        /// A null error is reported as "Unknown error" to both receivers.
        /// </summary>
        private void dsw_OnFileSendToServerFailed(DirectorySweeper sender, FileInfo file, Exception error) {
            RaiseToGUI(sender, file, error?.Message ?? "Unknown error");
            if (OnFileEvent != null) OnFileEvent(this, file, error?.Message ?? "Unknown error");
        }

        /// <summary>
        /// Each finished sweep or download re-checks whether the whole single run is done.
        /// </summary>
        private void dsw_OnSweepCompleted(DirectorySweeper sender) {
            CheckForSingleRunCompleted();
        }

        private void fdl_OnDownloadCompleted(FileDownloader sender) {
            CheckForSingleRunCompleted();
        }

        /// <summary>
        /// Ignored unless this is a single run. An empty worker set counts as complete, and the
        /// event is raised on each call that finds all workers done.
        /// </summary>
        private void CheckForSingleRunCompleted() {
            if (!ExitAfterOneSweep) return;
            bool isComplete = true;
            // One worker that has not finished is enough to stop the check.
            foreach (DirectorySweeper sw in Sweepers) {
                if (!sw.OneSweepCompleted) { isComplete = false; break; }
            }
            foreach (FileDownloader dl in Downloaders) {
                if (!dl.OneSweepCompleted) { isComplete = false; break; }
            }
            if (isComplete) {
                SingleRunIsComplete = true;
                if (OnSingleRunCompleted != null) {
                    OnSingleRunCompleted(this);
                }
            }
        }

        /// <summary>
        /// Shows the configuration window on the panel's dispatcher thread when a panel exists.
        /// Otherwise it uses a new STA thread, as WPF windows require, and blocks until that window
        /// closes.
        /// </summary>
        private void ShowConfiguration() {
            if (guiInstance != null) {
                if (!guiInstance.Dispatcher.CheckAccess()) {
                    guiInstance.Dispatcher.Invoke(new ThreadStart(() => {
                        frmConfiguration f = new frmConfiguration(frmConfiguration.StartupType.GUI);
                        f.ShowDialog();
                    }));
                } else {
                    frmConfiguration f = new frmConfiguration(frmConfiguration.StartupType.GUI);
                    f.ShowDialog();
                }
            } else {
                // Console start-up type, because there is no GUI panel in this case.
                Thread t = new Thread(new ThreadStart(() => {
                    frmConfiguration f = new frmConfiguration(frmConfiguration.StartupType.Console);
                    f.ShowDialog();
                }));
                t.SetApartmentState(ApartmentState.STA);
                t.Start();
                t.Join();
            }
        }
        #endregion

        /// <summary>
        /// Carries the file and a status or error text from the worker events above.
        /// </summary>
        public delegate void FileEvent(ServiceController sender, FileInfo File, string Message);
        /// <summary>
        /// Raised by CheckForSingleRunCompleted once every worker has finished one sweep.
        /// </summary>
        public delegate void SingleRunCompleted(ServiceController sender);
    }
}
