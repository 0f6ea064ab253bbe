/*
 * Keeps one ServiceController for each non-empty key in the comma-separated FEKey setting and
 * drives them from a polling loop. The loop runs on its own thread when started asynchronously or
 * with a GUI form; otherwise it blocks the caller of Start until Stop sets the abort flag. Each
 * pass loads settings and starts the controllers, then wakes every 20 ms. It tries an application
 * update every 15 minutes and begins a new pass every 60 seconds or after ReloadConfiguration.
 * Once aborted, it stops every controller; in single-sweep mode, the last controller to report
 * completion triggers that stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.ServiceModel;
using System.Reflection;


namespace FileExchangeService2015
{
    public class ServiceControllers
    {
        public delegate void ServiceControllerEvent(ServiceController controller);

        public event ServiceControllerEvent ServiceControllerAdded;
        public event ServiceControllerEvent ServiceControllerUpdated;
        public event ServiceControllerEvent ServiceControllerRemoved;
        public event ServiceControllerEvent ServiceControllerSingleRunCompleted;

        public List<ServiceController> Controllers { get; set; }
        public bool ExitAfterOneSweep { get; set; }

        private Thread threadLoop = null;
        /// <summary>
        /// Written by Stop and ReloadConfiguration from other threads and read by the loop on each
        /// 20 ms wake-up.
        /// </summary>
        private bool _abort = false;
        private bool _reloadConfiguration = false;
        private frmServiceGUI frmGui = null;
        private DateTime _nextSettingsCheck = DateTime.Now;
        /// <summary>
        /// The first update check is due about 15 seconds after construction, and UpdateApplication
        /// then moves it 15 minutes ahead. The settings check is due at once and is reset to 60
        /// seconds after every load.
        /// </summary>
        private DateTime _nextUpdateCheck = DateTime.Now.AddSeconds(15);
        private FileInfo exeFile;


        public ServiceControllers(bool exitAfterOneSweep)
        {
            ExitAfterOneSweep = exitAfterOneSweep;
            exeFile = new FileInfo(Assembly.GetEntryAssembly().Location);
        }

        public ServiceControllers(bool exitAfterOneSweep, frmServiceGUI frm)
        {
            ExitAfterOneSweep = exitAfterOneSweep;
            exeFile = new FileInfo(Assembly.GetEntryAssembly().Location);
            frmGui = frm;
        }

        /// <summary>
        /// Requests a reload of the transfer settings by the controller loop.
        /// </summary>
        public void ReloadConfiguration()
        {
            _reloadConfiguration = true;
        }

        public void StartAsync()
        {
            _abort = false;
            // A second call while the thread exists only clears the abort flag; Stop clears the
            // field, so a later call starts a fresh thread.
            if (threadLoop == null)
            {
                threadLoop = new System.Threading.Thread(_ServiceControllerLoop);
                threadLoop.Start();
            }
        }
        public void Start()
        {
            _abort = false;
            // Without a GUI form the loop runs on the calling thread, and Start returns only after
            // Stop is called, for example from the single-run or update handlers.
            if (frmGui != null)
            {
                if (threadLoop == null)
                {
                    threadLoop = new System.Threading.Thread(_ServiceControllerLoop);
                    threadLoop.Start();
                }
            }
            else
                _ServiceControllerLoop();
        }

        /// <summary>
        /// Join waits for the loop to stop every controller. Called from the loop thread itself, as
        /// the update callback is, it does not wait on itself; the loop stops them once it returns.
        /// </summary>
        public void Stop()
        {
            _abort = true;
            if (threadLoop != null)
            {
                if (threadLoop != Thread.CurrentThread) threadLoop.Join();
                threadLoop = null;
            }

        }

        private void _ServiceControllerLoop()
        {
            bool reload;
            do
            {
                reload = false;
                // The request is cleared before loading, so a ReloadConfiguration that arrives
                // during the load still triggers one more pass.
                _reloadConfiguration = false;
                _loadTransferSettings();
                if (Controllers != null && Controllers.Count > 0)
                {
                    foreach (ServiceController controller in Controllers)
                    {
                        // Start is called on each controller on every pass, including controllers
                        // that were already running before the reload.
                        controller.Start();
                    }
                }
                while (!_abort)
                {
                    Thread.Sleep(20);

                    // Update checks are skipped while a debugger is attached.
                    if (_nextUpdateCheck < DateTime.Now && System.Diagnostics.Debugger.IsAttached == false)
                    {
                        // An update that fails, e.g. with the update server out of reach, is tried
                        // again at the next check instead of ending the loop.
                        try { UpdateApplication(ShutDownDueToUpdate); }
                        catch (Exception) { }
                    }
                    if (_nextSettingsCheck < DateTime.Now || _reloadConfiguration == true)
                    {
                        reload = true;
                        break;
                    }
                }
            } while (reload);
            if (Controllers != null && Controllers.Count > 0)
            {
                foreach (ServiceController controller in Controllers)
                {
                    controller.Stop();
                }
            }
        }
        public void UpdateApplication(UpdateService.ShutdownApplication shutdownApplication)
        {
            ServiceManagement manager = new ServiceManagement();
            // The next check is scheduled before the update runs, so an update that throws is
            // retried 15 minutes later rather than on every wake-up.
            _nextUpdateCheck = DateTime.Now.AddMinutes(15);

            UpdateService.UpdateStartInfo info = new UpdateService.UpdateStartInfo("FileExchange2.0", "UPDATE_SERVICE_KEY", exeFile
                    , frmGui != null ? "-v" : "", manager.IsServiceInstalled() ? ServiceInstaller.ServiceInstallName : "", shutdownApplication);
            UpdateService update = new UpdateService(info);
            update.Update();
        }

        /// <summary>
        /// Reconciles Controllers with the setting. With FEKey A,B and controllers for A and C: A
        /// is reloaded and reported as updated, B is created, hooked and reported as added, and C
        /// is stopped, unhooked and removed. Empty entries, as in A,,B, are skipped; when every
        /// entry is empty, all controllers are stopped and removed.
        /// </summary>
        private void _loadTransferSettings()
        {
            string[] serviceList = Settings.GetSetting("FEKey").Split(',');

            foreach (string fileExchangeKey in serviceList)
            {
                if (fileExchangeKey.Length > 0)
                {
                    if (Controllers != null && Controllers.Count > 0)
                    {
                        bool foundController = false;
                        for (int i = 0; i < Controllers.Count; i++)
                        {
                            if (Controllers[i].FEKey == fileExchangeKey)
                            {
                                Controllers[i].ReloadConfiguration();
                                if (ServiceControllerUpdated != null)
                                    ServiceControllerUpdated(Controllers[i]);
                                foundController = true;
                            }
                        }
                        if (foundController == false)
                        {
                            ServiceController addController = new ServiceController(fileExchangeKey, ExitAfterOneSweep);
                            addController.OnSingleRunCompleted += _Controller_OnSingleRunCompleted;

                            addController.OwnerWindow = frmGui;
                            addController.CreateControl(frmGui);

                            Controllers.Add(addController);
                            if (ServiceControllerAdded != null)
                                ServiceControllerAdded(addController);
                        }
                    }
                    else
                    {
                        if (Controllers == null)
                            Controllers = new List<ServiceController>();
                        ServiceController addController = new ServiceController(fileExchangeKey, ExitAfterOneSweep);
                        addController.OnSingleRunCompleted += _Controller_OnSingleRunCompleted;
                        addController.OwnerWindow = frmGui;
                        addController.CreateControl(frmGui);
                        Controllers.Add(addController);
                        if (ServiceControllerAdded != null)
                            ServiceControllerAdded(addController);
                    }
                    if (Controllers != null)
                    {
                        // Walks backwards so that RemoveAt does not shift entries not yet visited.
                        // This pass runs after each non-empty key, so passes after the first find
                        // nothing left to remove.
                        for (int i = Controllers.Count - 1; i >= 0; i--)
                        {
                            if (serviceList.Contains(Controllers[i].FEKey) == false)
                            {
                                Controllers[i].Stop();
                                Controllers[i].OnSingleRunCompleted -= _Controller_OnSingleRunCompleted;
                                if (ServiceControllerRemoved != null)
                                    ServiceControllerRemoved(Controllers[i]);
                                Controllers.RemoveAt(i);
                            }
                        }
                    }
                }
                else if (serviceList.All(key => key.Length == 0))
                {
                    if (Controllers != null)
                    {
                        for (int i = Controllers.Count - 1; i >= 0; i--)
                        {
                            Controllers[i].Stop();
                            if (ServiceControllerRemoved != null)
                                ServiceControllerRemoved(Controllers[i]);
                            Controllers.RemoveAt(i);
                        }
                    }
                }
            }
            _nextSettingsCheck = DateTime.Now.AddSeconds(60);

        }

        /// <summary>
        /// Requires SingleRunIsComplete on every controller, so only the last one to finish stops
        /// the loop; the half-second pause comes before the form is told to exit.
        /// </summary>
        void _Controller_OnSingleRunCompleted(ServiceController sender)
        {
            bool finished = true;
            foreach (ServiceController controller in Controllers)
            {
                if (controller.SingleRunIsComplete == false)
                {
                    finished = false;
                    break;
                }
            }
            if (finished)
            {
                Stop();
                if (frmGui != null)
                {
                    System.Threading.Thread.Sleep(500);
                    frmGui.ExitForSingleRunCompleted();
                }
            }
        }

        /// <summary>
        /// Given to the updater as its shutdown callback: it stops the loop and, when a GUI form is
        /// present, closes it for the update.
        /// </summary>
        private void ShutDownDueToUpdate()
        {
            Stop();
            if (frmGui != null)
            {
                frmGui.ExitForUpdate();
            }
        }
    }
}
