using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;

namespace PersonDiskApp
{
    #region 设置

    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// The whole text of this file is the last saved address, always ending in one slash, so
        /// btnSure_Click can compare it with an exact string match.
        /// </summary>
        string iniFilePath = PublicClass.xmlStorePath + "//Setting.ini";

        /// <summary>
        /// One timer shared by the handlers: btnSure_Click starts it, btnTimer_Tick stops it first
        /// thing, and close/cancel stop it so a pending save can't run after the window is
        /// dismissed.
        /// </summary>
        DispatcherTimer btnTimer = new DispatcherTimer();
        public SettingWindow()
        {
            InitializeComponent();
        }

        //窗体移动
        private void Border_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            //关闭
            try
            {
                btnTimer.Stop();
            }
            catch
            {
            }
            // Cleared before closing so the rest of the app no longer sees the settings window as
            // open.
            PublicClass.isSetting = false;
            Close();
        }

        //确定按钮点击事件
        private void btnSure_Click(object sender, RoutedEventArgs e)
        {
            string strAddr = tbAddr.Text.Trim();
            //地址验证
            if (string.IsNullOrEmpty(strAddr))
            {
                txtWelcome.Text = "服务器地址不能为空，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                tbAddr.Focus();
                return;
            }

            //设置成功跳转首页，否则提示错误
            try
            {
                //地址修正
                strAddr = strAddr.TrimEnd('/') + "/";
                if (File.Exists(iniFilePath) && strAddr == File.ReadAllText(iniFilePath))
                {
                    //如果与上次输入地址相同
                    PublicClass.isSetting = false;
                    this.Close();
                    return;
                }
                //设置地址无误
                //页面控件暂时不可用
                btnSure.IsEnabled = false;
                tbAddr.IsEnabled = false;
                txtWelcome.Text = "请稍候，正在初始化数据...";
                txtWelcome.Visibility = Visibility.Visible;
                // Removing before adding keeps exactly one subscription. Without it, every retry
                // after a failed tick would add another handler.
                btnTimer.Tick -= btnTimer_Tick;
                btnTimer.Tick += btnTimer_Tick;
                // TimeSpan(long) counts 100-nanosecond ticks, so this is 0.5 ms. The save runs in
                // a later dispatcher pass, after this handler has returned and the disabled
                // controls and wait message have been applied.
                btnTimer.Interval = new TimeSpan(5000);
                btnTimer.Start();
            }
            catch
            {
                txtWelcome.Text = "服务器地址设置不正确，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                tbAddr.Focus();
            }
        }

        private void btnTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the save runs only once per click.
            btnTimer.Stop();
            //设置地址无误
            try
            {
                //地址修正
                string strAddr = tbAddr.Text.Trim().TrimEnd('/') + "/";
                // Applied before the file is written. If it throws, the catch re-enables input and
                // Setting.ini keeps the old address.
                PublicClass.SetServerAddr(strAddr);
                if (File.Exists(iniFilePath))
                {
                    // Deleting first means AppendAllText leaves only the new address in the file,
                    // which the exact compare in btnSure_Click relies on.
                    File.Delete(iniFilePath);
                }
                File.AppendAllText(iniFilePath, strAddr);
                //不进入设置页面，直接进入主页面
                PublicClass.boolIsInit = false;
                PublicClass.isSetting = false;
                // Hidden before MainWindow is created, and closed only after it is shown.
                this.Hide();
                MainWindow mw = new MainWindow();
                mw.Show();
                this.Close();
            }
            catch
            {
                txtWelcome.Text = "服务器地址设置不正确，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                tbAddr.Focus();
                tbAddr.IsEnabled = true;
                btnSure.IsEnabled = true;
            }
        }

        //取消按钮点击事件
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            //关闭
            try
            {
                btnTimer.Stop();
            }
            catch
            {
            }
            PublicClass.isSetting = false;
            this.Close();
        }

        //窗体加载事件
        private void Setting_Loaded(object sender, RoutedEventArgs e)
        {
            //首先获取本地保存的服务器地址，默认为http://
            try
            {
                string strAddr = "";
                if (File.Exists(iniFilePath))
                {
                    strAddr = File.ReadAllText(iniFilePath);
                }
                // A missing or empty file both count as a first run.
                if (string.IsNullOrEmpty(strAddr))
                {
                    //没有访问过基础平台
                    txtWelcome.Text = "^_^ 欢迎使用个人网盘，请先设置基础平台服务器地址。";
                    txtWelcome.Visibility = Visibility.Visible;
                }
                else
                {
                    // When boolIsInit is true, the visibility set in XAML is left unchanged.
                    if (PublicClass.boolIsInit == false)
                        txtWelcome.Visibility = Visibility.Hidden;
                }
                tbAddr.Text = string.IsNullOrEmpty(strAddr) ? "http://" : strAddr;
                PublicClass.isSetting = true;
            }
            catch
            {
                // Any failure reading the file closes the window; isSetting is not changed on this
                // path.
                this.Close();
            }
        }

        //地址输入框输入事件
        private void tbAddr_KeyUp(object sender, KeyEventArgs e)
        {
            // Runs on every key release. A blank box shows the empty-address message right away,
            // before confirm is pressed.
            if (string.IsNullOrEmpty(tbAddr.Text.Trim()))
            {
                txtWelcome.Text = "服务器地址不能为空，请重新输入！";
                txtWelcome.Visibility = Visibility.Visible;
                return;
            }
            if (PublicClass.boolIsInit == false)
            {
                if (txtWelcome.Visibility == Visibility.Visible)
                {
                    txtWelcome.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // While boolIsInit is true, any error text is replaced again by the welcome
                // message once the box is non-blank.
                if (txtWelcome.Text != "^_^ 欢迎使用个人网盘，请先设置基础平台服务器地址。")
                {
                    txtWelcome.Text = "^_^ 欢迎使用个人网盘，请先设置基础平台服务器地址。";
                    txtWelcome.Visibility = Visibility.Visible;
                }
            }
        }
    }

    #endregion
}
