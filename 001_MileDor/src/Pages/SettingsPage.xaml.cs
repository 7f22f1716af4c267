/*
 * Backs a settings page that shows the shared configuration in
 * `Globals.m_xConfigHandler.m_xConfig` and writes the user's changes back to it. Most handlers
 * copy one control's value into one config field and then call SaveSettings. SaveSettings persists
 * the config and shows a save note, which a 5-second DispatcherTimer hides again. Some handlers
 * also raise this page's events so other parts can react to new cooldowns or media player changes.
 * The page can also read the MsnIntegration flag from the game's per-user cfg file, search for the
 * songs folder on a background function, and launch the updater, which ends this process. Every
 * handler catches its own exceptions, logs them and adds them to the exception manager, then
 * either shows a generic message box, rethrows or returns an error code.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using static MileDor.Bot.Utils.EventHandler;
using SyriNex;
using SyriNex.WPF;
using static MileDor.Bot.Utils.Config.ConfigHandler;

namespace MileDor.Pages
{
    /// <summary>
    /// Interaction logic for settingspage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {
        /// <summary>
        /// Not assigned in this class, so the owner sets it. The three songs/media directory
        /// handlers write their "New directory set" entries through it after saving.
        /// </summary>
        internal CryLog _m_xLog;

        /// <summary>
        /// Raised by the four cooldown handlers with the command text (for example "!np") and the
        /// new cooldown in seconds. They call Invoke directly rather than ?.Invoke, so a subscriber
        /// has to be attached before any cooldown is saved. Otherwise the call throws and the
        /// handler's catch shows "Something went wrong".
        /// </summary>
        internal event StringInt eCommandCDUpdate;
        /// <summary>
        /// Raised with the new value of m_bMediaPlayer as soon as the media player box is clicked,
        /// before the settings are saved.
        /// </summary>
        internal event BoolEvent eMediaPlayerStateChanged;
        /// <summary>
        /// Raised after a new media directory is saved, but only while m_bMediaPlayer is true.
        /// </summary>
        internal event EmptyEvent eMediaPlayerSourceChanged;

        /** Timer for saving-note alpha **/
        private readonly System.Windows.Threading.DispatcherTimer _m_xVisibilityTimer = new()
        {
            Interval = TimeSpan.FromSeconds(value: 5), IsEnabled = false
        };
       
        /// <summary>
        /// public constructor
        /// </summary>
        public SettingsPage()
        {
            // A failure here would leave a page with missing hookups, so the catch rethrows
            // instead of only showing a message.
            try
            {
                // Must run first. It creates the named controls that every later line in the
                // constructor touches.
                InitializeComponent();
                
                // The tick handler hides the save note and stops the timer, so each start of the
                // timer produces one hide.
                _m_xVisibilityTimer.Tick += _m_xVisibilityTimer_Tick;
                
                // These strings have to match the EUpdaterBranch member names exactly.
                // UpdateBranchCombobox_SelectionChanged turns the selected item back into the enum
                // with Enum.TryParse and rejects anything that does not parse.
                UpdateBranchCombobox.ItemsSource = new[]
                {
                    "STABLE",
                    "CUTTING_EDGE"
                };
                
                // The status button runs this function through RunTask and gets back 1
                // (MsnIntegration on), 0 (off) or -1 (settings not found). Passing false means the
                // "could not find" message boxes are shown to the user.
                MSNStatusButton.BackgroundFunc = () => _CheckMSNStatus(bSuppressMessages: false);
                // GetOsuDirectory does all its control access through Dispatcher.Invoke, so the
                // button can run it off the UI thread. It returns the same 1/0/-1 style code as
                // the status check.
                SearchOsuDirectoryButton.BackgroundFunc = GetOsuDirectory;
            }
            catch (Exception e)
            {
                // Only the message text reaches the caller in the rethrown exception. The full
                // trace survives only in this log entry and in the exception manager record.
                Globals.m_xLogHandler.LogError(sData: e.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: e);
                throw new Exception(message: e.Message);
            }
        }

        /// <summary>
        /// Shows the save note and restarts the 5-second hide countdown. A non-null sInfo adds a
        /// second line with details, such as the new path. Null hides that extra line.
        /// </summary>
        private void _ShowNotification(string sInfo = null)
        {
            try
            {
                // Only null hides the optional line. An empty string still makes the border
                // visible, just with no text in it.
                if (sInfo != null)
                {
                    SaveNotificationOptionalText.Text = sInfo;
                    SaveNotificationOptionalBorder.Visibility = Visibility.Visible;
                }
                else
                {
                    // Clears any detail text left from an earlier save, so a plain save never
                    // shows a stale path or message.
                    SaveNotificationOptionalText.Text = "";
                    SaveNotificationOptionalBorder.Visibility = Visibility.Collapsed;
                }
                
                SaveNotification.Visibility = Visibility.Visible;
                // Stopping before starting makes a second save restart the full interval. For
                // example, saves at 0 s and 3 s keep the note visible until about 8 s, not 5 s.
                if (_m_xVisibilityTimer.IsEnabled) _m_xVisibilityTimer.Stop();
                _m_xVisibilityTimer.Start();
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(sData: e.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: e);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Common tail of nearly every handler: persist the whole config, then show the note. If
        /// SaveSettings on the handler throws, the note is skipped and a message box appears
        /// instead.
        /// </summary>
        private void SaveSettings(string sInfo = null)
        {
            try
            {
                Globals.m_xConfigHandler.SaveSettings();
                _ShowNotification(sInfo: sInfo);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(sData: e.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: e);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Sets the checkboxes
        /// </summary>
        internal void SetCheckBoxes()
        {
            // Called from outside the page to load config values into the check boxes. It also
            // syncs the exception manager's collection flag.
            try
            {
                // The method may be called from a non-UI thread. In that case it re-runs itself
                // synchronously on the page's dispatcher and returns, so every control assignment
                // below happens on the UI thread.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(method: SetCheckBoxes);
                    return;
                }
                
                // Each line maps one config boolean onto one box: true becomes Checked and false
                // becomes Unchecked. The click handlers below do the reverse mapping.
                NpCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bNp ? CheckState.Checked : CheckState.Unchecked;
                NpMSNCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bNpMSN ? CheckState.Checked : CheckState.Unchecked;
                NpAutopostCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bNpAutoPost ? CheckState.Checked : CheckState.Unchecked;
                NewOsuWebsiteCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bNewOsuWebsite ? CheckState.Checked : CheckState.Unchecked;
                QuoteCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bQuote ? CheckState.Checked : CheckState.Unchecked;
                NpHPCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bPostHP ? CheckState.Checked : CheckState.Unchecked;
                NpCSCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bPostCS ? CheckState.Checked : CheckState.Unchecked;
                NpODCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bPostOD ? CheckState.Checked : CheckState.Unchecked;
                NpARCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bPostAR ? CheckState.Checked : CheckState.Unchecked;
                LinkPermissionCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bLinkPermission ? CheckState.Checked : CheckState.Unchecked;
                HPCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bShowHP ? CheckState.Checked : CheckState.Unchecked;
                CSCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bShowCS ? CheckState.Checked : CheckState.Unchecked;
                ODCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bShowOD ? CheckState.Checked : CheckState.Unchecked;
                ARCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bShowAR ? CheckState.Checked : CheckState.Unchecked;
                // This mapping is inverted. The box shows "acceleration on" while the config
                // stores a "disable" flag. A stored m_bDisableHardwareAcceleration of false
                // therefore shows the box as checked.
                HardwareAccelerationCheckbox.CheckStatusSilent = !Globals.m_xConfigHandler.m_xConfig.m_bDisableHardwareAcceleration ? CheckState.Checked : CheckState.Unchecked;

                ErrorCollectionCheckbox.CheckStatusSilent = Globals.m_xConfigHandler.m_xConfig.m_bErrorCollection ? CheckState.Checked : CheckState.Unchecked;

                // Applies the stored error-collection choice to the exception manager at load
                // time. Its flag therefore matches the check box even before the user clicks it.
                Globals.m_xExceptionManager.bAllowCollection = Globals.m_xConfigHandler.m_xConfig.m_bErrorCollection;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(sData: e.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: e);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }
        
        #region UI

        /// <summary>
        /// Searches in the osu! appdata folder for checking if the msn status already is enabled
        /// </summary>
        private int _CheckMSNStatus(bool bSuppressMessages = false)
        {
            // The result code is 1 when the matching cfg file has MsnIntegration set to 1. It is 0
            // when the file has it set to 0, lacks the key, or has another value. It is -1 when no
            // suitable file or folder is found.
            try
            {
                // The game folder is looked up directly under the user's LocalApplicationData
                // folder. No other location is tried.
                if (Directory.Exists(path: $"{Environment.GetFolderPath(folder: Environment.SpecialFolder.LocalApplicationData)}\\osu!"))
                {
                    // Only the top directory is searched. The pattern matches the per-user cfg
                    // files, whose middle part is a user name.
                    var pOsuDirectoryFiles = Directory.GetFiles(path: Environment.GetFolderPath(folder: Environment.SpecialFolder.LocalApplicationData) + "\\osu!", searchPattern: "osu!.*.cfg");

                    // No cfg file found. With messages allowed, a box is shown and -1 is returned
                    // here. With messages suppressed, control falls through to the final return
                    // -1.
                    if (pOsuDirectoryFiles.Count() == 0)
                    {
                        if(!bSuppressMessages)
                        {
                            CryMessagebox.Create(message: "Could not find the osu! settings!");
                            return -1;
                        }
                    }
                    else if (pOsuDirectoryFiles.Count() > 1)
                    {
                        var sUserName = WindowsIdentity.GetCurrent().Name.Split('\\').Last();
                        foreach (var pOsuDirectoryFile in pOsuDirectoryFiles)
                        {
                            // The first file whose path contains the current user's cfg name
                            // decides the result. Its MsnIntegration value gives 1 or 0, and no
                            // further files are checked.
                            if (pOsuDirectoryFile.Contains($"osu!.{sUserName}.cfg"))
                                if (_GetMSNStatus(sPath: pOsuDirectoryFile))
                                    return 1;
                                else
                                    return 0;
                        }
                        // Several cfg files exist, but none belongs to the current Windows user.
                        // This counts as not found.
                        if (!bSuppressMessages)
                        {
                            CryMessagebox.Create(message: $"Could not find the correct osu! settings for the current user!");
                        }
                        
                        return -1;
                    }
                    else
                    {
                        // With exactly one cfg file, that file is used without checking whether
                        // its name matches the current user.
                        if(_GetMSNStatus(sPath: pOsuDirectoryFiles[0]))
                            return 1;
                        return 0;
                    }
                }
                else
                {
                    if(!bSuppressMessages)
                        CryMessagebox.Create(message: "Could not find the Osu! config!");
                }

                // Reached when the game folder is missing, or when no cfg file was found while
                // messages were suppressed.
                return -1;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(sData: e.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: e);
                // Unlike most handlers, this method rethrows. The status button's task receives
                // the failure instead of a result code.
                throw new Exception(message: e.ToString());
            }
        }

        /// <summary>
        /// returns the status of the msn (in the file)
        /// </summary>
        /// <param name="sPath"></param>
        /// <returns></returns>
        private bool _GetMSNStatus(string sPath)
        {
            // Scans the file top to bottom. The first MsnIntegration line with value 0 or 1
            // decides the result.
            try
            {
                // The whole file is read into memory at once. A missing or locked file throws into
                // the catch below, which rethrows.
                var pLines = File.ReadAllLines(path: sPath);
                foreach (var sLine in pLines)
                {
                    string[] pLine;
                    // The match is by prefix and is case-sensitive, so any key that starts with
                    // this text is treated the same way.
                    if (sLine.StartsWith(value: "MsnIntegration"))
                    {
                        // Splitting into at most two parts keeps any further '=' inside the value.
                        // "MsnIntegration = 1" gives ["MsnIntegration ", " 1"], and Trim turns the
                        // second part into "1". A matching line with no '=' yields a single part,
                        // so pLine[1] throws.
                        pLine = sLine.Split(separator: new[] { "=" }, count: 2, options: StringSplitOptions.None);
                        // Values other than "0" or "1" match no case. The loop then continues, so
                        // a later MsnIntegration line can still decide.
                        switch (pLine[1].Trim())
                        {
                            case "0":
                                return false;
                            case "1":
                                return true;
                        }
                    }
                }

                // No usable MsnIntegration line anywhere in the file is reported as off.
                return false;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(sData: e.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: e);
                throw new Exception(message: e.ToString());
            }
        }

        /// <summary>
        /// Occurs once the user clicks the Msn Pulling check box
        /// </summary>
        private void NpMSNCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Keeps the two now-playing modes exclusive. If m_bNp is on, its box and flag are
            // cleared before m_bNpMSN takes the new state of this box.
            try
            {
                // The check looks at the stored flag rather than the click direction, so m_bNp is
                // cleared even when this box is being unchecked.
                if (Globals.m_xConfigHandler.m_xConfig.m_bNp)
                {
                    NpCheckbox.CheckStatusSilent = CheckState.Unchecked;
                    Globals.m_xConfigHandler.m_xConfig.m_bNp = false;
                }

                // The new value comes from the box's state after the click. Checked becomes true
                // and anything else becomes false.
                Globals.m_xConfigHandler.m_xConfig.m_bNpMSN = NpMSNCheckbox.CheckStatus == CheckState.Checked;
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void NpCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Mirror of the handler above. Turning on or clicking this box clears m_bNpMSN first,
            // so at most one of m_bNp and m_bNpMSN stays true after either click.
            try
            {
                if (Globals.m_xConfigHandler.m_xConfig.m_bNpMSN)
                {
                    NpMSNCheckbox.CheckStatusSilent = CheckState.Unchecked;
                    Globals.m_xConfigHandler.m_xConfig.m_bNpMSN = false;
                }

                // Both flags and the mutual clearing above are written to disk by the single save
                // that follows.
                Globals.m_xConfigHandler.m_xConfig.m_bNp = NpCheckbox.CheckStatus == CheckState.Checked;
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void QuoteCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Copies the quote box's state into m_bQuote and persists it, with no extra detail
            // line on the save note.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bQuote = QuoteCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void NewOsuWebsiteCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Copies the box's state into m_bNewOsuWebsite and saves. Nothing else on the page
            // reads this flag.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bNewOsuWebsite = NewOsuWebsiteCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void NpCSCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // This handler and the next three follow the same pattern. Each copies one box into
            // the config flag that has the matching Post prefix, then saves.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bPostCS = NpCSCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void NpODCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Writes m_bPostOD from the box and persists the whole config.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bPostOD = NpODCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void NpHPCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Writes m_bPostHP from the box and persists the whole config.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bPostHP = NpHPCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void NpARCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Writes m_bPostAR from the box and persists the whole config.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bPostAR = NpARCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void HPCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // This handler and the next three set the Show flags, which SetCheckBoxes loads into
            // HPCheckbox, CSCheckbox, ODCheckbox and ARCheckbox.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bShowHP = HPCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void CSCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Writes m_bShowCS from the box and persists the whole config.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bShowCS = CSCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void ODCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Writes m_bShowOD from the box and persists the whole config.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bShowOD = ODCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Occurs once the user clicks the check box
        /// </summary>
        private void ARCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Writes m_bShowAR from the box and persists the whole config.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bShowAR = ARCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Turns on or off the Autopost
        /// </summary>
        private void NpAutopost_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // Stores whether autoposting is on, taken from the box's state after the click.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bNpAutoPost = NpAutopostCheckbox.CheckStatus == CheckState.Checked;
                
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Sets the osu! folder
        /// </summary>
        private void OsuDirectoryTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            // Runs when the text box's button is clicked. The typed path is accepted only if it
            // names an existing directory. Otherwise a message box appears and nothing is stored.
            try
            {
                if (Directory.Exists(path: OsuDirectoryTextBox.Text))
                {
                    // Paths already ending in "//" or "\" are stored as typed. Any other path gets
                    // a "\" appended and goes through Path.GetFullPath, which also resolves
                    // relative input against the current directory. For example, "C:\Games\Songs"
                    // is stored as "C:\Games\Songs\".
                    Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath =
                        OsuDirectoryTextBox.Text.EndsWith(value: "//") || OsuDirectoryTextBox.Text.EndsWith(value: "\\")
                            ? OsuDirectoryTextBox.Text
                            : Path.GetFullPath(path: OsuDirectoryTextBox.Text + "\\");
                    
                    // The config is saved and the note shows the stored, normalised path before
                    // the log entry is written.
                    SaveSettings(sInfo: $"New Osu! Directory:\n{Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath}");
                    _m_xLog.AddEntry("Osu Path", $"New directory set.\n{Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath}");
                }
                else
                    CryMessagebox.Create(message: "This doesnt look right, are you sure this is a folder path?");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Hides the saving-note after 5 seconds
        /// </summary>
        private void _m_xVisibilityTimer_Tick(object sender, EventArgs e)
        {
            // Fires once the 5-second interval passes after the last _ShowNotification call.
            try
            {
                SaveNotification.Visibility = Visibility.Collapsed;
                // Stopping here makes the timer fire once per save instead of every 5 seconds.
                _m_xVisibilityTimer.Stop();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
            
        }

        /// <summary>
        /// Double-clicking the songs text box opens a folder picker instead of requiring typed
        /// input. Cancelling the dialog changes nothing.
        /// </summary>
        private void OsuDirectoryTextBox_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Uses the Windows Forms folder dialog from inside WPF. Only an OK result is acted
                // on.
                var pDialog = new System.Windows.Forms.FolderBrowserDialog();
                if (pDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only the exact substrings "songs" and "Songs" skip the confirmation. A path
                    // such as "D:\SONGS" or one without the word triggers the Yes/No prompt.
                    if (!pDialog.SelectedPath.Contains(value: "songs") && !pDialog.SelectedPath.Contains(value: "Songs"))
                    {
                        // A No answer returns without storing anything. Yes stores the path just
                        // as the unprompted branch does.
                        var eResult = CryMessagebox.Create(message: $"Are you sure this is your 'Songs' folder?\n{pDialog.SelectedPath}", style: MessageboxStyle.YesNo);
                        if (eResult == MessageboxButton.Yes)
                        {
                            // The selected path gets a trailing "\" and is written back into the
                            // text box, so the box shows exactly the stored value.
                            Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath = pDialog.SelectedPath + "\\";
                            OsuDirectoryTextBox.Text = Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath;
                            SaveSettings(sInfo: $"New Osu! Directory:\n{Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath}");
                            _m_xLog.AddEntry("Osu Path", $"New directory set.\n{Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath}");
                        }
                        else if (eResult == MessageboxButton.No) return;
                    }
                    else
                    {
                        // Path accepted without a prompt because it contains "songs" or "Songs".
                        // This branch stores, shows, saves and logs exactly as the confirmed
                        // branch does.
                        Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath = pDialog.SelectedPath + "\\";
                        OsuDirectoryTextBox.Text = Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath;
                        SaveSettings(sInfo: $"New Osu! Directory:\n{Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath}");
                        _m_xLog.AddEntry("Osu Path", $"New directory set. \n{Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath}");
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// The new state is broadcast before saving, so listeners react even if the save that
        /// follows throws.
        /// </summary>
        private void MediaplayerCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            try
            {
                // MediaPlayerCheckbox is not loaded by SetCheckBoxes. Its value reaches the config
                // only through this click.
                Globals.m_xConfigHandler.m_xConfig.m_bMediaPlayer = MediaPlayerCheckbox.CheckStatus == CheckState.Checked;
                eMediaPlayerStateChanged?.Invoke(Globals.m_xConfigHandler.m_xConfig.m_bMediaPlayer);
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                CryMessagebox.Create("Something went wrong");
            }
        }

        private void MediaDirectoryTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            // Same existence check and normalisation as the songs text box, applied to
            // m_sMediaPath.
            try
            {
                if (Directory.Exists(path: MediaDirectoryTextBox.Text))
                {
                    // Trailing "//" or "\" keeps the text as typed. Otherwise a "\" is appended
                    // and GetFullPath makes the path absolute.
                    Globals.m_xConfigHandler.m_xConfig.m_sMediaPath =
                        MediaDirectoryTextBox.Text.EndsWith(value: "//") || MediaDirectoryTextBox.Text.EndsWith(value: "\\")
                            ? MediaDirectoryTextBox.Text
                            : Path.GetFullPath(path: MediaDirectoryTextBox.Text + "\\");
                    
                    SaveSettings(sInfo: $"New Media Directory:\n{Globals.m_xConfigHandler.m_xConfig.m_sMediaPath}");
                    _m_xLog.AddEntry("Media Path", $"New directory set.\n{Globals.m_xConfigHandler.m_xConfig.m_sMediaPath}");
                    // The source-changed event is skipped while the player is off, so listeners
                    // only reload media when the player is active.
                    if (Globals.m_xConfigHandler.m_xConfig.m_bMediaPlayer)
                        eMediaPlayerSourceChanged?.Invoke();
                }
                else
                    CryMessagebox.Create(message: "This doesnt look right, are you sure this is a folder path?");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Sets the global timeout time
        /// </summary>
        private void TimeoutTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            // Accepts only whole numbers of at least 1. "30" stores 30 and shows "New timeout
            // time: 30s". "0" or "-5" shows the lower-bound message. "abc" shows the not-a-digit
            // message. Neither rejection saves anything.
            try
            {
                var iResult = 0;
                if (int.TryParse(s: TimeoutTextBox.Text, result: out iResult))
                {
                    // A value of zero or below is rejected before the config is touched, so
                    // m_iTimeoutTime keeps its previous value.
                    if (iResult <= 0)
                    {
                        CryMessagebox.Create(message: "The timeout can not be lower than 1");
                        return;
                    }
                    
                    Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime = iResult;
                    SaveSettings(sInfo: $"New timeout time: {Globals.m_xConfigHandler.m_xConfig.m_iTimeoutTime}s");
                }
                else CryMessagebox.Create(message: "Bro thats anything but a digit");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Sets the global !quote time
        /// </summary>
        private void QuoteCooldownTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Cooldown handlers accept any value int.TryParse takes, including zero and
                // negative numbers. No lower bound is enforced here.
                var iResult = 0;
                if (int.TryParse(s: QuoteCooldownTextBox.Text, result: out iResult))
                {
                    // Order per cooldown: store in the config, notify listeners through
                    // eCommandCDUpdate, then persist and show the note. A throwing listener skips
                    // the save.
                    Globals.m_xConfigHandler.m_xConfig.m_iQuoteAwaitTime = iResult;
                    eCommandCDUpdate.Invoke("!quote", iResult);
                    SaveSettings(sInfo: $"New Quote cooldown: {Globals.m_xConfigHandler.m_xConfig.m_iQuoteAwaitTime}s");
                }
                else CryMessagebox.Create(message: "Bro thats anything but a digit");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Sets the global !botinfo time
        /// </summary>
        private void BotinfoCooldownTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Same flow as the quote cooldown, applied to m_iBotInfoAwaitTime and announced as
                // "!botinfo".
                var iResult = 0;
                if (int.TryParse(s: BotinfoCooldownTextBox.Text, result: out iResult))
                {
                    Globals.m_xConfigHandler.m_xConfig.m_iBotInfoAwaitTime = iResult;
                    eCommandCDUpdate.Invoke("!botinfo", iResult);
                    SaveSettings(sInfo: $"New Botinfo cooldown: {Globals.m_xConfigHandler.m_xConfig.m_iBotInfoAwaitTime}s");
                }
                else CryMessagebox.Create(message: "Bro thats anything but a digit");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Sets the global !np time
        /// </summary>
        private void NpCooldownTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Same flow, stored in m_iNpAwaitTime and announced to listeners as "!np".
                var iResult = 0;
                if (int.TryParse(s: NpCooldownTextBox.Text, result: out iResult))
                {
                    Globals.m_xConfigHandler.m_xConfig.m_iNpAwaitTime = iResult;
                    eCommandCDUpdate.Invoke("!np", iResult);
                    SaveSettings(sInfo: $"New !np cooldown: {Globals.m_xConfigHandler.m_xConfig.m_iNpAwaitTime}s");
                }
                else CryMessagebox.Create(message: "Bro thats anything but a digit");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Sets the global !help time
        /// </summary>
        private void HelpCooldownTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Same flow, stored in m_iHelpAwaitTime and announced to listeners as "!help".
                var iResult = 0;
                if (int.TryParse(s: HelpCooldownTextBox.Text, result: out iResult))
                {
                    Globals.m_xConfigHandler.m_xConfig.m_iHelpAwaitTime = iResult;
                    eCommandCDUpdate.Invoke("!help", iResult);
                    SaveSettings(sInfo: $"New !help cooldown: {Globals.m_xConfigHandler.m_xConfig.m_iHelpAwaitTime}s");
                }
                else CryMessagebox.Create(message: "Bro thats anything but a digit");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Enables or disables the permissions for the link in !np
        /// </summary>
        private void LinkPermissionCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            try
            {
                // Copies the box into m_bLinkPermission and saves without a detail line.
                Globals.m_xConfigHandler.m_xConfig.m_bLinkPermission = LinkPermissionCheckbox.CheckStatus == CheckState.Checked;
                SaveSettings();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }
        
        private void HardwareAccelerationCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // The box means "acceleration on", so the stored disable flag is its negation. Checked
            // stores false and selects RenderMode.Default. Unchecked stores true and selects
            // RenderMode.SoftwareOnly.
            try
            {
                Globals.m_xConfigHandler.m_xConfig.m_bDisableHardwareAcceleration = HardwareAccelerationCheckbox.CheckStatus != CheckState.Checked;

                RenderMode pMode;
                if (Globals.m_xConfigHandler.m_xConfig.m_bDisableHardwareAcceleration)
                    pMode = RenderMode.SoftwareOnly;
                else
                    pMode = RenderMode.Default;
                
                // RenderOptions.ProcessRenderMode is a process-wide WPF setting, so the change
                // applies to every window of this process, not just this page.
                RenderOptions.ProcessRenderMode = pMode;
                    
                // The detail line states the resulting mode, so the user sees whether acceleration
                // was turned on or off.
                SaveSettings(sInfo: Globals.m_xConfigHandler.m_xConfig.m_bDisableHardwareAcceleration ? "Hardware acceleration disabled!" : "Hardware acceleration enabled!");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Enables or disables the error collection
        /// </summary>
        private void ErrorCollectionCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
            // The exception manager's flag is set first and the config copies it, so both always
            // hold the same value after a click.
            try
            {
                Globals.m_xExceptionManager.bAllowCollection = ErrorCollectionCheckbox.CheckStatus == CheckState.Checked;
                Globals.m_xConfigHandler.m_xConfig.m_bErrorCollection = Globals.m_xExceptionManager.bAllowCollection;
                
                // Unlike most handlers, this catch shows no message box. A failure is only logged
                // and recorded.
                SaveSettings(sInfo: Globals.m_xConfigHandler.m_xConfig.m_bErrorCollection ? "Collecting errors!" : "Not collecting errors!");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
            }
        }

        private void TwitchChatTOSCheckbox_CheckBoxItemClicked(object sender, EventArgs e)
        {
        }

        internal void UpdateBranchCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handles a branch change in UpdateBranchCombobox. The chosen branch is stored and
            // saved, then the user is offered an immediate update.
            try
            {
                // The items are the plain strings set in the constructor, so ToString yields the
                // branch name itself.
                var pSelectedItem = UpdateBranchCombobox.SelectedValue.ToString();
                
                // Enum.TryParse here is case-sensitive and accepts only EUpdaterBranch names (or
                // numeric strings). Anything else shows a message and stops before any state
                // changes.
                if(!Enum.TryParse(pSelectedItem, out EUpdaterBranch pBranch))
                {
                    CryMessagebox.Create($"{UpdateBranchCombobox.SelectedValue} is not a valid Updaterbranch!");
                    return;
                }
                
                
                // Nothing is stored, saved or shown while Globals.m_xConfigHandler is still null.
                if(Globals.m_xConfigHandler != null)
                {
                    // The branch is set on the bot info first, because SaveBranch runs next and
                    // the note reads the value back through GetBranch.
                    Globals.m_xBotInfo.SetBranch(pBranch);
                    Globals.m_xConfigHandler.SaveBranch();
                    _ShowNotification($"New Branch:\n{Globals.m_xBotInfo.GetBranch()}");
                    
                    // Answering Yes calls StartUpdate, which ends this process. Answering No keeps
                    // the new branch saved for a later update.
                    if (CryMessagebox.Create(message: "This requires an Bot update, either you do it now or the bot will tell you on the next start that there is an update. Do you want to update now?",
                            MessageboxStyle.YesNo) == MessageboxButton.Yes)
                    {
                        
                        StartUpdate();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        /// <summary>
        /// Static, so it can be called without a page instance. It closes other instances of this
        /// program, starts Updater.exe and then kills the current process.
        /// </summary>
        internal static void StartUpdate()
        {
            try
            {
                // The current process supplies both the name that identifies other instances and
                // the Id that excludes itself from the kill list.
                var runningProcesses = System.Diagnostics.Process.GetCurrentProcess();
                // Every other process with the same name is killed first, so none is left running
                // when the updater starts.
                System.Diagnostics.Process
                    .GetProcessesByName(processName: runningProcesses.ProcessName)
                    .Where(predicate: t => t.Id != runningProcesses.Id).ToList()
                    .ForEach(action: t => t.Kill());

                // The updater is started from the bot's folder. It receives only the host part of
                // the update URL, without scheme, port or path, in the form SERVER=host.
                System.Diagnostics.Process.Start($"{Globals.m_sBotPath}Updater.exe", $"SERVER={new Uri(MileDor.Bot.Utils.Config.Loader._GetUpdateUrl()).Host}");
                // The current process is killed only after Updater.exe has started. If starting it
                // throws, this line is never reached and the exception is rethrown to the caller.
                runningProcesses.Kill();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                throw new Exception(message: ex.ToString());
            }
        }
        
        private void CustomTimeoutTextTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            // Whitespace-only text is refused with a message and m_sTimeoutText keeps its old
            // value. SaveSettings runs in both cases, so the save note appears either way.
            try
            {
                if (!string.IsNullOrWhiteSpace(value: CustomTimeoutTextTextBox.Text))
                    Globals.m_xConfigHandler.m_xConfig.m_sTimeoutText = CustomTimeoutTextTextBox.Text;
                else
                    CryMessagebox.Create(message: "You should not let the custom text be empty, either let it be the default text or put something in that is understandable");
                
                SaveSettings(sInfo: "New timeout custom text");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }
        
        private void CustomPermissionTextTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            // Same rule as the timeout text, applied to m_sPermissionText.
            try
            {
                if (!string.IsNullOrWhiteSpace(value: CustomPermissionTextTextBox.Text))
                    Globals.m_xConfigHandler.m_xConfig.m_sPermissionText = CustomPermissionTextTextBox.Text;
                else
                    CryMessagebox.Create(message: "You should not let the custom text be empty, either let it be the default text or put something in that is understandable");
                
                SaveSettings(sInfo: "New permitted custom text");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        private void CustomNotPermittedTextTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            // Same rule, applied to m_sNotPermittedText. Blank input leaves the stored text
            // unchanged but still saves and shows the note.
            try
            {
                if (!string.IsNullOrWhiteSpace(value: CustomNotPermittedTextTextBox.Text))
                    Globals.m_xConfigHandler.m_xConfig.m_sNotPermittedText = CustomNotPermittedTextTextBox.Text;
                else
                    CryMessagebox.Create(message: "You should not let the custom text be empty, either let it be the default text or put something in that is understandable");
                
                SaveSettings(sInfo: "New not permitted custom text");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }
        
        private void CustomNpTextTextBox_TextBoxButtonClicked(object sender, EventArgs e)
        {
            // Same rule, applied to m_sNpText used for the "!np" reply text.
            try
            {
                if (!string.IsNullOrWhiteSpace(value: CustomNpTextTextBox.Text))
                    Globals.m_xConfigHandler.m_xConfig.m_sNpText = CustomNpTextTextBox.Text;
                else
                    CryMessagebox.Create(message: "You should not let the custom text be empty, either let it be the default text or put something in that is understandable");
                
                SaveSettings(sInfo: "New !np custom text");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        private void StatusButton_StatusButtonClicked(object sender, EventArgs e)
        {
            // RunTask runs the BackgroundFunc set in the constructor, which is the MSN status
            // check with messages enabled.
            try
            {
                MSNStatusButton.RunTask();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                CryMessagebox.Create(message: "Something went wrong");
            }
        }

        private void SearchOsuDirectoryButton_ButtonClicked(object sender, EventArgs e)
        {
            // Runs GetOsuDirectory through the button's BackgroundFunc. This catch shows no
            // message box.
            try
            {
                SearchOsuDirectoryButton.RunTask();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
            }
        }
        
        /// <summary>
        /// Searches for the songs folder and stores it. It returns 1 when a folder is found and
        /// saved, 0 when none is found, and -1 on an exception. Every control and config access
        /// goes through Dispatcher.Invoke, so it can run on a background thread.
        /// </summary>
        public int GetOsuDirectory()
        {
            try
            {
                // Detaches the click handler from StatusButtonClicked, and nothing in this class
                // re-attaches it. Later clicks therefore no longer reach RunTask through
                // SearchOsuDirectoryButton_ButtonClicked.
                Dispatcher.Invoke(() => SearchOsuDirectoryButton.StatusButtonClicked -= SearchOsuDirectoryButton_ButtonClicked);

                // A null or empty result counts as not found. The button's info text reports it
                // and the method returns 0 without changing the config.
                var sOsuDirectory = SearchForOsuDirectory();
                if (!string.IsNullOrEmpty(value: sOsuDirectory))
                {
                    // Guarantees a trailing backslash. For example, "D:\Games\Songs" becomes
                    // "D:\Games\Songs\".
                    if(!sOsuDirectory.EndsWith(value: "\\"))
                        sOsuDirectory += "\\";
                    
                    Dispatcher.Invoke(() =>
                    {
                        OsuDirectoryTextBox.Text = sOsuDirectory;
                        SearchOsuDirectoryButton.InfoText = "Found folder";
                    });
                }
                else
                {
                    Dispatcher.Invoke(() => SearchOsuDirectoryButton.InfoText = "Could'nt find it");
                    return 0;
                }

                // The text now ends in "\", so the first branch of this check stores it unchanged.
                // The same normalisation is used as in the manual text box path.
                Dispatcher.Invoke(() => Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath =
                    OsuDirectoryTextBox.Text.EndsWith(value: "//") || OsuDirectoryTextBox.Text.EndsWith(value: "\\")
                        ? OsuDirectoryTextBox.Text
                        : Path.GetFullPath(path: OsuDirectoryTextBox.Text + "\\"));
                    
                // SaveSettings touches the save-note controls, so it also runs through the
                // dispatcher. The note shows the stored path.
                Dispatcher.Invoke(() => SaveSettings(sInfo: $"New Osu! Directory:\n{Globals.m_xConfigHandler.m_xConfig.m_sOsuSongsFolderPath}"));
                return 1;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
                // Errors are reported as -1 to the button's task instead of a message box.
                return -1;
            }
        }

        private void ForceUpdateButton_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            // Starts an update without a prompt. If StartUpdate rethrows, the failure is only
            // logged and recorded here, with no message box.
            try
            {
                StartUpdate();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(sData: ex.ToString());
                Globals.m_xExceptionManager.AddException(m_sMethod: MethodBase.GetCurrentMethod(), m_xMainException: ex);
            }
        }

           #endregion
    }
}
