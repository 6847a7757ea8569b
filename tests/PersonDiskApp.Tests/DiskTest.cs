using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using LgCsLogin;
using PersonDiskApp;
using StandIn;
using Xunit;

namespace PersonDiskApp.Tests
{
    /// <summary>
    /// The test run's disk: the stand-in server in this process on a free 127.0.0.1 port, the client pointed at it
    /// through PublicClass.SetServerAddr as the settings window does, and user u1 signed in as MainWindow does.
    /// </summary>
    public sealed class Disk : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique to this run. Dispose deletes it.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "PersonDiskTests-" + Guid.NewGuid().ToString("N"));
        public readonly StandInServer Server;

        /// <summary>
        /// This import resolves only where a libc exists, so the fixture runs under Mono on Unix.
        /// </summary>
        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        public Disk()
        {
            Directory.CreateDirectory(Path.Combine(Root, "store"));
            PublicClass.xmlStorePath = Path.Combine(Root, "store");
            // DataHandle writes its caches at "{xmlStorePath}\Upload.xml", one file name under Mono, and reads them back
            // through XmlDocument.Load, whose URI turns the backslash into a slash: a link makes both the one file, as on Windows
            foreach (string name in new[] { PublicClass.strXmlUpload, PublicClass.strXmlDownload })
            {
                Assert.Equal(0, symlink(Cache(name), Path.Combine(PublicClass.xmlStorePath, name)));
            }
            Server = new StandInServer(StandInServer.FreePort(), Path.Combine(Root, "server"), "u1:1:User One,u2:2:Li Si");
            Server.Start();
            // SetServerAddr must run before SignIn, which reads PublicClass.strLoginServer.
            PublicClass.SetServerAddr(Server.BaseAddress);
            Environment.SetEnvironmentVariable("LGCSLOGIN_USER", "u1");
            PublicClass.userInfo = DiskTest.SignIn(new OnlineUserClass());
        }

        /// <summary>
        /// The parts are joined with a literal backslash, not Path.Combine, so the result is the
        /// exact file name DataHandle writes.
        /// </summary>
        public static string Cache(string name)
        {
            return PublicClass.xmlStorePath + "\\" + name;
        }

        public void Dispose()
        {
            Server.Dispose();
            // Only an IOException is swallowed, so files still held open do not fail the run.
            // Other errors still surface.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// There is one Disk for every test in "disk", and xUnit runs tests of one collection one at a
    /// time. That matters because they all share PublicClass, Upload and Download statics.
    /// </summary>
    [CollectionDefinition("disk")]
    public class DiskCollection : ICollectionFixture<Disk> { }

    /// <summary>
    /// Each test starts with the transfer queues empty, no XML caches, and a folder of its own on the disk.
    /// </summary>
    [Collection("disk")]
    public abstract class DiskTest
    {
        protected readonly Disk disk;
        protected readonly string local;   // a local folder of the test's own
        protected readonly string folder;  // the test's folder on the disk, also PublicClass.folderID

        protected DiskTest(Disk disk)
        {
            this.disk = disk;
            local = Path.Combine(disk.Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(local);
            // The queues are statics that outlive each test, so they are reset before anything is
            // queued.
            Upload.filesList.Clear();
            Upload.file = null;
            Upload.totalSize = Upload.totalUploadSize = 0;
            Upload.uploadState = "IDLE";
            Upload.doNext = true;
            Download.filesList.Clear();
            Download.file = null;
            Download.totalSize = Download.totalDownSize = 0;
            Download.downloadState = "IDLE";
            Download.interrupt = false;
            // These delete the cache files themselves; the links in the store stay. A file that is
            // not there is not an error.
            File.Delete(Disk.Cache(PublicClass.strXmlUpload));
            File.Delete(Disk.Cache(PublicClass.strXmlDownload));
            PublicClass.sortFlag = "UpdateTime";
            PublicClass.sortValue = "DESC";
            // folderID is set here so that uploads land in this test's folder.
            folder = PublicClass.folderID = NewFolder("", "test " + Guid.NewGuid());
            // Capacity is read after the folder is made. Files from earlier tests stay on the
            // shared disk, so usage is re-read for each test.
            SetCapacity();
        }

        /// <summary>MainWindow.CreateFolder: a new folder under pid, by the new-folder dialog's name</summary>
        protected static string NewFolder(string pid, string name)
        {
            string id = Guid.NewGuid().ToString(), ignored;
            // 1 means created. The name is escaped twice, as the dialogs send it.
            Assert.Equal(1, DataHandle.CreateFolderInfo(pid, Escape2(name), id, out ignored));
            return id;
        }

        /// <summary>MainWindow.InitOnlineUser's sign-in, with the login server that SetServerAddr found</summary>
        public static UserInfo SignIn(OnlineUser login)
        {
            string sPlatUrl = PublicClass.strLoginServer, sModuleID = "261", sSlogan = "登录个人网盘";
            Assert.True(login.InitDLL(ref sPlatUrl, ref sModuleID));
            Assert.True(login.DoLogin(ref sSlogan));
            return new UserInfo { UserID = login.UserID, UserName = login.UserName, UserType = login.UserType, UserPhoto = login.PhotoPath, Token = login.Token };
        }

        /// <summary>the dialogs' escaping of a name they send (Uri.EscapeDataString twice)</summary>
        protected static string Escape2(string name)
        {
            return Uri.EscapeDataString(Uri.EscapeDataString(name));
        }

        /// <summary>MainWindow.InitCapacity: the capacity, and Upload.overage from it</summary>
        protected static DetailCapacity SetCapacity()
        {
            // CommonRequest gives null when no server answers, so a failed request fails here on
            // the indexing.
            DetailCapacity capacity = DataHandle.CommonRequest<MainCapacity>("method=GetCapacityForCS&token=" + PublicClass.userInfo.Token)[0].Data[0];
            // With 10737418240 bytes total and 1048576 used, overage is 10736369664.
            Upload.overage = capacity.TotalCapacity - capacity.UseCapacity;
            return capacity;
        }

        /// <summary>the page and the sort that MainWindow.InitFileList puts after a list request's own params</summary>
        protected static string PageAndSort()
        {
            // With pageIndex 1 and pageSize 20 this gives "|1|20|UpdateTime|DESC".
            return "|" + PublicClass.pageIndex + "|" + PublicClass.pageSize + "|" + PublicClass.sortFlag + "|" + PublicClass.sortValue;
        }

        /// <summary>MainWindow.InitFileList's request for a folder, with the names unescaped as it does</summary>
        protected static MainFileInfo List(string folderID)
        {
            return Unescaped(DataHandle.CommonRequest<MainFileInfo>("method=GetFileList&token=" + PublicClass.userInfo.Token + "&flag=2&params=" + folderID + PageAndSort())[0]);
        }

        protected static MainFileInfo Unescaped(MainFileInfo list)
        {
            // Names arrive escaped and are unescaped in place. A missing folder or file list
            // counts as empty.
            Assert.Equal(0, list.Error);
            foreach (FileInfo item in (list.Data[0].FolderList ?? new FileInfo[0]).Concat(list.Data[0].FileList ?? new FileInfo[0]))
            {
                item.FileName = Uri.UnescapeDataString(item.FileName);
            }
            return list;
        }

        protected static string[] Names(FileInfo[] items)
        {
            return (items ?? new FileInfo[0]).Select(i => i.FileName).ToArray();
        }

        protected string LocalFile(string name, int size, int seed = 1)
        {
            byte[] bytes = new byte[size];
            // A fixed seed gives the same bytes for the same name and size. Vary the seed to get
            // different contents.
            new Random(seed).NextBytes(bytes);
            string path = Path.Combine(local, name);
            // The name may hold subfolders, which are created first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// Runs the upload worker as MainWindow starts it (Upload.UploadMain on Upload.threadUpload) and plays the part
        /// of MainWindow.UploadTimer_Tick for it: progress, and doNext once a file is stored, deleted, paused or failed.
        /// <paramref name="during"/> is called between ticks.
        /// </summary>
        protected static void RunUploads(string fileID = "", Action during = null)
        {
            Upload.threadUpload = new Thread(Upload.UploadMain);
            Upload.threadUpload.Start(fileID);
            // After two minutes a hung worker fails the test instead of stalling the run.
            DateTime until = DateTime.Now.AddMinutes(2);
            while (Upload.threadUpload.IsAlive)
            {
                Assert.True(DateTime.Now < until, "the upload worker did not end");
                if (during != null)
                {
                    during();
                }
                if (Upload.uploadState == "UPLOADING" && Upload.file != null)
                {
                    string state = Upload.file.State;
                    if (state == "UPLOADING" || state == "UPLOAD-SUCCESS" || state == "STORE-SUCCESS")
                    {
                        if (Upload.Loop() == 100 && PublicClass.updateSwitch)
                        {
                            PublicClass.updateSwitch = false;
                            // An IDLE state that was set in the meantime is kept rather than
                            // overwritten with WAITING.
                            Upload.uploadState = Upload.uploadState == "IDLE" ? "IDLE" : "WAITING";
                        }
                        if (Upload.uploadState == "WAITING")
                        {
                            Upload.doNext = true;
                        }
                    }
                    else if (state == "DELETE")
                    {
                        Upload.doNext = true;
                        Upload.uploadState = "WAITING";
                    }
                    else if (state == "INTERRUPT" || state.StartsWith("ERROR"))
                    {
                        Upload.doNext = true;
                        // If the failed file is the only one queued, the queue goes IDLE;
                        // otherwise WAITING lets the next file start.
                        Upload.uploadState = Upload.filesList.Count == 1 ? "IDLE" : "WAITING";
                    }
                }
                // The one-millisecond sleep yields to the worker between ticks.
                Thread.Sleep(1);
            }
        }

        /// <summary>Uploads the local paths into the test's folder as the upload button does, and waits for the worker</summary>
        protected static IList<UploadFile> UploadAll(params string[] paths)
        {
            IList<UploadFile> queued = Upload.InsertQueued(paths);
            Upload.uploadMode = 2;
            RunUploads();
            return queued;
        }

        /// <summary>
        /// What Download.DoSend runs after its free-space check (which reads Windows drive letters and finds none under
        /// Mono): the resumable GET into "{DirPath}\{FileName}.part" from its length, then Download.Success or Error.
        /// </summary>
        protected static void SendCurrentDownload()
        {
            DownloadFile file = Download.file;
            file.State = "SENDING";
            // A backslash is used, not Path.Combine, so the name matches the client's own download
            // path.
            string localPath = string.Format("{0}\\{1}.{2}", file.DirPath, file.FileName, "part");
            // The length of an existing .part file is the resume offset; with no such file the
            // download starts at 0.
            long offset = File.Exists(localPath) ? new System.IO.FileInfo(localPath).Length : 0;
            Download.doNext = true;
            if (PublicClass.HttpGetData("method=downLoadFile&params=" + file.FtpPath + "|" + Escape2(file.FileName) + "|" + offset, localPath))
            {
                Download.Success();
            }
            else
            {
                Download.Error();
            }
        }

        /// <summary>The stored bytes of a listed file, fetched as a download does</summary>
        protected byte[] Stored(FileInfo listed)
        {
            // A fresh path each call means two fetches never share a file.
            string path = Path.Combine(local, Guid.NewGuid().ToString("N"));
            // Offset 0 asks for the whole file. "x" is only a placeholder name.
            Assert.True(PublicClass.HttpGetData("method=downLoadFile&params=" + listed.FilePath + "|x|0", path));
            return File.ReadAllBytes(path);
        }
    }
}
