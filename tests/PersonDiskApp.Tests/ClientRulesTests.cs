/*
 * Checks PublicClass's decoding of the login parameter and its size text, and DataHandle's answers
 * when no server replies. The class sits in the disk collection, so the server address it swaps is
 * put back before another test in that collection runs.
 */
using System;
using PersonDiskApp;
using StandIn;
using Xunit;

namespace PersonDiskApp.Tests
{
    /// <summary>The client's own rules and error paths that the jobs rest on, with no server needed</summary>
    [Collection("disk")]
    public class ClientRulesTests
    {
        [Fact]
        public void LgMgr_ParamDecrypt_DecodesTheLoginServerAndGivesNothingForABadString()
        {
            Assert.Equal("127.0.0.1|8090", PublicClass.LgMgr_ParamDecrypt("23050140520580500530520550540581250580510610533132333435363738393132333435"));
            // An empty string and a leading fragment of the valid string both decode to an empty
            // string.
            Assert.Equal("", PublicClass.LgMgr_ParamDecrypt(""));
            Assert.Equal("", PublicClass.LgMgr_ParamDecrypt("2305014052"));
        }

        [Fact]
        public void SizeTranslate_StepsUpAUnitOnlyPast1024()
        {
            // 1024 itself stays in bytes. 2621440 / 1024 = 2560, and 2560 / 1024 = 2.5, so it
            // shows as "2.5M".
            Assert.Equal("1024B", PublicClass.SizeTranslate(1024));
            Assert.Equal("2.5M", PublicClass.SizeTranslate(2621440));
        }

        [Fact]
        public void DataHandle_WithNoServerAnswering_GivesMinusOneAndNoList()
        {
            string server = PublicClass.strMainServer;
            // This points the main service at a freshly found free local port, so no request gets
            // an answer. The finally block restores the shared static for the other tests.
            PublicClass.strMainServer = "http://127.0.0.1:" + StandInServer.FreePort() + "/SysMgr/PersonDisk/Api/Service_PersonDisk.ashx";
            try
            {
                string folderID;
                Assert.Equal(-1, DataHandle.CreateFolderInfo("", "x", Guid.NewGuid().ToString(), out folderID));
                Assert.Null(DataHandle.CommonRequest<MainFileInfo>("method=GetFileList&token=t&flag=2&params=|1|1|UpdateTime|DESC"));
            }
            finally
            {
                PublicClass.strMainServer = server;
            }
        }
    }
}
