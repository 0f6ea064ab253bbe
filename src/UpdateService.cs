/*
 * Keeps an application's files in step with a remote update server. The server's reply is a list
 * of tab-separated lines (relative path, length, timestamp), and each line becomes a File object.
 * Each File compares itself with the copy under the primary executable's directory to decide
 * whether it is New, Updated or Equal. Update first removes leftover temp copies from an earlier
 * run, then downloads each selected file and raises events for the list, for each file and for
 * completion. A file that cannot be replaced because it is locked is written beside it as a
 * prefixed temp copy. In that case an updater executable is downloaded and started, and the
 * application is then either shut down by a callback or waits for the updater to exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using Net = System.Net;

namespace FileExchangeService2015
{
    public class UpdateService
    {
        /// <summary>
        /// Returns true only when the SSL policy check reported no errors. Its parameters match the
        /// RemoteCertificateValidationCallback shape.
        /// </summary>
        public bool ValidateServerCertificate(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors error)
        {
            return error == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Every request appends a page name and query string directly to this base, so it must
        /// keep its trailing slash.
        /// </summary>
        private const String REMOTE_HOST = "https://updates.example/UpdateService/";

        /// <summary>
        /// Raised once per Update call with the exact array that is about to be downloaded, before
        /// any download starts.
        /// </summary>
        public delegate void FileListRetrieved(UpdateService.File[] Files);

        public event FileListRetrieved OnFileListRetrieved;

        /// <summary>
        /// Index is zero-based and Total is the length of the list. For example, the third of five
        /// files reports Index 2 and Total 5.
        /// </summary>
        public delegate void FileDownloaded(UpdateService.File File, Boolean Success, Int32 Index, Int32 Total);

        public event FileDownloaded OnFileDownloaded;

        /// <summary>
        /// The argument is true only when at least one file was saved as a temp copy and the
        /// updater path was taken.
        /// </summary>
        public delegate void UpdateCompleted(Boolean RequiredRestart);

        public event UpdateCompleted OnUpdateCompleted;

        /// <summary>
        /// Called after the updater process has been started. When none is set, Update blocks until
        /// the updater exits and then deletes it.
        /// </summary>
        public delegate void ShutdownApplication();

        /// <summary>
        /// Settings shared by every request and file operation. ApplicationName and AuthKey go into
        /// each query string, and PrimaryExeFile's directory is the root that file paths resolve
        /// against.
        /// </summary>
        public class UpdateStartInfo
        {
            private String _ApplicationName;
            private String _AuthKey;
            private FileInfo _PrimaryExeFile;
            private String _PrimaryExeFileStartupArguments;
            private Boolean _IsService;
            private String _ServiceName;
            private ShutdownApplication _ShutdownApplication;

            /// <summary>
            /// Application name on server
            /// </summary>
            public String ApplicationName
            {
                get { return _ApplicationName; }
                set { _ApplicationName = value; }
            }

            /// <summary>
            /// Authorization key for communcation with server
            /// </summary>
            public String AuthKey
            {
                get { return _AuthKey; }
                set { _AuthKey = value; }
            }

            /// <summary>
            /// FileInfo object to the application File.
            /// </summary>
            public FileInfo PrimaryExeFile
            {
                get { return _PrimaryExeFile; }
                set { _PrimaryExeFile = value; }
            }

            /// <summary>
            /// Command line arguments used on startup of the application
            /// </summary>
            public String PrimaryExeFileStartupArguments
            {
                get { return _PrimaryExeFileStartupArguments; }
                set { _PrimaryExeFileStartupArguments = value; }
            }

            /// <summary>
            /// This is used to indicate to the update if this process is running as a service
            /// </summary>
            public Boolean IsService
            {
                get { return _IsService; }
                set { _IsService = value; }
            }

            /// <summary>
            /// If running as a service, then this contains the service name
            /// </summary>
            public String ServiceName
            {
                get { return _ServiceName; }
                set { _ServiceName = value; }
            }

            /// <summary>
            /// This is a delegate to a method in your code that is responsible for shutting down the application.
            /// If left empty the update tool will kill the process instead
            /// </summary>
            public ShutdownApplication ShutdownApplication
            {
                get { return _ShutdownApplication; }
                set { _ShutdownApplication = value; }
            }

            public UpdateStartInfo()
            {
            }

            /// <summary>
            /// The string overloads wrap the path in a FileInfo. Overloads without serviceName
            /// leave IsService false and ServiceName null.
            /// </summary>
            public UpdateStartInfo(String applicationName, String authKey, String primaryExeFile, String primaryExeFileStartupArguments)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = new FileInfo(primaryExeFile);
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
            }

            public UpdateStartInfo(String applicationName, String authKey, String primaryExeFile, String primaryExeFileStartupArguments, ShutdownApplication shutdownApplication)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = new FileInfo(primaryExeFile);
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
                ShutdownApplication = shutdownApplication;
            }

            public UpdateStartInfo(String applicationName, String authKey, FileInfo primaryExeFile, String primaryExeFileStartupArguments)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = primaryExeFile;
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
            }

            public UpdateStartInfo(String applicationName, String authKey, FileInfo primaryExeFile, String primaryExeFileStartupArguments, ShutdownApplication shutdownApplication)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = primaryExeFile;
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
                ShutdownApplication = shutdownApplication;
            }

            public UpdateStartInfo(String applicationName, String authKey, String primaryExeFile, String primaryExeFileStartupArguments, String serviceName)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = new FileInfo(primaryExeFile);
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
                ServiceName = serviceName;
                // IsService is derived from the name: a null or empty serviceName gives false, and
                // any other value gives true.
                IsService = ServiceName != null && ServiceName != "";
            }

            public UpdateStartInfo(String applicationName, String authKey, String primaryExeFile, String primaryExeFileStartupArguments, String serviceName, ShutdownApplication shutdownApplication)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = new FileInfo(primaryExeFile);
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
                ServiceName = serviceName;
                IsService = ServiceName != null && ServiceName != "";
                ShutdownApplication = shutdownApplication;
            }

            public UpdateStartInfo(String applicationName, String authKey, FileInfo primaryExeFile, String primaryExeFileStartupArguments, String serviceName)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = primaryExeFile;
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
                ServiceName = serviceName;
                IsService = ServiceName != null && ServiceName != "";
            }

            public UpdateStartInfo(String applicationName, String authKey, FileInfo primaryExeFile, String primaryExeFileStartupArguments, String serviceName, ShutdownApplication shutdownApplication)
            {
                ApplicationName = applicationName;
                AuthKey = authKey;
                PrimaryExeFile = primaryExeFile;
                PrimaryExeFileStartupArguments = primaryExeFileStartupArguments;
                ServiceName = serviceName;
                IsService = ServiceName != null && ServiceName != "";
                ShutdownApplication = shutdownApplication;
            }
        }

        /// <summary>
        /// One entry from the server's file list, together with its state relative to the local
        /// copy.
        /// </summary>
        public class File
        {
            public enum FileState
            {
                Equal,
                New,
                Updated
            }

            private FileState _State;
            private UpdateService _Parent;
            private String _Path;
            private Int64 _Length;
            private DateTime _DateStamp;
            private bool _SavedAsTemp;

            public UpdateService Parent
            {
                get { return _Parent; }
                internal set { _Parent = value; }
            }

            public String Path
            {
                get { return _Path; }
                internal set { _Path = value; }
            }

            public Int64 Length
            {
                get { return _Length; }
                internal set { _Length = value; }
            }

            public DateTime DateStamp
            {
                get { return _DateStamp; }
                internal set { _DateStamp = value; }
            }

            public FileState State
            {
                get
                {
                    return _State;
                }
            }

            public bool SavedAsTemp
            {
                get { return _SavedAsTemp; }
                internal set { _SavedAsTemp = value; }
            }

            /// <summary>
            /// args needs at least three entries: a path relative to the install directory, a
            /// length in bytes, and a timestamp. Parse failures throw. Parent is assigned first
            /// because RefreshFileState reads Parent.StartupInfo.
            /// </summary>
            public File(UpdateService parent, String[] args)
            {
                Parent = parent;

                Path = args[0];
                Length = Int64.Parse(args[1]);
                // The timestamp must match "yyyy-MM-dd HH:mm:ss" exactly and is read with the
                // invariant culture, so it does not depend on the machine's locale.
                DateStamp = DateTime.ParseExact(args[2], "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                RefreshFileState();
            }

            /// <summary>
            /// The state is New when the local file is missing. It is Updated when the local
            /// last-write time is earlier than the server stamp, for example local 10:00 against
            /// server 10:05. Otherwise it is Equal, which includes a local copy that is newer than
            /// the server's.
            /// </summary>
            private void RefreshFileState()
            {
                FileInfo LocalFile = new FileInfo(System.IO.Path.Combine(Parent.StartupInfo.PrimaryExeFile.Directory.FullName, Path));
                if (LocalFile.Exists)
                {
                    if (LocalFile.LastWriteTime < DateStamp)
                        _State = FileState.Updated;
                    else
                        _State = FileState.Equal;
                }
                else
                    _State = FileState.New;
            }

            public Boolean Download()
            {
                return Download(false);
            }

            /// <summary>
            /// Returns true once the bytes are written, either in place or as a temp copy. Returns
            /// false when the state is Equal and not forced, when the path resolves outside the
            /// install directory, or when the reply is empty. Network and IO exceptions propagate
            /// to the caller.
            /// </summary>
            public Boolean Download(Boolean IgnoreFileState)
            {
                if (State != FileState.Equal || IgnoreFileState)
                {
                    String BaseDirectory = Parent.StartupInfo.PrimaryExeFile.Directory.FullName;
                    FileInfo LocalFile = new FileInfo(System.IO.Path.Combine(BaseDirectory, Path));
                    // A path such as "..\x" resolves above the base directory and is refused
                    // before any request is made.
                    if (!IsInsideDirectory(BaseDirectory, LocalFile.FullName))
                        return false;
                    try
                    {
                        Byte[] bytes;
                        using (WebClient client = new WebClient())
                            bytes = client.DownloadData(REMOTE_HOST + "file.aspx?app=" + Parent.StartupInfo.ApplicationName + "&auth=" + Parent.StartupInfo.AuthKey + "&file=" + Path);
                        // An empty or null reply leaves the local file untouched and falls through
                        // to return false.
                        if (bytes != null && bytes.Length > 0)
                        {
                            if (!LocalFile.Exists)
                            {
                                if (!LocalFile.Directory.Exists)
                                    LocalFile.Directory.Create();
                                System.IO.File.WriteAllBytes(LocalFile.FullName, bytes);
                                // The server's stamp is applied so that the next RefreshFileState
                                // finds LastWriteTime not earlier than DateStamp and reports
                                // Equal.
                                System.IO.File.SetLastWriteTime(LocalFile.FullName, DateStamp);
                                System.IO.File.SetCreationTime(LocalFile.FullName, DateStamp);
                            }
                            else
                            {
                                try
                                {
                                    // The existing file is deleted first. If the file is in use,
                                    // the delete or the write throws and control moves to the
                                    // temp-copy branch.
                                    LocalFile.Delete();
                                    System.IO.File.WriteAllBytes(LocalFile.FullName, bytes);
                                    System.IO.File.SetLastWriteTime(LocalFile.FullName, DateStamp);
                                    System.IO.File.SetCreationTime(LocalFile.FullName, DateStamp);
                                }
                                catch (Exception)
                                {
                                    #region File is locked.

                                    // The temp name is "IDSUPD_", then the GUID's 32 characters
                                    // with dashes removed, then "_" and the original name. This is
                                    // the shape that CollectFiles' pattern matches.
                                    FileInfo TempLocalFile = new FileInfo(System.IO.Path.Combine(LocalFile.Directory.FullName, "IDSUPD_" + System.Guid.NewGuid().ToString().Replace("-", "") + "_" + LocalFile.Name));
                                    System.IO.File.WriteAllBytes(TempLocalFile.FullName, bytes);
                                    System.IO.File.SetLastWriteTime(TempLocalFile.FullName, DateStamp);
                                    System.IO.File.SetCreationTime(TempLocalFile.FullName, DateStamp);
                                    // This flag is what makes Update take the updater path after
                                    // the loop.
                                    SavedAsTemp = true;

                                    #endregion
                                }
                            }
                            // Written in place or, while the file is locked, as a temp copy.
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }


                }
                return false;
            }

            /// <summary>
            /// Appends a separator to the normalized base so that a base of "C:\app" does not
            /// accept "C:\app2\x". The comparison is ordinal and ignores case. fullPath is expected
            /// to be already full, as FileInfo.FullName is.
            /// </summary>
            private static Boolean IsInsideDirectory(String baseDirectory, String fullPath)
            {
                String root = System.IO.Path.GetFullPath(baseDirectory);
                if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    root += System.IO.Path.DirectorySeparatorChar;
                return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// A null settings object is rejected here, because every File and request dereferences
        /// StartupInfo.
        /// </summary>
        public UpdateService(UpdateStartInfo startupInfo)
        {
            if (startupInfo == null)
                throw new Exception("StartupInfo must be included");
            StartupInfo = startupInfo;
        }

        public UpdateStartInfo StartupInfo { get; set; }

        /// <summary>
        /// The reply is split on '\n', and each non-empty line is split on tabs. Only lines with
        /// exactly three fields become Files; other lines are skipped silently. Each File checks
        /// the disk as it is built.
        /// </summary>
        public File[] GetFilesAvailableForDownload()
        {
            String results = downloadData("?app=" + StartupInfo.ApplicationName + "&auth=" + StartupInfo.AuthKey);
            // downloadData turns failures into "ERROR" followed by a tab and the message. Only the
            // text after the first tab is rethrown as the exception message.
            if (results.StartsWith("ERROR"))
                throw new Exception(results.Substring(results.IndexOf("\t") + 1));
            List<File> files = new List<File>();
            foreach (var line in results.Split('\n'))
            {
                if (line != null && line != "")
                {
                    String[] args = line.Split('\t');
                    if (args.Length == 3)
                    {
                        files.Add(new File(this, args));
                    }
                }
            }
            return files.ToArray();
        }

        public File[] GetFilesNeedingUpdate()
        {
            // Keeps the New and Updated entries. This still fetches the full list, so it carries
            // the same error behaviour.
            return GetFilesAvailableForDownload().Where(f => f.State != File.FileState.Equal).ToArray();
        }

        public void Update()
        {
            Update(false);
        }

        public void Update(Boolean UpdateAllFiles)
        {
            // Leftover temp copies are deleted before the list is fetched, so a file locked in the
            // previous run is replaced by that run's copy only once.
            CleanFromOldUpdate();

            // In full mode every listed file is downloaded, and UpdateAllFiles is also passed as
            // IgnoreFileState so that Equal files are not skipped.
            File[] MissingFiles = UpdateAllFiles ? GetFilesAvailableForDownload() : GetFilesNeedingUpdate();
            if (OnFileListRetrieved != null)
                OnFileListRetrieved(MissingFiles);

            Boolean RestartUpdateTool = false;



            Int32 Index = 0;
            foreach (var File in MissingFiles)
            {
                Boolean Success = File.Download(UpdateAllFiles);
                if (OnFileDownloaded != null)
                    OnFileDownloaded(File, Success, Index, MissingFiles.Length);
                // A single temp copy is enough to need the updater, because that file could not
                // replace the one in use.
                if (File.SavedAsTemp)
                {
                    RestartUpdateTool = true;
                }
                Index++;
            }

            if (RestartUpdateTool)
            {
                try
                {
                    if (OnUpdateCompleted != null)
                        OnUpdateCompleted(true);
                    // The updater executable lives next to the primary executable under a fixed
                    // name.
                    FileInfo UpdateToolLocation = new FileInfo(Path.Combine(StartupInfo.PrimaryExeFile.Directory.FullName, "PELRIMEX.ApplicationUpdater.exe"));
                    if (UpdateToolLocation.Exists)
                    {
                        try
                        {
                            // Running instances are killed by process name before the delete. Any
                            // failure here is ignored, and the download that follows overwrites
                            // the file.
                            KillApplication(UpdateToolLocation);
                            UpdateToolLocation.Delete(); //Delete current update it if it should run
                        }
                        catch (Exception)
                        {
                        }
                    }

                    #region Download update tool

                    //Download PELRIMEX.ApplicationUpdater
                    using (WebClient client = new WebClient())
                        client.DownloadFile(REMOTE_HOST + "appUpdater.aspx?app=" + StartupInfo.ApplicationName + "&auth=" + StartupInfo.AuthKey, UpdateToolLocation.FullName);
                    // A new FileInfo is built so that Exists reflects the file just downloaded
                    // rather than state captured before.
                    UpdateToolLocation = new FileInfo(Path.Combine(StartupInfo.PrimaryExeFile.Directory.FullName, "PELRIMEX.ApplicationUpdater.exe"));

                    #endregion

                    // The updater is started only if both it and the primary executable exist.
                    // Otherwise the method returns without shutting anything down.
                    if (UpdateToolLocation.Exists && StartupInfo.PrimaryExeFile != null && StartupInfo.PrimaryExeFile.Exists)
                    {
                        // The arguments are the quoted executable path, a quoted "1" or "0"
                        // service flag, the quoted service name or "noserv", and then the startup
                        // arguments appended unquoted. For example, a non-service app with
                        // arguments "-x" gives "\"C:\app\a.exe\" \"0\" \"noserv\" -x".
                        ProcessStartInfo psi = new ProcessStartInfo(UpdateToolLocation.FullName, "\"" + StartupInfo.PrimaryExeFile.FullName + "\" \"" + (StartupInfo.IsService ? "1" : "0") + "\" \"" + (StartupInfo.ServiceName != "" && StartupInfo.ServiceName != null ? StartupInfo.ServiceName : "noserv") + "\"" + (StartupInfo.PrimaryExeFileStartupArguments != null ? " " + StartupInfo.PrimaryExeFileStartupArguments : ""));
                        psi.UseShellExecute = false;
                        var p = Process.Start(psi);
                        // With a callback, the application is expected to exit and leave the swap
                        // to the updater. Without one, this thread blocks until the updater exits
                        // and then removes it.
                        if (StartupInfo.ShutdownApplication != null)
                        {
                            StartupInfo.ShutdownApplication();
                        }
                        else
                        {
                            p.WaitForExit();
                            UpdateToolLocation.Delete();
                        }
                    }
                }
                catch (Exception)
                {
                    // The locked files are still the old ones, so the caller is told, as for a
                    // failed file list.
                    throw;
                }
            }
            else
            {
                // No file was locked, so every download went in place and no restart is reported.
                if (OnUpdateCompleted != null)
                    OnUpdateCompleted(false);
            }
        }

        /// <summary>
        /// Network exceptions never escape from here; they come back as an "ERROR"-prefixed string
        /// that callers must check for.
        /// </summary>
        private String downloadData(String url)
        {
            var result = "";

            try
            {
                using (var client = new WebClient())
                    result = client.DownloadString(REMOTE_HOST + url);
            }
            catch (Exception ex)
            {
                return "ERROR\t" + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Matches processes by file name without its extension, so "a.exe" targets every process
        /// named "a". After each kill it pauses 200 ms. Failures, such as the process having
        /// already exited, are ignored.
        /// </summary>
        private void KillApplication(FileInfo file)
        {
            String fileName = Path.GetFileNameWithoutExtension(file.FullName);

            Process[] procs = Process.GetProcessesByName(fileName);
            foreach (Process p in procs)
            {
                try
                {
                    p.Kill();
                    System.Threading.Thread.Sleep(200);
                }
                catch (Exception)
                {
                    //Unable to kill process, probably not running!
                }
            }
        }

        /// <summary>
        /// Every match found is passed to KillApplication before deletion, because a temp copy
        /// could itself be a running executable. A failure on one file is written to the console
        /// and does not stop the others.
        /// </summary>
        private void CleanFromOldUpdate()
        {
            List<FileInfo> files = new List<FileInfo>();

            // The scan starts at the entry assembly's directory, which is not necessarily the
            // PrimaryExeFile directory that downloads write to.
            DirectoryInfo dir = new FileInfo(Assembly.GetEntryAssembly().Location).Directory;
            CollectFiles(dir, ref files);

            //Delete old updates
            foreach (var f in files)
            {
                System.Console.WriteLine("deleting " + f.FullName);
                //Try To kill it!
                try
                {
                    KillApplication(f);
                    f.Delete();
                }
                catch (Exception e)
                {
                    System.Console.WriteLine(e.Message);
                }

            }
        }

        private void CollectFiles(DirectoryInfo dir, ref List<FileInfo> files)
        {
            Console.WriteLine("Scanning: " + dir.FullName);
            // A name matches when it is "IDSUPD_", exactly 32 letters or digits, an underscore,
            // and then anything. This is the name Download gives to temp copies.
            var delFiles = dir.GetFiles().Where(f => Regex.IsMatch(f.Name, @"^(IDSUPD_([a-zA-Z0-9]{32})_(.*?))$")).ToArray();
            if (delFiles != null && delFiles.Length > 0)
                files.AddRange(delFiles);
            // Recurses into every subdirectory, adding to the same list that is passed by ref.
            foreach (DirectoryInfo subdir in dir.GetDirectories())
            {
                CollectFiles(subdir, ref files);
            }
        }
    }
}
