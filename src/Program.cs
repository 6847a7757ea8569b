/*
 * Starts the disk client as a single-instance WPF application hosted by the Visual Basic
 * application framework. Main hands its arguments to SingleInstanceManager, whose first startup
 * builds and runs SingleInstanceApplication. Any later launch is routed to the running process,
 * which calls Activate to restore its main window. SingleInstanceApplication shows the main
 * window, installs a tray icon with a settings menu, and removes that icon again on exit.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows;

namespace PersonDiskApp
{
    class Program
    {
        /// <summary>
        /// WPF windows need a single-threaded apartment, so the entry thread is marked STA.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            SingleInstanceManager manager = new SingleInstanceManager();
            manager.Run(args);
        }
    }
    /// <summary>
    /// 使用单一进程启动
    /// </summary>
    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        SingleInstanceApplication app;
        public SingleInstanceManager()
        {
            // With this set, a second launch is delivered to OnStartupNextInstance of the running
            // process instead of starting another copy.
            this.IsSingleInstance = true;
        }
        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            app = new SingleInstanceApplication();
            // Run blocks until the WPF application exits; returning false afterwards tells the
            // base class not to continue its own startup.
            app.Run();
            return false;
        }
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            // Brings the running window forward rather than opening a second one.
            app.Activate();
        }
    }
    public class SingleInstanceApplication : Application
    {
        private static System.Windows.Forms.NotifyIcon trayIcon;
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow mainWindow = new MainWindow();
            try
            {
                mainWindow.Show();
            }
            catch { }
            // Clearing any existing icon first means the null guard in AddTrayIcon does not skip
            // creating a fresh one.
            RemoveTrayIcon();
            AddTrayIcon();

            //注册到右键快捷方式
            try
            {
                string shortCutFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.NetworkShortcuts);
                string pathExe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
                string desc = "一体化智慧校园-个人网盘";
                PublicClass.CreateShortcut(shortCutFolder, "个人网盘", pathExe, desc, null);
            }
            catch { }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The tray icon is hidden and disposed before shutdown so it does not stay in the
            // notification area.
            RemoveTrayIcon();
            base.OnExit(e);
            System.GC.Collect();
            System.GC.WaitForFullGCComplete();
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.Windows.Forms.Application.DoEvents();
        }
        /// <summary>
        /// 激活当前进程
        /// </summary>
        public void Activate()
        {
            try
            {
                // MainWindow is the first window the application created; showing it in the
                // taskbar and setting Normal restores it when hidden or minimized.
                MainWindow.Show();
                MainWindow.ShowInTaskbar = true;
                MainWindow.WindowState = WindowState.Normal;
                MainWindow.Activate();
            }
            catch { }
        }
        private void AddTrayIcon()
        {
            if (trayIcon != null)
                return;
            trayIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = new System.Drawing.Icon(string.Format("{0}\\Images\\notifyIcon.ico", System.Windows.Forms.Application.StartupPath)),
                Text = "个人网盘"
            };
            trayIcon.Visible = true;
            trayIcon.Click += trayIcon_Click;
            System.Windows.Forms.ContextMenu cm = new System.Windows.Forms.ContextMenu();
            System.Windows.Forms.MenuItem item = new System.Windows.Forms.MenuItem();
            item.Text = "设置";
            item.Click += (s, e) =>
            {
                // isSetting keeps a second settings window from opening; boolIsInit is cleared
                // before the window is built.
                if (!PublicClass.isSetting)
                {
                    PublicClass.boolIsInit = false;
                    SettingWindow sw = new SettingWindow();
                    sw.Show();
                }
            };
            cm.MenuItems.Add(item);
            trayIcon.ContextMenu = cm;
        }

        private void trayIcon_Click(object sender, EventArgs e)
        {
            // The event arguments are cast to mouse arguments so only a left click restores the
            // window, and only while PublicClass.userInfo is set.
            if (((System.Windows.Forms.MouseEventArgs)e).Button == System.Windows.Forms.MouseButtons.Left)
            {//鼠标左键事件
                if (PublicClass.userInfo != null)
                {
                    MainWindow.Show();
                    MainWindow.ShowInTaskbar = true;
                    MainWindow.WindowState = WindowState.Normal;
                }
            }
        }
        private void RemoveTrayIcon()
        {
            if (trayIcon != null)
            {
                trayIcon.Visible = false;
                trayIcon.Dispose();
                trayIcon = null;
            }
        }
    }
}
