/*
 * Shows a preview page inside a frame. ShowUrl points the frame at a URL and puts the file name in
 * the title. When the window starts closing, the frame is navigated to a blank page to drop the
 * loaded content, and after it has closed a garbage collection is forced.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PersonDiskApp
{
    /// <summary>
    /// PreViewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PreViewWindow : Window
    {
        public PreViewWindow()
        {
            InitializeComponent();
            this.Closed += new EventHandler(PreViewWindow_Closed);
            this.Closing += new System.ComponentModel.CancelEventHandler(PreViewWindow_Closing);
        }
        /// <summary>
        /// 关闭预览窗口时清空预览页面缓存
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PreViewWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The frame is replaced with a blank page, which unloads the previewed page before the
            // window goes away.
            this.framePre.Navigate("about:blank");
        }

        private void PreViewWindow_Closed(object sender, EventArgs e)
        {
            GC.Collect();
        }

        /// <summary>
        /// 显示预览页面地址
        /// </summary>
        /// <param name="url">预览地址</param>
        /// <param name="fileName">预览文件名</param>
        public void ShowUrl(string url, string fileName)
        {
            // url must be absolute, since new Uri throws on relative text.
            this.framePre.Source = new Uri(url);
            this.Title = "文件预览：" + fileName;
        }
    }
}
