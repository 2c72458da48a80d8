/*
 * Lets only one copy of the player run. At startup it checks for a named system mutex; if the
 * mutex already exists or can't be checked, it closes the splash window and shuts down. Otherwise
 * it takes ownership of the mutex, records whether the OS is Windows 7 or later, and opens the
 * main window with an optional file argument. The mutex is released again when the application
 * exits.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace WinPlayWPF
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Held for the whole run only by the first launch; it stays null in a launch that quits,
        /// which Application_Exit relies on.
        /// </summary>
        Mutex mt;
        /// <summary>
        /// Set once at startup, before MainWindow is constructed.
        /// </summary>
        public static bool IsOSWin7OrLater;

        public App()
        {
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool isAlreadyRunning = true;
            try
            {
                Mutex.OpenExisting("muVidPlay");
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // No mutex of this name exists, so this launch becomes the running instance.
                isAlreadyRunning = false;
            }
            catch (Exception)
            {
                // Any other failure to open the mutex, such as denied access, counts as another
                // instance running, so this launch quits too.
                isAlreadyRunning = true;
            }

            //判断是否是第一次创建
            if (isAlreadyRunning == true)
            {
                //已有实例运行，关闭启动画面
                KillSplash();
                App.Current.Shutdown();
            }
            else
            {
                //如果是第一次创建
                //互斥变量
                mt = new Mutex(true, "muVidPlay", out bool isOwner);
                if (!isOwner)
                {
                    // A launch at the same moment created the mutex first: this one does not own it
                    // and quits.
                    mt = null;
                    KillSplash();
                    App.Current.Shutdown();
                    return;
                }
                IsOSWin7OrLater = IsVersionWin7OrLater();
                string strFileName = null;
                // Only exactly one argument is taken as the file to open; with none, or with two
                // or more, the main window gets null.
                if (e.Args.Length == 1)
                {
                    strFileName = e.Args[0];
                }
                MainWindow main = new MainWindow(strFileName);
                main.Show();

            }
        }

        [DllImport("user32.dll", EntryPoint = "FindWindow")]
        private static extern IntPtr FindWindow(string sClassName, string sAppName);

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Finds a window by the class name "HexCalc" and sends it message 0x0401 with both
        /// parameters zero; both quitting paths call this before Shutdown.
        /// </summary>
        public static void KillSplash()
        {
            //根据名称找到splash的窗口指针
            IntPtr mainWindow = FindWindow("HexCalc", null);
            //调用SendMessage函数
            SendMessage(mainWindow, 0x0401, new IntPtr(0), new IntPtr(0));
        }

    private void Application_Exit(object sender, ExitEventArgs e)
    {
      // A launch that quit never took ownership, so only the owning instance calls ReleaseMutex
      // here.
      if (mt != null)
      {
        mt.ReleaseMutex();
      }
    }

    /// <summary>
    /// True from Windows 7 (6.1) on; Vista (6.0) gives false.
    /// </summary>
    public static bool IsVersionWin7OrLater()
    {
      //Win7 6.1
      //Win8 6.2
      return Environment.OSVersion.Platform == PlatformID.Win32NT &&
          (Environment.OSVersion.Version.Major > 6 ||
          (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 0));
    }
  }

}
