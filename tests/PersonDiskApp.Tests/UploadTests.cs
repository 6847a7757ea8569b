/*
 * Drives uploads end to end through UploadAll and RunUploads, then reads the result back from the
 * server with List and Stored. Upload's static fields (file, filesList, uploadMode, overage,
 * speed) are set directly before each run to steer the worker. Alongside this are direct checks of
 * CutFile's chunking, DelUploadFile, and GetFileType's suffix mapping.
 */
using System;
using System.IO;
using System.Linq;
using PersonDiskApp;
using Xunit;

namespace PersonDiskApp.Tests
{
    /// <summary>Uploads through Upload.InsertQueued and the upload worker, and the rules they rest on</summary>
    public class UploadTests : DiskTest
    {
        public UploadTests(Disk disk) : base(disk) { }

        [Fact]
        public void Upload_AFileOverTwoMiBIsStoredWholeAndListedInItsFolder()
        {
            // Two full chunks plus 123 bytes means the last of three chunks is partial.
            string path = LocalFile("big.bin", 2 * Upload.chunkSize + 123);
            UploadAll(path);
            FileInfo listed = Assert.Single(List(folder).Data[0].FileList);
            Assert.Equal("big.bin", listed.FileName);
            Assert.Equal(new System.IO.FileInfo(path).Length, listed.FileSize);
            // Comparing every byte shows that the chunks were stored in order, including the short
            // last one.
            Assert.Equal(File.ReadAllBytes(path), Stored(listed));
            Assert.Empty(Upload.filesList);
        }

        [Fact]
        public void Upload_AFolderMakesItsTreeWithTheNameCutTo20AndSkipsHiddenFiles()
        {
            // The name is 25 characters long, and only its first 20, "a folder name over t", are
            // expected on the server.
            string dir = Path.Combine(local, "a folder name over twenty");
            string y = LocalFile(Path.Combine(dir, "sub", "y.txt"), 7);
            LocalFile(Path.Combine(dir, "x.txt"), 5);
            // Only x.txt is expected in the listing, so the dot-prefixed file must be skipped.
            LocalFile(Path.Combine(dir, ".hidden"), 5);
            UploadAll(dir);
            MainFileInfo top = List(folder);
            FileInfo made = Assert.Single(top.Data[0].FolderList);
            Assert.Equal("a folder name over t", made.FileName);
            MainFileInfo inside = List(made.FileID);
            Assert.Equal(new[] { "x.txt" }, Names(inside.Data[0].FileList));
            FileInfo sub = Assert.Single(inside.Data[0].FolderList);
            Assert.Equal("sub", sub.FileName);
            FileInfo listed = Assert.Single(List(sub.FileID).Data[0].FileList);
            Assert.Equal(File.ReadAllBytes(y), Stored(listed));

            // the same folder again: CreateFolder answers 2 with the folder that is there, and the files go into it
            UploadAll(dir);
            Assert.Equal(made.FileID, Assert.Single(List(folder).Data[0].FolderList).FileID);
            // Uploading into the existing folder adds a second x.txt rather than replacing the
            // first one.
            Assert.Equal(new[] { "x.txt", "x.txt" }, Names(List(made.FileID).Data[0].FileList));

            // a name with a percent sign reaches the server as it is
            LocalFile(Path.Combine(local, "My%20Files", "z.txt"), 3);
            UploadAll(Path.Combine(local, "My%20Files"));
            Assert.Contains("My%20Files", Names(List(folder).Data[0].FolderList));
        }

