using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Autodesk.DataManagement.Addin.Framework.Currency;

namespace Autodesk.DataManagement.Addin.Framework.Utilities
{
    /// <summary>
    /// Runs a piece of work in steps; there is no window to cancel from.
    /// </summary>
    public class ProgressControl
    {
        private int _step;

        public int TotalSteps { get; set; }
        public int StartPercent { get; set; }
        public int EndPercent { get; set; }

        /// <summary>
        /// Percent done of the current step range.
        /// </summary>
        public int Percent { get; private set; }

        /// <summary>
        /// Runs the work with this control and the argument.
        /// </summary>
        /// <returns>The result that the work sets.</returns>
        public object Start(string title, DoWorkEventHandler work, object argument = null)
        {
            // The work gets a tuple as e.Argument, with this control as Item1 and the caller's
            // argument as Item2, not the argument alone.
            DoWorkEventArgs e = new DoWorkEventArgs(Tuple.Create(this, argument));
            // Runs synchronously on the calling thread. The result is whatever the work put in
            // e.Result.
            work(this, e);
            return e.Result;
        }

        /// <summary>
        /// Moves to the next step.
        /// </summary>
        /// <returns>false when cancelled.</returns>
        public bool Step(string title, string text1, string text2, string text3)
        {
            _step++;
            // Steps past TotalSteps stay at EndPercent, and TotalSteps 0 divides by 1. For
            // example, range 0–40 with 4 steps gives 40*3/4 = 30 at step 3.
            Percent = StartPercent + (EndPercent - StartPercent) * Math.Min(_step, TotalSteps) / Math.Max(TotalSteps, 1);
            // Always true, so callers never see a cancel.
            return true;
        }

        public void StepToEnd()
        {
            _step = TotalSteps;
            Percent = EndPercent;
        }
    }

    public static class FileManager
    {
        public static void Delete(string path)
        {
            System.IO.File.Delete(path);
        }

        public static void Delete(IFile file)
        {
            Delete(file.FullPathName);
        }

        public static void Copy(IFile source, IFile destination)
        {
            // Overwrites an existing destination file.
            System.IO.File.Copy(source.FullPathName, destination.FullPathName, true);
        }

        public static string GetNormalizedPath(string path)
        {
            return Path.GetFullPath(path);
        }
    }

    public static class Application
    {
        /// <summary>
        /// Whether the process shows a main window.
        /// </summary>
        public static bool HasMainWindow
        {
            get
            {
                // The handle is zero when the process has no main window, so this is false.
                return Process.GetCurrentProcess().MainWindowHandle != IntPtr.Zero;
            }
        }
    }
}
