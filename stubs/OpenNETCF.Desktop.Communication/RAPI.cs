// Stand-in for the device library OpenNETCF.Desktop.Communication (RAPI over ActiveSync).
// No Windows Mobile device can be had here, so a local folder plays the docked device's file
// store: the folder named by DEVICE_ROOT (default: "device" in the home directory). The device
// is docked while that folder exists. Only the members that PocketPasteNew calls are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace OpenNETCF.Desktop.Communication
{
    public delegate void RAPIConnectedHandler();
    public delegate void ActiveHandler();
    public delegate void AnswerHandler();
    public delegate void DisconnectHandler();
    public delegate void ErrorHandler();
    public delegate void InactiveHandler();
    public delegate void ListenHandler();
    public delegate void TerminatedHandler();
    public delegate void IPAddrHandler(int ip);

    public class RAPIException : Exception
    {
        public RAPIException(string message) : base(message) { }
    }

    public struct MEMORYSTATUS
    {
        public long dwAvailPhys;
    }

    public class FileInformation
    {
        public string FileName;
        public int FileAttributes;
    }

    public class FileList : List<FileInformation> { }

    // Only Active is raised here; the others belong to ActiveSync states that a folder does not have.
#pragma warning disable 0067
    public class ActiveSync
    {
        public event ActiveHandler Active;
        public event AnswerHandler Answer;
        public event DisconnectHandler Disconnect;
        public event ErrorHandler Error;
        public event InactiveHandler Inactive;
        public event IPAddrHandler IPChange;
        public event ListenHandler Listen;
        public event TerminatedHandler Terminated;

        internal void OnActive()
        {
            if (Active != null) Active();
        }
    }

    public class RAPI
    {
        private readonly string root;
        private readonly long memory;
        private readonly SynchronizationContext context;
        private readonly Timer poll;
        private bool docked;
        private bool connected;

        public event RAPIConnectedHandler RAPIConnected;
        public event RAPIConnectedHandler RAPIDisconnected;
        public readonly ActiveSync ActiveSync = new ActiveSync();

        public RAPI()
        {
            root = Environment.GetEnvironmentVariable("DEVICE_ROOT")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "device");
            string mem = Environment.GetEnvironmentVariable("DEVICE_MEMORY");
            memory = mem != null ? long.Parse(mem) : 32L * 1024 * 1024;
            // Events reach the program on the thread that made this object, as COM callbacks do.
            context = SynchronizationContext.Current;
            poll = new Timer(Poll, null, 0, 1000);
        }

        public bool Connected { get { return connected; } }

        public bool DevicePresent { get { return Directory.Exists(root); } }

        private void Poll(object state)
        {
            bool now = DevicePresent;
            if (now == docked)
                return;
            docked = now;
            if (now)
            {
                Raise(ActiveSync.OnActive);
            }
            else
            {
                connected = false;
                Raise(() => { if (RAPIDisconnected != null) RAPIDisconnected(); });
            }
        }

        private void Raise(Action a)
        {
            if (context != null)
                context.Post(s => a(), null);
            else
                a();
        }

        public void Connect()
        {
            if (!DevicePresent)
                throw new RAPIException("No device is docked.");
            if (connected)
                return;
            connected = true;
            Raise(() => { if (RAPIConnected != null) RAPIConnected(); });
        }

        public void Connect(bool async, int timeoutSeconds)
        {
            Connect();
        }

        /// <summary>Maps a device path such as \My Documents\a.txt or /My Documents into the folder.</summary>
        private string Local(string devicePath)
        {
            if (!connected)
                throw new RAPIException("Not connected to a device.");
            return Path.Combine(root, devicePath.Replace('\\', '/').TrimStart('/'));
        }

        private static T Io<T>(Func<T> f)
        {
            try
            {
                return f();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException)
            {
                throw new RAPIException(e.Message);
            }
        }

        public long GetDeviceFileSize(string fileName)
        {
            string path = Local(fileName);
            if (!File.Exists(path))
                throw new RAPIException("File not found: " + fileName);
            return Io(() => new FileInfo(path).Length);
        }

        public bool DeviceFileExists(string fileName)
        {
            return File.Exists(Local(fileName));
        }

        /// <summary>Null when the directory does not exist.</summary>
        public FileList EnumFiles(string dir)
        {
            string path = Local(dir);
            if (!Directory.Exists(path))
                return null;
            return Io(() =>
            {
                FileList list = new FileList();
                foreach (FileSystemInfo e in new DirectoryInfo(path).GetFileSystemInfos())
                    list.Add(new FileInformation { FileName = e.Name, FileAttributes = (int)e.Attributes });
                return list;
            });
        }

        public void CopyFileToDevice(string localFile, string deviceFile, bool overwrite)
        {
            string path = Local(deviceFile);
            if (File.Exists(path) && !overwrite)
                throw new RAPIException("The file exists: " + deviceFile);
            if (Directory.Exists(path))
                throw new RAPIException("A directory has that name: " + deviceFile);
            if (!Directory.Exists(Path.GetDirectoryName(path)))
                throw new RAPIException("The directory does not exist: " + deviceFile);
            Io(() => { File.Copy(localFile, path, overwrite); return 0; });
        }

        public void CreateDeviceDirectory(string dir)
        {
            string path = Local(dir);
            Io(() => Directory.CreateDirectory(path));
        }

        /// <summary>Free memory is DEVICE_MEMORY (default 32 MB) less the bytes stored in the folder.</summary>
        public void GetDeviceMemoryStatus(out MEMORYSTATUS ms)
        {
            string path = Local("\\");
            long used = Io(() =>
            {
                long n = 0;
                foreach (FileInfo f in new DirectoryInfo(path).GetFiles("*", SearchOption.AllDirectories))
                    n += f.Length;
                return n;
            });
            // Here the figure is DEVICE_MEMORY less the bytes in the folder, whereas OpenNETCF
            // fills MEMORYSTATUS from the device's own global memory status.
            ms.dwAvailPhys = Math.Max(0, memory - used);
        }
    }
}
