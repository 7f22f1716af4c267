/*
 * Browses the local file system inside a WPF control. A drive chosen in the combo box, or a
 * directory that is double-clicked, goes through SetPath, which records the previous path, adds a
 * breadcrumb label and calls _GetIO to rebuild the rows of IOControl entries. Clicks on rows feed
 * ChangeSelection, which keeps m_lsSelectedPaths and the row borders in step. Ctrl+C puts that
 * list on the clipboard, and Ctrl+V hands the clipboard's file list to a CopyTask shown in the
 * side task panel. The back mouse button pops m_lsPreviousPath and removes the last child of
 * URIPanel, so the two grow together in SetPath and shrink together there.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

using System.Linq;
using System.Windows.Interop;


namespace SyriNex.WPF
{
	/// <summary>
	/// Interaction logic for FileExplorer.xaml
	/// </summary>
	public partial class FileExplorer : UserControl
	{
		public string Path => m_sPath;

		bool _IsExpanded { get; set; } = false;
		public bool IsExpanded 
		{ 
			get
			{
				return _IsExpanded;
			} 
			set 
			{
				_IsExpanded = value;
				ChangeExpansion(_IsExpanded);
			}
		}

		/// <summary>
		/// Current directory; it stays null until the first SetPath call.
		/// </summary>
		string m_sPath = null;
		/// <summary>
		/// Stack of directories left by SetPath; the back button in FileExplorer_MouseUp takes
		/// entries from its end.
		/// </summary>
		List<string> m_lsPreviousPath = new();
		/// <summary>
		/// Full paths of the highlighted rows; cleared whenever the path changes or the list is
		/// rebuilt, so it names rows of the current listing.
		/// </summary>
		List<string> m_lsSelectedPaths = new();

		public FileExplorer()
		{
			InitializeComponent();

			foreach(DriveInfo xDrive in DriveInfo.GetDrives())
			{
				DrivesCombobox.Items.Add(xDrive.Name);
			}
		}

		/// <summary>
		/// Sets the current path
		/// </summary>
		/// <param name="Path"></param>
		public void SetPath(string Path)
		{
			// The outgoing path is pushed only if one was set, so the first call leaves the
			// history empty and its breadcrumb gets no "> " prefix.
			if (!string.IsNullOrWhiteSpace(m_sPath))
			{
				m_lsPreviousPath.Add(m_sPath);
			}
			m_lsSelectedPaths.Clear();
			m_sPath = Path;

			var xChildren = URIPanel.Children;
			// DirectoryInfo.Name gives the last segment, e.g. "C:\Users\Docs\" gives "Docs"; for a
			// drive root such as "C:\" it gives the root itself.
			Label xLabel = new() { Content = (m_lsPreviousPath.Count > 0 ? "> " : "") + new DirectoryInfo(m_sPath).Name };
			xLabel.Style = (Style)FindResource("HoverLabel");
			xChildren.Add(xLabel);

			_GetIO();
		}
		public void SetRules(ExplorerRules Rules)
		{

		}

		/// <summary>
		/// Updates the current IO
		/// </summary>
		private void _GetIO()
		{
			// Clearing before the directory read means a failed read leaves an empty list rather
			// than the previous directory's rows.
			IOStackPanel.Children.Clear();
			m_lsSelectedPaths.Clear();
			BodyScrollViewer.ScrollToTop();

			string[] xDirectories;
			IEnumerable<string> xFiles;
			try
			{
				// Both reads sit in one try, so an access or I/O failure on either shows the
				// message box and abandons the refresh; other exception types are not caught here.
				xDirectories = Directory.GetDirectories(m_sPath);
				xFiles = Directory.GetFiles(m_sPath);
			}
			catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
			{
				CryMessagebox.Create(ex.Message);
				return;
			}


			// Directories are listed before files, and each group is ordered by CustomSort.
			List<string> lxDirs = xDirectories.CustomSort().ToList();
			xFiles = xFiles.CustomSort().ToList();

			foreach(string sPath in lxDirs)
			{
				// A trailing backslash is appended to directory paths, so those are the values
				// that reach SetPath, the selection list and the clipboard.
				IOControl xIO = new(sPath + "\\");
				xIO.MouseLeftButtonUp += DirIOControl_MouseLeftButtonUp;
				xIO.MouseDoubleClick += DirIOControl_MouseDoubleClick;

				IOStackPanel.Children.Add(xIO);
			}

			foreach(string sPath in xFiles)
			{
				IOControl xIO = new IOControl(sPath, true);
				xIO.MouseLeftButtonUp += FileIOControl_MouseLeftButtonUp;
				xIO.MouseDoubleClick += FileIOControl_MouseDoubleClick;
				// The shell's associated icon is read through System.Drawing and converted from
				// its handle into a WPF BitmapSource; the using block disposes the Icon after the
				// conversion.
				using (System.Drawing.Icon xIcon = System.Drawing.Icon.ExtractAssociatedIcon(sPath))
				{
					xIO.Icon.Source = Imaging.CreateBitmapSourceFromHIcon(xIcon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				}

				IOStackPanel.Children.Add(xIO);
			}
		}

		/// <summary>
		/// Changes status of io to either selected or not selected
		/// </summary>
		/// <param name="xIOControl"></param>
		/// <param name="bOverWrite"></param>
		private void ChangeSelection(IOControl xIOControl, bool bOverWrite = false)
		{
			void Select(IOControl xCtrl, bool bSelect)
			{
				if (bSelect)
				{
					xCtrl.MainBorder.BorderBrush = Brushes.SteelBlue;
					return;
				}
				xCtrl.MainBorder.BorderBrush = Brushes.Transparent;
			}

			// With bOverWrite, every row is unhighlighted and the list emptied first, so the later
			// Contains check fails and the clicked row ends up selected; without it the click
			// toggles. Example: with rows A and B selected, a Ctrl-click on B leaves only A, while
			// a plain click on B leaves only B.
			if (bOverWrite)
			{
				m_lsSelectedPaths.Clear();
				foreach (Control xCtrl in IOStackPanel.Children)
				{
					if (xCtrl is IOControl xIO)
					{
						Select(xIO, false);
					}
				}
			}

			if (m_lsSelectedPaths.Contains(xIOControl.Path))
			{
				m_lsSelectedPaths.Remove(xIOControl.Path);
				Select(xIOControl, false);
				return;
			}

			m_lsSelectedPaths.Add(xIOControl.Path);
			Select(xIOControl, true);
		}

		/// <summary>
		/// Change Expansion of taskbar
		/// </summary>
		/// <param name="bExpand"></param>
		private void ChangeExpansion(bool bExpand)
		{
			// Expanded: the task panel opens to at least 250 pixels, the menu icon swaps, and the
			// ellipse marker at child 1 is hidden. This expects MenuButton.Child to be a Grid
			// whose first child is an Image and second an Ellipse; any other layout makes the
			// casts throw.
			if (bExpand)
			{
				TaskStackPanel.Visibility = Visibility.Visible;
				TaskStackPanel.MaxWidth = Double.PositiveInfinity;
				TaskStackPanel.MinWidth = 250;
				((Image)((Grid)MenuButton.Child).Children[0]).Source = new BitmapImage(new Uri("/SyriNex.WPF;component/Images/Menu_Icon_32_32_32.png", UriKind.Relative));
				((Ellipse)((Grid)MenuButton.Child).Children[1]).Visibility = Visibility.Collapsed;

				return;
			}
			// Collapsing pins both widths at zero; the ellipse is left as it was, so a marker set
			// by AddTaskToUI stays visible.
			TaskStackPanel.Visibility = Visibility.Collapsed;
			TaskStackPanel.MinWidth = 0;
			TaskStackPanel.MaxWidth = 0;

			((Image)((Grid)MenuButton.Child).Children[0]).Source = new BitmapImage(new Uri("/SyriNex.WPF;component/Images/DoubleArrowLeft_32_32_32.png", UriKind.Relative));
		}

		/// <summary>
		/// Adds task to UI
		/// </summary>
		/// <param name="xCtrl"></param>
		private void AddTaskToUI(Control xCtrl)
		{
			TaskStackPanel.Children.Add(xCtrl);
			// While the panel is collapsed, the ellipse is shown as a marker that a task was added
			// out of sight; ChangeExpansion hides it on the next expand.
			if (!IsExpanded)
			{
				((Ellipse)((Grid)MenuButton.Child).Children[1]).Visibility = Visibility.Visible;
			}
		}

		#region Events
		private void MenuButton_ButtonClicked(object sender, EventArgs e)
		{
			IsExpanded = !IsExpanded;
		}

		#region FileInformation
		private void FileIOControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The first attempt opens the file through the shell with its associated program. An
			// IOException is reported directly; any other failure retries with the "openas" verb,
			// and a failure of that retry is reported too. The outer catch reports the full
			// exception text for anything thrown by the handlers themselves.
			try
			{
				try
				{
					Process.Start(new ProcessStartInfo(((IOControl)sender).Path) { UseShellExecute = true });
				}
				catch (IOException ex)
				{
					CryMessagebox.Create(ex.Message);
				}
				catch
				{
					try
					{
						Process xPro = new ();
						xPro.StartInfo = new ProcessStartInfo { WindowStyle = ProcessWindowStyle.Normal, FileName = ((IOControl)sender).Path, Verb = "openas", UseShellExecute = true,  };
						xPro.Start();
					}
					catch (Exception eX)
					{
						CryMessagebox.Create(eX.Message);
					}
				}
			}
			catch(Exception eX)
			{
				CryMessagebox.Create(eX.ToString());
			}
		}
		private void DirIOControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			SetPath(((IOControl)sender).Path);
		}

		private void DirIOControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Only the left Ctrl key adds to the selection; a plain click replaces it.
			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{

				ChangeSelection((IOControl)sender);
				return;
			}
			ChangeSelection((IOControl)sender, true);
		}
		private void FileIOControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				ChangeSelection((IOControl)sender);
				return;
			}
			ChangeSelection((IOControl)sender, true);
		}
		#endregion
		#region MouseInput
		private void FileExplorer_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if(e.ChangedButton == MouseButton.XButton1 && m_lsPreviousPath.Count > 0)
			{
				// Going back restores m_sPath directly instead of calling SetPath, so the path
				// being left is not pushed onto the history again.
				URIPanel.Children.RemoveAt(URIPanel.Children.Count - 1);
				m_sPath = m_lsPreviousPath.Last();
				m_lsPreviousPath.RemoveAt(m_lsPreviousPath.Count - 1);
				_GetIO();
			}
		}
		#endregion
		#region Keyboard Utility
		private void FileExplorer_KeyDown(object sender, KeyEventArgs e)
		{
			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				// Ctrl
				if (e.Key == Key.V)
				{ // > Paste

					// The clipboard's file list is flattened into one semicolon-separated string
					// and passed to CopyTask.Start, together with the current directory, as an
					// object array in that order.
					StringCollection xStr = Clipboard.GetFileDropList();
					if (xStr.Count == 0)
					{
						return;
					}

					string[] xArr = new string[xStr.Count];
					xStr.CopyTo(xArr, 0);

					string sVal = String.Join(";", xArr);

					SyriNex.WPF.IO.CopyTask xTask = new SyriNex.WPF.IO.CopyTask();
					xTask.CopyTaskBegins += CopyTask_CopyTaskBegins;
					xTask.CopyTaskFinished += CopyTask_CopyTaskFinished;
					AddTaskToUI(xTask);
					xTask.Start(new object[] { sVal, m_sPath });
					return;
				}
				if(e.Key == Key.C)
				{ // > Copy
					// Selected paths go to the clipboard as a file drop list, the same format
					// Ctrl+V reads back; directory entries keep their trailing backslash.
					StringCollection xStr = new StringCollection();
					foreach(string sPath in m_lsSelectedPaths)
					{
						xStr.Add(sPath);
					}
					if (xStr.Count == 0)
					{
						return;
					}
					Clipboard.SetFileDropList(xStr);

					Notifiy.ShowNotification("Copied to clipboard");
					return;
				}
			}
			else if(e.Key == Key.F5)
			{
				// F5 re-reads the current directory, which also drops the selection.
				_GetIO();
			}
		}
		private void CopyTask_CopyTaskBegins(object sender, EventArgs e)
		{
			Notifiy.ShowNotification("Started copy");

		}
		private void CopyTask_CopyTaskFinished(object sender, EventArgs e)
		{
			// Handlers are detached once the copy finishes, so the finished task no longer holds
			// references to this control through them.
			Notifiy.ShowNotification("Finished copy");

			((SyriNex.WPF.IO.CopyTask)sender).CopyTaskBegins -= CopyTask_CopyTaskBegins;
			((SyriNex.WPF.IO.CopyTask)sender).CopyTaskFinished -= CopyTask_CopyTaskFinished;
		}
		#endregion
		#region UI
		private void DrivesCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Choosing a drive goes through SetPath, so the directory shown before is pushed to
			// the history and a new breadcrumb is added.
			this.SetPath(DrivesCombobox.SelectedItem.ToString());
		}
		#endregion
		#endregion
	}
}
