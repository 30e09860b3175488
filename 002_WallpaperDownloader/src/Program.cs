/*
 * Starts the application so that only one copy runs, using a named mutex as the marker. Main calls
 * CreateMutexs first. If the mutex already exists, Main looks for another process with the same
 * name, brings that process's window to the front and exits without showing any window of its own.
 * Only the process that created the mutex loads the settings and runs the main form.
 * ReleaseMutexes gives up the mutex and only traces any error.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;
using System.Security.Principal;
using WallpaperDownloader.Properties;

namespace WallpaperDownloader
{
    static class Program
    {
        public static Mutex _mutexSingleInstance = null;
        public static bool _fOtherAccountRunning = false;

        /// <summary>
        /// Returns true only when this call created the named mutex; if the mutex already exists,
        /// it returns false. The static field keeps the handle open for the life of the process,
        /// and that open handle is what later copies detect.
        /// </summary>
        public static bool CreateMutexs()
        {
            bool fRet = false;
            try
            {
                _mutexSingleInstance = Mutex.OpenExisting("WallpaperDownloaderMutex");

            }
            catch (WaitHandleCannotBeOpenedException ex)
            {
                Trace.WriteLine(ex.Message);
                _mutexSingleInstance = null;
            }

            if (_mutexSingleInstance == null)
            {
                try
                {
                    _mutexSingleInstance = new Mutex(false, "WallpaperDownloaderMutex");
                    fRet = true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex.Message);
                }
            }

            return fRet;
        }


        /// <summary>
        /// Returns another process with the same name as this one, or null. GetProcessesByName
        /// already matches by name; the lower-case comparison repeats that check without regard to
        /// case.
        /// </summary>
        public static Process RunningInstance()
        {
            // Get the current process.
            Process currentProcess = Process.GetCurrentProcess();
            string newProcessName = currentProcess.ProcessName;

            // Get all instances of this application that are running.
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            newProcessName = newProcessName.ToLower();
            string runningProcessName;
            // Search for the other instance.
            foreach (Process runningProcess in processes)
            {
                // Ignore the current process.
                if (runningProcess.Id != currentProcess.Id)
                {
                    runningProcessName = runningProcess.ProcessName.ToLower();
                    if (newProcessName.CompareTo(runningProcessName) == 0)
                    {
                        // Return the other instance.
                        return runningProcess;
                    }
                }
            }
            // No other instance was found, return null.
            return null;
        }



        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.ApplicationExit += new EventHandler(OnApplicationExit);

            // When the mutex already exists, this process only brings the earlier copy forward. In
            // both inner branches Main then returns without running a form.
            if (!Program.CreateMutexs())
            {
                Process objPreviousInstance = Program.RunningInstance();
                if (objPreviousInstance != null)
                {
                    objPreviousInstance.Refresh();
                    IntPtr windowHandle = objPreviousInstance.MainWindowHandle;
                    if (windowHandle != IntPtr.Zero)
                    {
                        WindowsAPI.BringWindowToForeground(windowHandle);
                    }
                }
                else
                {
                    return;
                }
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // Settings are loaded before MainForm is created.
                SettingHelper.get().Load();
                MainForm mainForm = new MainForm();
                mainForm.StartPosition = FormStartPosition.CenterScreen;
                mainForm.Visible = false; // Hide form window.
                Application.Run(mainForm);
            }
        }

        public static void OnApplicationExit(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Any exception from ReleaseMutex is only traced, and in that case the field keeps its
        /// handle.
        /// </summary>
        public static void ReleaseMutexes()
        {
            try
            {
                if (_mutexSingleInstance != null)
                {
                    _mutexSingleInstance.ReleaseMutex();
                    _mutexSingleInstance = null;
                }

            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }
    }
}
