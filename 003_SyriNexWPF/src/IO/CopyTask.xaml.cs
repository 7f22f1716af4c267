/*
 * Wraps a SimpleCopyTask in a control that shows its progress. Start checks the paths, keeps the
 * destination from index 1 and hands the whole array to the task. The task's events are handled
 * through the control's Dispatcher, so the labels, progress bar and tooltip are touched through
 * the UI thread whichever thread raises the events. The control's own CopyTaskBegins and
 * CopyTaskFinished events are raised the same way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SyriNex.Core;
using System.IO;

namespace SyriNex.WPF.IO
{
    /// <summary>
    /// Interaktionslogik für CopyTask.xaml
    /// </summary>
    public partial class CopyTask : UserControl
    {
        private SyriNex.Core.Tasks.CopyTask m_xCopyTask;
        public event EventHandler CopyTaskBegins = (d, e) => { };
        public event EventHandler CopyTaskFinished = (d, e) => { };
        /// <summary>
        /// Set in Start and read by the source-path handler, so Start must run before that event
        /// fires.
        /// </summary>
        private DirectoryInfo m_xDestinationDirInfo;
        private string m_sDestinationPath;

        public CopyTask()
        {
            InitializeComponent();
            m_xCopyTask = new SyriNex.Core.Tasks.SimpleCopyTask();
            m_xCopyTask.ProgressChanged += CopyTask_ProgressChanged;
            m_xCopyTask.TaskBegins += CopyTask_TaskBegins;
            m_xCopyTask.TaskFinished += CopyTask_TaskFinished;
            m_xCopyTask.CurrentSourcePathChanged += CopyTask_CurrentSourcePathChanged;
        }

        private void CopyTask_CurrentSourcePathChanged(object sender, string sPath)
        {
            ProgressEntry.Dispatcher.Invoke(() =>
            {
                string sName;
                string sFullName;
                // GetAttributes works for both files and directories; the Directory flag decides
                // which Info type supplies the short and full names.
                FileAttributes eAttributes = File.GetAttributes(sPath);
                if (eAttributes.HasFlag(FileAttributes.Directory))
                {
                    DirectoryInfo xDirInfo = new DirectoryInfo(sPath);
                    sName = xDirInfo.Name;
                    sFullName = xDirInfo.FullName;
                }
                else
                {
                    FileInfo xFileInfo = new FileInfo(sPath);
                    sName = xFileInfo.Name;
                    sFullName = xFileInfo.FullName;
                }
                ProgressEntry.TaskInfoText = $"Copy {sName} to {m_xDestinationDirInfo.Name}";
                ProgressEntry.ToolTip = $"Copy {sFullName} to {m_xDestinationDirInfo.FullName}";
            });
        }

        public void Start(object[] axPaths)
        {
            // Index 1 is read as the destination below, so fewer than two entries cannot form a
            // copy.
            if (axPaths.Count() < 2)
                throw new ArgumentOutOfRangeException("There needs to be at least 1 source file/directory and a destination path.");
            // Non-string entries pass this check as long as they are not null.
            if (axPaths.Any(x => x == null || (x is string && string.IsNullOrWhiteSpace((string)x))))
                throw new ArgumentNullException("None of the given paths can be null or empty.");
            m_sDestinationPath = (string)axPaths[1];
            m_xDestinationDirInfo = new DirectoryInfo(m_sDestinationPath);
            m_xCopyTask.Start(axPaths);
        }

        private void CopyTask_TaskBegins(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => CopyTaskBegins(this, e));
        }

        /// <summary>
        /// Runs synchronously on the UI thread, so the bar is set to full and the tooltip is
        /// disabled before subscribers to CopyTaskFinished run.
        /// </summary>
        private void CopyTask_TaskFinished(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                SpeedLabel.Content = "Finished/Start";
                ProgressEntry.Value = ProgressEntry.Maximum;
                ProgressEntry.ToolTip = "";
                ToolTipService.SetIsEnabled(ProgressEntry, false);
                CopyTaskFinished(this, e);
            });
        }

        private void CopyTask_ProgressChanged(object sender, object[] axValues)
        {
            // BeginInvoke queues the update without waiting, unlike the other handlers, which wait
            // for the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // axValues[0] is divided by the report interval in seconds. For example, 5 with a
                // ReportRate of 500 gives 5 / 0.5 = 10 mb/s.
                SpeedLabel.Content = $"{((decimal)axValues[0] / (m_xCopyTask.ReportRate / (decimal)1000)) :F} mb/s";
                TotalLabel.Content = $"{(((decimal)axValues[1]).ToString("F3", System.Globalization.CultureInfo.InvariantCulture)) } mb written";
                // Progress divided by Max gives a completion ratio, not a count.
                ProgressEntry.Value = (double)(m_xCopyTask.Progress / m_xCopyTask.Max);
            }));
        }
    }
}
