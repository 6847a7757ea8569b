// Stand-in for LgCsLogin, the platform's sign-in component (a COM DLL, OnlineUser / OnlineUserClass) that the real
// product installs. It signs in against the stand-in server's LgCsLogin/* calls (stubs/StandInServer) at the login
// server address given to InitDLL. The real component asks for the user in its own dialog; this one signs in the user
// named by the environment setting LGCSLOGIN_USER.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;

namespace LgCsLogin
{
    public interface OnlineUser
    {
        string UserID { get; }
        string UserName { get; }
        int UserType { get; }
        string PhotoPath { get; }
        string Token { get; }
        bool InitDLL(ref string platUrl, ref string moduleId);
        bool DoLogin(ref string slogan);
        bool OnlineUserCheck();
        bool ReLogin();
        void Logout();
    }

    public class OnlineUserClass : OnlineUser
    {
        private string platUrl;
        private string moduleId;

        public string UserID { get; private set; }
        public string UserName { get; private set; }
        public int UserType { get; private set; }
        public string PhotoPath { get; private set; }
        public string Token { get; private set; }

        public bool InitDLL(ref string platUrl, ref string moduleId)
        {
            Uri uri;
            if (!Uri.TryCreate(platUrl, UriKind.Absolute, out uri) || uri.Host == "")
            {
                return false;
            }
            this.platUrl = platUrl.TrimEnd('/') + "/";
            this.moduleId = moduleId;
            return true;
        }

        public bool DoLogin(ref string slogan)
        {
            string user = Environment.GetEnvironmentVariable("LGCSLOGIN_USER");
            if (platUrl == null || string.IsNullOrEmpty(user))
            {
                return false;
            }
            string answer = Get("LgCsLogin/Login?user=" + Uri.EscapeDataString(user) + "&module=" + Uri.EscapeDataString(moduleId));
            if (answer == null)
            {
                return false;
            }
            JObject info = JObject.Parse(answer);
            UserID = (string)info["UserID"];
            UserName = (string)info["UserName"];
            UserType = (int)info["UserType"];
            PhotoPath = (string)info["PhotoPath"];
            Token = (string)info["Token"];
            return true;
        }

        public bool OnlineUserCheck()
        {
            return Token != null && Get("LgCsLogin/Check?token=" + Uri.EscapeDataString(Token)) == "true";
        }

        public bool ReLogin()
        {
            string slogan = "";
            return DoLogin(ref slogan);
        }

        public void Logout()
        {
            if (Token != null)
            {
                Get("LgCsLogin/Logout?token=" + Uri.EscapeDataString(Token));
            }
            UserID = UserName = PhotoPath = Token = null;
            UserType = 0;
        }

        // the answer's body, or null when the server can't be reached or refuses
        private string Get(string pathAndQuery)
        {
            try
            {
                using (WebResponse response = WebRequest.Create(platUrl + pathAndQuery).GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException)
            {
                return null;
            }
        }
    }
}
