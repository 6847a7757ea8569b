/*
 * Checks that unfinished uploads and downloads survive a simulated restart. Entries are saved
 * through DataHandle's store and update calls, the in-memory lists and running totals are cleared,
 * and ImportCacheFile rebuilds them. A second test stores entries from two threads at once and
 * expects none to be lost.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PersonDiskApp;
using Xunit;

namespace PersonDiskApp.Tests
{
    /// <summary>Unfinished transfers come back after a restart from DataHandle's XML caches</summary>
    public class RestartTests : DiskTest
    {
        public RestartTests(Disk disk) : base(disk) { }

        [Fact]
        public void ImportCacheFile_BringsUnfinishedTransfersBackPausedWhereTheyStood()
        {
            // Four files are queued and each is then put in a different condition: stored.txt
            // finished, half.bin one chunk in, gone.txt removed from disk, and queued.txt left as
            // queued.
            var uploads = Upload.InsertQueued(new[] { LocalFile("queued.txt", 10), LocalFile("stored.txt", 10), LocalFile("half.bin", 2 * Upload.chunkSize), LocalFile("gone.txt", 10) });
            // UpdateStoreUploadFile takes no file argument, so Upload.file picks which entry the
            // update applies to; the same holds for Download.file and UpdateStoreDownFile below.
            Upload.file = uploads[1];
            DataHandle.UpdateStoreUploadFile("0", "100", "STORE-SUCCESS");
            Upload.file = uploads[2];
            DataHandle.UpdateStoreUploadFile("1", "50", "UPLOADING");
            File.Delete(uploads[3].FilePath);
            string dir = Path.Combine(local, "down");
            Download.InsertFileInfo(dir, "d1", "u1/d1.txt", "d1.txt", 100, 1);
            Download.InsertFileInfo(dir, "d2", "u1/d2.txt", "d2.txt", 200, 1);
            Download.InsertFileInfo(dir, "d3", "u1/d3.txt", "d3.txt", 300, 1);
            Download.file = Download.filesList[0];
            Download.file.State = "SENDING";
            DataHandle.UpdateStoreDownFile(40);
            Download.file = Download.filesList[1];
            Download.file.State = "SUCCESS";
            DataHandle.UpdateStoreDownFile(200);

            // the restart: the queues are empty again, then Window_Loaded imports the caches
            Upload.filesList.Clear();
            // The totals are zeroed so that the assertions below measure only what the import adds
            // back.
            Upload.totalSize = Upload.totalUploadSize = 0;
            Download.filesList.Clear();
            Download.totalSize = Download.totalDownSize = 0;
            var importedUploads = Upload.ImportCacheFile();
            var importedDownloads = Download.ImportCacheFile();

            // The import returns the finished stored.txt but does not requeue it, and gone.txt,
            // whose local file is missing, appears in neither list.
            Assert.Equal(new[] { "queued.txt", "stored.txt", "half.bin" }, importedUploads.Select(f => f.FileName));
            Assert.Equal(new[] { "queued.txt", "half.bin" }, Upload.filesList.Select(f => f.FileName));
            Assert.All(Upload.filesList, f => Assert.Equal("INTERRUPT", f.State));
            UploadFile half = Upload.filesList[1];
            Assert.Equal(uploads[2].FileID, half.FileID);
            Assert.Equal(1, half.Chunk);
            Assert.Equal(2, half.Blocks.Count);
            Assert.Equal(folder, half.Pid);
            // The total is 10 bytes for queued.txt plus 2 * chunkSize for half.bin, with
            // stored.txt not counted; the uploaded total equals one chunk because half.bin was
            // saved at Chunk 1.
            Assert.Equal(10 + 2 * Upload.chunkSize, Upload.totalSize);
            Assert.Equal(Upload.chunkSize, Upload.totalUploadSize);

            // All three download entries are returned, but d2, saved as SUCCESS, is left out of
            // the queue.
            Assert.Equal(3, importedDownloads.Count);
            Assert.Equal(new[] { "d1", "d3" }, Download.filesList.Select(f => f.FileID));
            Assert.All(Download.filesList, f => Assert.Equal("INTERRUPT", f.State));
            Assert.Equal(40, Download.filesList[0].DownSize);
            Assert.Equal(dir, Download.filesList[0].DirPath);
            // 400 is d1's 100 plus d3's 300, and 40 is the DownSize saved for d1.
            Assert.Equal(400, Download.totalSize);
            Assert.Equal(40, Download.totalDownSize);
        }

        [Fact]
        public void Store_FromTwoThreadsAtOnce_KeepsEveryEntry()
        {
            // Each of the two workers stores 30 uploads and 30 downloads under distinct ids of the
            // form "t-i", so 60 of each remain only if no concurrent write is lost.
            Parallel.For(0, 2, t =>
            {
                for (int i = 0; i < 30; i++)
                {
                    DataHandle.StoreUploadFile(new UploadFile { FileID = t + "-" + i, FilePath = "f.txt", Pid = folder, State = "INQUEUE", Suffix = "txt" });
                    DataHandle.StoreDownFile(new DownloadFile { FileID = t + "-" + i, FileName = "f.txt", DirPath = local, FtpPath = "u1/f.txt", State = "INQUEUE" });
                }
            });
            Assert.Equal(60, DataHandle.GetStoreUploadFile().Count);
            Assert.Equal(60, DataHandle.GetStoreDownFile().Count);
        }
    }
}
