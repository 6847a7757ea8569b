/*
 * Uploads files into the test's folder, queues them on Download's static list with the current
 * file set by hand, and drives the transfer through SendCurrentDownload. It then checks the bytes
 * on disk, the .part file, the state strings and Download.Progress. The other cases call Delete,
 * Stop, Start and Finished directly on a queue built in place, setting downloadState as the worker
 * would.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PersonDiskApp;
using Xunit;

namespace PersonDiskApp.Tests
{
    /// <summary>Downloads through Download's queue and the client's resumable GET, and the rules they rest on</summary>
    public class DownloadTests : DiskTest
    {
        /// <summary>
        /// The base constructor empties both queues and both caches and makes a fresh test folder,
        /// so each test starts with an empty download list.
        /// </summary>
        public DownloadTests(Disk disk) : base(disk) { }

        /// <summary>
        /// Uploads a generated local file into the test's folder and returns its listing entry.
        /// Single fails the test if the name is missing or listed twice.
        /// </summary>
        private FileInfo Uploaded(string name, int size)
        {
            UploadAll(LocalFile(name, size));
            return List(folder).Data[0].FileList.Single(f => f.FileName == name);
        }

        // the row button's download into dir: Download.InsertFileInfo, and the worker taking it as its current file
        private DownloadFile Queue(string dir, FileInfo listed)
        {
            // InsertFileInfo appends to Download.filesList. Making the last entry Download.file
            // lets SendCurrentDownload and Delete treat it as the worker's current file.
            Download.InsertFileInfo(dir, listed.FileID, listed.FilePath, listed.FileName, listed.FileSize, listed.FileType);
            return Download.file = Download.filesList.Last();
        }

        [Fact]
        public void Download_AListedFileArrivesWhole()
        {
            // The size is five bytes past one chunk, so the upload needs a second chunk.
            FileInfo listed = Uploaded("d.bin", Upload.chunkSize + 5);
            string dir = Path.Combine(local, "down");
            DownloadFile file = Queue(dir, listed);
            SendCurrentDownload();
            Assert.Equal("SUCCESS", file.State);
            // Paths are joined with a backslash as the client's string.Format does, so under Mono
            // they name the same single file that the client wrote.
            Assert.Equal(File.ReadAllBytes(Path.Combine(local, "d.bin")), File.ReadAllBytes(dir + "\\d.bin"));
            Assert.False(File.Exists(dir + "\\d.bin.part"));
            Assert.Equal(100, Download.Progress());
        }

        [Fact]
        public void Download_ASecondRunAppendsToThePartFromItsLength()
        {
            FileInfo listed = Uploaded("r.bin", 1000);
            byte[] bytes = File.ReadAllBytes(Path.Combine(local, "r.bin"));
            string dir = Path.Combine(local, "down");
            // The .part holds the first 250 of 1000 bytes, so Progress reads 250/1000 = 25.
            // SendCurrentDownload then asks from offset 250, and the final assert shows the rest
            // was appended to make the whole file.
            File.WriteAllBytes(dir + "\\r.bin.part", bytes.Take(250).ToArray());
            Queue(dir, listed);
            Assert.Equal(25, Download.Progress());
            SendCurrentDownload();
            Assert.Equal(bytes, File.ReadAllBytes(dir + "\\r.bin"));

            // an empty file's part, as the GET opens it: no share of nothing yet
            File.WriteAllBytes(dir + "\\e.txt.part", new byte[0]);
            Queue(dir, new FileInfo { FileID = "e", FilePath = "u1/e.txt", FileName = "e.txt", FileSize = 0, FileType = 1 });
            Assert.Equal(0, Download.Progress());
        }

        [Fact]
        public void Download_NextToASameNamedLocalFileIsNamedWithANumber()
        {
            FileInfo listed = Uploaded("s.txt", 10);
            string dir = Path.Combine(local, "down");
            // A local file already has this name, so the download is saved as s(1).txt and the
            // existing file keeps its content.
            File.WriteAllText(dir + "\\s.txt", "mine");
            Queue(dir, listed);
            SendCurrentDownload();
            Assert.Equal("mine", File.ReadAllText(dir + "\\s.txt"));
            Assert.Equal(File.ReadAllBytes(Path.Combine(local, "s.txt")), File.ReadAllBytes(dir + "\\s(1).txt"));

            // a name with no extension: the number goes at its end
            FileInfo plain = Uploaded("README", 10);
            File.WriteAllText(dir + "\\README", "mine");
            DownloadFile file = Queue(dir, plain);
            SendCurrentDownload();
            Assert.Equal("SUCCESS", file.State);
            Assert.Equal(File.ReadAllBytes(Path.Combine(local, "README")), File.ReadAllBytes(dir + "\\README(1)"));
        }

        [Fact]
        public void Download_TheServerRefusesEndsInError()
        {
            // This path was never uploaded, so HttpGetData returns false and SendCurrentDownload
            // calls Download.Error.
            DownloadFile file = Queue(Path.Combine(local, "down"), new FileInfo { FileID = "x", FilePath = "u1/none.txt", FileName = "none.txt", FileSize = 5, FileType = 1 });
            SendCurrentDownload();
            Assert.Equal("ERROR", file.State);
        }

        [Fact]
        public void Delete_RemovesTheAskedFileAndItsPartAndLeavesTheCurrentDownload()
        {
            string dir = Path.Combine(local, "down");
            DownloadFile other = Queue(dir, new FileInfo { FileID = "o", FilePath = "u1/o.txt", FileName = "o.txt", FileSize = 5, FileType = 1 });
            DownloadFile current = Queue(dir, new FileInfo { FileID = "c", FilePath = "u1/c.txt", FileName = "c.txt", FileSize = 7, FileType = 1 });
            current.State = "SENDING";
            File.WriteAllText(dir + "\\o.txt.part", "ab");
            string part;
            // Deleting a queued entry that is not current removes it from the list and from the
            // stored download cache, and leaves totalSize at c's 7. It hands back the .part path,
            // which DeleteLocalTempFile then removes.
            Download.Delete("o", out part);
            PublicClass.DeleteLocalTempFile(part);
            Assert.False(File.Exists(dir + "\\o.txt.part"));
            Assert.Equal(new[] { current }, Download.filesList);
            Assert.Equal("SENDING", current.State);
            Assert.Equal(new[] { "c" }, DataHandle.GetStoreDownFile().Select(f => f.FileID));
            Assert.Equal(7, Download.totalSize);

            // while the worker walks the queue, a deleted entry keeps its place, marked, until the queue ends
            Queue(dir, new FileInfo { FileID = "n", FilePath = "u1/n.txt", FileName = "n.txt", FileSize = 3, FileType = 1 });
            // Putting current back as the worker's file, with the state at DOWNLOADING, makes
            // Delete mark n instead of removing it.
            Download.file = current;
            Download.downloadState = "DOWNLOADING";
            Download.Delete("n", out part);
            Assert.Equal(new[] { "SENDING", "DELETE" }, Download.filesList.Select(f => f.State));
            Assert.Equal(7, Download.totalSize);
        }

        [Fact]
        public void StopAll_PausesOnlyWhatIsUnfinished_AndWithNothingDownloadingALaterFailureIsStillAnError()
        {
            string dir = Path.Combine(local, "down");
            DownloadFile done = Queue(dir, new FileInfo { FileID = "a", FilePath = "u1/a.txt", FileName = "a.txt", FileSize = 5, FileType = 1 });
            done.State = "SUCCESS";
            DownloadFile next = Queue(dir, new FileInfo { FileID = "x", FilePath = "u1/none.txt", FileName = "none.txt", FileSize = 5, FileType = 1 });
            // Stop with an empty id turns the unfinished entry to INTERRUPT and leaves the SUCCESS
            // one as it is.
            Download.Stop("");
            Assert.Equal(new[] { "SUCCESS", "INTERRUPT" }, Download.filesList.Select(f => f.State));
            // downloadState is still IDLE from the constructor, so the refused GET sets ERROR on
            // the paused entry rather than leaving it at INTERRUPT.
            SendCurrentDownload();
            Assert.Equal("ERROR", next.State);
        }

        [Fact]
        public void Start_ForAFileRequeuedWhileDownloading_DropsTheStaleCopyWhenTheQueueEnds()
        {
            DownloadFile paused = Queue(Path.Combine(local, "down"), new FileInfo { FileID = "p", FilePath = "u1/p.txt", FileName = "p.txt", FileSize = 5, FileType = 1 });
            paused.State = "INTERRUPT";
            Download.downloadState = "DOWNLOADING";
            // While downloading, Start renames the paused entry to pTemp and marks it DELETE, then
            // appends a fresh INQUEUE copy under the original id.
            Download.Start("p");
            Assert.Equal(new[] { "pTemp", "p" }, Download.filesList.Select(f => f.FileID));
            Assert.Equal(new[] { "DELETE", "INQUEUE" }, Download.filesList.Select(f => f.State));
            Download.filesList[1].State = "SUCCESS";
            // Finished drops the DELETE entry, and with its copy marked SUCCESS the list ends
            // empty.
            Download.Finished();
            Assert.Empty(Download.filesList);

            // the worker waiting for its next file takes it the same way
            paused = Queue(Path.Combine(local, "down"), new FileInfo { FileID = "w", FilePath = "u1/w.txt", FileName = "w.txt", FileSize = 5, FileType = 1 });
            paused.State = "INTERRUPT";
            Download.downloadState = "WAITING";
            // Start runs on a task with a five-second limit, so a Start that blocks fails the test
            // instead of hanging it.
            Assert.True(Task.Run(() => Download.Start("w")).Wait(5000));
            Assert.Equal(new[] { "wTemp", "w" }, Download.filesList.Select(f => f.FileID));
        }
    }
}
