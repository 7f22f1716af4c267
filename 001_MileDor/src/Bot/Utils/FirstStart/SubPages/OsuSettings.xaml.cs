/*
 * First-start page where the user sets the osu! Songs folder in OsuDirectoryTextBox. There are
 * three routes. When the page's visibility changes and the box is empty, it searches
 * LocalApplicationData. The text box button opens a folder browser and asks for confirmation if
 * the chosen path lacks "songs". SearchOsuDirectoryButton runs GetOsuDirectory as its background
 * function, which asks ConfigHandler to search and reports the outcome as an int.
 */
using MileDor.Bot.Utils.Config;
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Forms;
using SyriNex.Core;

namespace MileDor.Bot.Utils.FirstStart.SubPages
{
    /// <summary>
    /// Interaktionslogik für OsuSettings.xaml
    /// </summary>
    public partial class OsuSettings : Page
    {
        public OsuSettings()
        {
            InitializeComponent();
            // IsVisibleChanged fires on both show and hide; the handler only acts while the box is
            // empty, so it never overwrites a path already entered.
            IsVisibleChanged += OsuSettings_IsVisibleChanged;
            // GetOsuDirectory touches controls only through Dispatcher.Invoke, so it can run on a
            // thread other than the UI thread.
            SearchOsuDirectoryButton.BackgroundFunc = () => GetOsuDirectory();
        }

        private void OsuSettings_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(OsuDirectoryTextBox.Text))
            {
                string sFolder = _SearchForOsuDirectory();
                if (!string.IsNullOrEmpty(sFolder))
                {
                    OsuDirectoryTextBox.Text = sFolder;
                }
            }
        }

        private string _SearchForOsuDirectory()
        {
            try
            {
                string[] asFolders = Directory.GetDirectories(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData));

                foreach (string sFolder in asFolders)
                {
                    // The folder must end in "osu!" exactly, while "songs" matches in any case.
                    // For example "...\Local\osu!\Songs" is returned. The first match wins, and
                    // null means nothing was found.
                    if (sFolder.EndsWith("osu!"))
                    {
                        string[] asSubFolders = Directory.GetDirectories(sFolder);
                        foreach(string sSubFolder in asSubFolders)
                        {
                            if (sSubFolder.ToLower().EndsWith("songs"))
                            {
                                return sSubFolder;
                            }
                        }
                    }
                }
                return null;
            }
            catch(Exception ex)
            {
                throw new Exception("Something went wrong while searching for the osu directory", ex);
            }
        }

        private void OsuDirectoryTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            try
            {
                FolderBrowserDialog xFolderBrowserDialog = new FolderBrowserDialog();
                if (xFolderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    // Only "songs" and "Songs" skip the prompt, so "D:\osu!\Songs" is accepted
                    // directly and "D:\Music" asks first. An accepted path always gets a trailing
                    // backslash.
                    if (!xFolderBrowserDialog.SelectedPath.Contains("songs") && !xFolderBrowserDialog.SelectedPath.Contains("Songs"))
                    {
                        var mbRes = SyriNex.CryMessagebox.Create("Are you sure this is your 'Songs' folder?\n" + xFolderBrowserDialog.SelectedPath, SyriNex.MessageboxStyle.YesNo);
                        if (mbRes == SyriNex.MessageboxButton.Yes)
                        {
                            OsuDirectoryTextBox.Text = xFolderBrowserDialog.SelectedPath + "\\";
                        }
                        else if (mbRes == SyriNex.MessageboxButton.No)
                        {
                            // Answering No leaves the text box as it was.
                            return;
                        }
                    }
                    else
                    {
                        OsuDirectoryTextBox.Text = xFolderBrowserDialog.SelectedPath + "\\";
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                SyriNex.CryMessagebox.Create("Something went wrong, try again or better restart the bot pls.");
            }
        }

        private void SearchOsuDirectoryButton_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            SearchOsuDirectoryButton.RunTask();
        }

        public int GetOsuDirectory()
        {
            try
            {
                Dispatcher.Invoke(() =>
                {
                    // Detaches the click handler so further clicks do not start another search;
                    // nothing in this class attaches it again.
                    SearchOsuDirectoryButton.PreviewMouseLeftButtonUp -= SearchOsuDirectoryButton_PreviewMouseLeftButtonUp;
                });

                string sOsuDirectory = ConfigHandler.SearchForOsuDirectory();

                if (!string.IsNullOrEmpty(sOsuDirectory))
                {
                    // Normalizes the path so it ends in a backslash, turning "C:\osu!\Songs" into
                    // "C:\osu!\Songs\", the same form the folder browser writes.
                    if (!sOsuDirectory.EndsWith("\\"))
                    {
                        sOsuDirectory += "\\";
                    }
                    Dispatcher.Invoke(() =>
                    {
                        OsuDirectoryTextBox.Text = sOsuDirectory;
                        SearchOsuDirectoryButton.InfoText = "Found folder";
                    });
                    // Returns 1 when a folder was found, 0 when the search came back empty, and -1
                    // when it threw.
                    return 1;
                }
                Dispatcher.Invoke(() => SearchOsuDirectoryButton.InfoText = "Could'nt find it");
                return 0;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                return -1;
            }
        }
    }
}
