/*
 * Exercises server-address setup, sign-in and the folder and file jobs against the server the Disk
 * fixture started, each inside the test's own folder. Requests go through DataHandle with the
 * signed-in user's token. Names are escaped twice on the way out and unescaped once on the way
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LgCsLogin;
using PersonDiskApp;
using Xunit;

namespace PersonDiskApp.Tests
{
    /// <summary>Setting the server, signing in, and the jobs on the disk's folders and files</summary>
    public class FileJobsTests : DiskTest
    {
        /// <summary>
        /// The base constructor makes a fresh folder, sets it as PublicClass.folderID, and reads
        /// the capacity into Upload.overage.
        /// </summary>
        public FileJobsTests(Disk disk) : base(disk) { }

        [Fact]
        public void SetServerAddr_TakesTheThreeServersFromTheBasePlatformsAnswers()
        {
            // All three addresses are blanked first, so the asserts can pass only if SetServerAddr
            // fills them again.
            PublicClass.strLoginServer = PublicClass.strMainServer = PublicClass.strHttpServer = "";
            PublicClass.SetServerAddr(disk.Server.BaseAddress);
            Assert.Equal(disk.Server.BaseAddress, PublicClass.strLoginServer);
            // The main service and the upload handler are the base address with fixed paths
            // appended.
            Assert.Equal(disk.Server.BaseAddress + "SysMgr/PersonDisk/Api/Service_PersonDisk.ashx", PublicClass.strMainServer);
            Assert.Equal(disk.Server.BaseAddress + "WebUploadHandler.ashx", PublicClass.strHttpServer);
        }

        [Fact]
        public void SignIn_GivesTheUserInfoWhoseTokenTheServiceTakes()
        {
            // The fixture's LGCSLOGIN_USER picks u1, whose name and type come from the server's
            // user list "u1:1:User One".
            UserInfo user = SignIn(new OnlineUserClass());
            Assert.Equal("u1", user.UserID);
            Assert.Equal("User One", user.UserName);
            Assert.Equal(1, user.UserType);
            Assert.True(new Uri(user.UserPhoto).IsAbsoluteUri);
            // The service accepts the token: the product request answers with Error 0.
            ProductBaseInfo product = DataHandle.CommonRequest<ProductBaseInfo>("method=GetProductUseRange&token=" + user.Token)[0];
            Assert.Equal(0, product.Error);
            Assert.Equal("4", product.PlatVersion);
        }

        [Fact]
        public void Capacity_TheOverageThatAnUploadLeavesIsTheServersToo()
        {
            // Uploading 1000 bytes lowers the client's overage by exactly 1000, and reading the
            // capacity back from the server gives the same figure.
            long overage = Upload.overage;
            UploadAll(LocalFile("c.bin", 1000));
            Assert.Equal(overage - 1000, Upload.overage);
            SetCapacity();
            Assert.Equal(overage - 1000, Upload.overage);
        }

        [Fact]
        public void Browse_ListsFoldersAndFilesWithTheirNamesUnescaped()
        {
            // Escape2 escapes twice and List unescapes once, so getting the name back whole shows
            // one layer is removed in between. For example, & goes out as %2526.
            NewFolder(folder, "报告 & 数据 100%");
            UploadAll(LocalFile("a b+c.txt", 5));
            MainFileInfo list = List(folder);
            Assert.Equal(new[] { "报告 & 数据 100%" }, Names(list.Data[0].FolderList));
            FileInfo file = Assert.Single(list.Data[0].FileList);
            Assert.Equal("a b+c.txt", file.FileName);
            Assert.Equal(1, file.FileType);
            Assert.Equal(5, file.FileSize);
            // Stored paths start with the user's ID.
            Assert.StartsWith("u1/", file.FilePath);
        }

        [Fact]
        public void Breadcrumb_GetParentNodeReversedIsThePathFromTheTop()
        {
            // This builds the chain folder > a > b > c, so c has three ancestors.
            string a = NewFolder(folder, "a"), b = NewFolder(a, "b"), c = NewFolder(b, "c");
            IList<MainNavFolder> nav = DataHandle.CommonRequest<MainNavFolder>(string.Format("method=GetParentNode&token={0}&params={1}", PublicClass.userInfo.Token, c));
            PublicClass.navList.Clear();
            PublicClass.navTabIndex = 0;
            // GetParentNode lists c first and the top last, so walking it backwards adds tabs from
            // the top down. navTabIndex moves on after each tab.
            for (int i = nav[0].Data.Length - 1; i >= 0; i--)
            {
                PublicClass.AddNavTab(nav[0].Data[i].FolderID, Uri.UnescapeDataString(nav[0].Data[i].FolderName));
                PublicClass.navTabIndex++;
            }
            Assert.Equal(new[] { folder, a, b, c }, PublicClass.navList.Select(t => t.FolderID));
            Assert.Equal(new[] { "b", "c" }, PublicClass.navList.Skip(2).Select(t => t.FolderName));
        }

        [Fact]
        public void FilterByType_GivesTheFilesOfTheTypeThatTheUploadFound()
        {
            UploadAll(LocalFile("p.PNG", 3), LocalFile("d.txt", 3));
            // params=4 asks for type 4, the type the upload gave the upper-case .PNG, so every
            // answer must carry that type.
            MainResInfo pictures = DataHandle.CommonRequest<MainResInfo>("method=GetFileByType&token=" + PublicClass.userInfo.Token + "&flag=2&useRange=1&params=4" + PageAndSort())[0];
            Assert.Equal(0, pictures.Error);
            Assert.Contains("p.PNG", pictures.Data.Select(f => Uri.UnescapeDataString(f.FileName)));
            Assert.All(pictures.Data, f => Assert.Equal(4, f.FileType));
        }

        [Fact]
        public void Search_QueryFindsFoldersAndFilesByName()
        {
            // A GUID in the needle keeps files that other tests put on the shared server out of
            // the results.
            string needle = "needle " + Guid.NewGuid().ToString("N");
            NewFolder(folder, "in " + needle);
            UploadAll(LocalFile(needle + ".txt", 3), LocalFile("other.txt", 3));
            // Query's params carry three empty fields before the once-escaped needle.
            MainFileInfo found = Unescaped(DataHandle.CommonRequest<MainFileInfo>("method=Query&token=" + PublicClass.userInfo.Token + "&flag=2&params=1|||" + Uri.EscapeDataString(needle) + PageAndSort())[0]);
            Assert.Equal(new[] { "in " + needle }, Names(found.Data[0].FolderList));
            Assert.Equal(new[] { needle + ".txt" }, Names(found.Data[0].FileList));
        }

        [Fact]
        public void Sort_SortFlagAndSortValueSetTheOrder()
        {
            // Sizes 30, 10 and 20 make name order differ from size order, so each sort shows. By
            // size descending the order is b, c, a.
            UploadAll(LocalFile("b.txt", 30), LocalFile("a.txt", 10), LocalFile("c.txt", 20));
            PublicClass.sortFlag = "FileName";
            PublicClass.sortValue = "ASC";
            Assert.Equal(new[] { "a.txt", "b.txt", "c.txt" }, Names(List(folder).Data[0].FileList));
            PublicClass.sortValue = "DESC";
            Assert.Equal(new[] { "c.txt", "b.txt", "a.txt" }, Names(List(folder).Data[0].FileList));
            PublicClass.sortFlag = "FileSize";
            Assert.Equal(new[] { "b.txt", "c.txt", "a.txt" }, Names(List(folder).Data[0].FileList));
        }

        [Fact]
        public void CreateFolder_KeepsTheClientsIdAndAnswersTheExistingOneForATwin()
        {
            string id = NewFolder(folder, "新建文件夹"), existing;
            // A second folder with the same name under the same parent answers 2 and gives the
            // first folder's id. The new GUID goes unused.
            Assert.Equal(2, DataHandle.CreateFolderInfo(folder, Escape2("新建文件夹"), Guid.NewGuid().ToString(), out existing));
            Assert.Equal(id, existing);
            FileInfo listed = Assert.Single(List(folder).Data[0].FolderList);
            Assert.Equal(id, listed.FileID);
            Assert.Equal("新建文件夹", listed.FileName);
        }

        [Fact]
        public void Rename_AFolderAndAFile()
        {
            string sub = NewFolder(folder, "old");
            UploadAll(LocalFile("old.txt", 4));
            FileInfo file = List(folder).Data[0].FileList[0];
            // Both renames answer 1, and the file's stored path stays as it was.
            Assert.Equal(1, DataHandle.UpdateFolderName(sub, Escape2("new name")));
            Assert.Equal(1, DataHandle.UpdateFileInfo(file.FileID, Escape2("new name.txt")));
            MainFileInfo list = List(folder);
            Assert.Equal(new[] { "new name" }, Names(list.Data[0].FolderList));
            Assert.Equal(new[] { "new name.txt" }, Names(list.Data[0].FileList));
            Assert.Equal(file.FilePath, list.Data[0].FileList[0].FilePath);
        }

        [Fact]
        public void Delete_FilesAndFoldersAsTheToolbarAndTheRowButtonSendThem()
        {
            string sub = NewFolder(folder, "sub"), other = NewFolder(folder, "other");
            UploadAll(LocalFile("x.txt", 4));
            FileInfo file = List(folder).Data[0].FileList[0];
            // This is the toolbar's form: id,kind pairs each ending in |, with kind 2 for a folder
            // and 1 for a file.
            Assert.Equal(1, DataHandle.DeleteFile(sub + ",2|" + file.FileID + ",1|"));
            Assert.Equal(new[] { "other" }, Names(List(folder).Data[0].FolderList));
            Assert.Empty(Names(List(folder).Data[0].FileList));
            // This is the row button's form: one pair with no trailing separator.
            Assert.Equal(1, DataHandle.DeleteFile(other + ",2"));
            Assert.Empty(Names(List(folder).Data[0].FolderList));
        }

        [Fact]
        public void Move_IntoAFolderOfTheMoveDialogsTree()
        {
            string target = NewFolder(folder, "target"), sub = NewFolder(folder, "sub");
            UploadAll(LocalFile("m.txt", 4));
            FileInfo file = List(folder).Data[0].FileList[0];
            // The move dialog's tree gives folders with their PID. The test's folder sits at the
            // top with an empty PID.
            DetailFolderInfo[] tree = DataHandle.CommonRequest<MainFolderInfo>("method=GetAllFolderInfoForCS&token=" + PublicClass.userInfo.Token + "&params=")[0].Data;
            Assert.Contains(tree, f => f.FileID == folder && f.PID == "");
            Assert.Contains(tree, f => f.FileID == target && f.PID == folder);
            // TransferFile takes the same id,kind pairs as DeleteFile, but each pair ends with &
            // instead of |.
            Assert.Equal(1, DataHandle.TransferFile(sub + ",2&" + file.FileID + ",1&", target));
            Assert.Equal(new[] { "target" }, Names(List(folder).Data[0].FolderList));
            MainFileInfo moved = List(target);
            Assert.Equal(new[] { "sub" }, Names(moved.Data[0].FolderList));
            Assert.Equal(new[] { "m.txt" }, Names(moved.Data[0].FileList));
        }
    }
}