        [Fact]
        public void PauseAndResume_GoOnFromTheSavedChunk()
        {
            // Five chunks plus 100 bytes gives six chunks, so a stop after the first leaves
            // several still to send.
            string path = LocalFile("big.bin", 5 * Upload.chunkSize + 100);
            byte[] original = File.ReadAllBytes(path);
            UploadFile queued = Upload.InsertQueued(new[] { path })[0];
            Upload.uploadMode = 2;
            // The callback runs while the worker is active; once the file is at least one chunk in
            // and uploading, it zeroes speed and stops that file.
            RunUploads("", () =>
            {
                if (queued.Chunk >= 1 && queued.State == "UPLOADING")
                {
                    Upload.speed = 0;
                    Upload.StopUpload(queued.FileID);
                }
            });
            Assert.Equal("INTERRUPT", queued.State);
            // The saved chunk must lie between 1 and Chunks - 2, which is 4 here, so the stop
            // landed mid-file and work remains.
            Assert.InRange(DataHandle.GetStoreUploadFile().Single().Chunk, 1, queued.Chunks - 2);
            Assert.Empty(Names(List(folder).Data[0].FileList));

            // the local file changes where the chunks already sent lie: the resumed upload must not send them again
            byte[] changed = (byte[])original.Clone();
            // Only the bytes of the first chunk are inverted, and that chunk was already sent
            // before the pause.
            for (int i = 0; i < Upload.chunkSize; i++)
            {
                changed[i] ^= 0xFF;
            }
            File.WriteAllBytes(path, changed);
            // The worker must be back to IDLE before a second run is started.
            Assert.Equal("IDLE", Upload.uploadState);
            Upload.uploadMode = 2;
            RunUploads(queued.FileID);
            byte[] stored = Stored(Assert.Single(List(folder).Data[0].FileList));
            // The stored first chunk still matches the original, so it was not resent; the rest
            // matches the changed file, so later chunks were read afresh.
            Assert.Equal(original.Take(Upload.chunkSize), stored.Take(Upload.chunkSize));
            Assert.Equal(changed.Skip(Upload.chunkSize), stored.Skip(Upload.chunkSize));
        }

        [Fact]
        public void DelUploadFile_RemovesAQueuedFileAndMarksTheCurrentOneDeleted()
        {
            var queued = Upload.InsertQueued(new[] { LocalFile("a.txt", 10), LocalFile("b.doc", 20) });
            Upload.file = queued[1];
            string suffix;
            // Removing a queued file that is not the current one drops it from filesList and
            // reports its suffix.
            Upload.DelUploadFile(queued[0].FileID, out suffix);
            Assert.Equal("txt", suffix);
            Assert.Equal(new[] { queued[1] }, Upload.filesList);
            Upload.DelUploadFile(queued[1].FileID, out suffix);
            Assert.Equal("doc", suffix);
            // The current file stays in the list but is marked DELETE; the store is emptied and
            // totalSize returns to 0.
            Assert.Equal("DELETE", queued[1].State);
            Assert.Empty(DataHandle.GetStoreUploadFile());
            Assert.Equal(0, Upload.totalSize);
        }

        [Fact]
        public void Upload_FailsForAFileThatIsGoneOrLargerThanTheSpaceLeft()
        {
            var queued = Upload.InsertQueued(new[] { LocalFile("gone.txt", 10), LocalFile("large.txt", 10) });
            File.Delete(queued[0].FilePath);
            // An overage of 9 is less than large.txt's 10 bytes, so that file is expected to fail
            // with ERROR_2, while the deleted gone.txt fails with ERROR_1.
            Upload.overage = 9;
            Upload.uploadMode = 2;
            RunUploads();
            Assert.Equal("ERROR_1", queued[0].State);
            Assert.Equal("ERROR_2", queued[1].State);
            Assert.Empty(Names(List(folder).Data[0].FileList));
        }

        [Fact]
        public void CutFile_GivesTwoMiBChunksAndNoEmptyLastOneForAnExactMultiple()
        {
            // A size of exactly 2 * chunkSize gives two full chunks starting at 0 and chunkSize,
            // with no empty third chunk.
            var exact = Upload.CutFile(LocalFile("exact.bin", 2 * Upload.chunkSize));
            Assert.Equal(new[] { 0L, Upload.chunkSize }, exact.Select(c => c.StartSize));
            Assert.Equal(new[] { (long)Upload.chunkSize, Upload.chunkSize }, exact.Select(c => c.ByteLength));
            Assert.All(exact, c => Assert.Equal(2, c.Chunks));
            // An empty file still yields one chunk of length 0, while a path that does not exist
            // yields null.
            var small = Assert.Single(Upload.CutFile(LocalFile("small.bin", 0)));
            Assert.Equal(1, small.Chunks);
            Assert.Equal(0, small.ByteLength);
            Assert.Null(Upload.CutFile(Path.Combine(local, "none.bin")));
        }

        [Fact]
        public void GetFileType_MapsTheSuffixWhateverItsCase()
        {
            // Suffixes match whatever their case, and a suffix outside the known groups, or a name
            // with no extension, falls to 5.
            Assert.Equal(1, Upload.GetFileType("DOCX"));
            Assert.Equal(2, Upload.GetFileType("mp4"));
            Assert.Equal(3, Upload.GetFileType("Mp3"));
            Assert.Equal(4, Upload.GetFileType("jpg"));
            Assert.Equal(5, Upload.GetFileType("zip"));
            Assert.Equal(5, Upload.GetFileType("noextension"));
        }
    }
}
