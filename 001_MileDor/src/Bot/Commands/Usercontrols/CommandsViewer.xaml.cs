/*
 * Shows the list of command entries and the panel used to add new ones, and keeps the shared
 * command list in the global config matching what is shown. A new command arrives through the add
 * panel's AddCommandEvent. It is inserted at the top of the stack panel, started if it is a timer,
 * appended to the config list and saved. A deletion comes back from an entry's DelEvent and is
 * looked up by name, disposed, and removed from the config, from the panel and from the saved
 * settings. Every successful change ends with a banner that a single DispatcherTimer collapses
 * again after five seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SyriNex;
using SyriNex.WPF;
using MileDor.Bot.Command;
using MileDor.Bot.Utils;
using MileDor.Bot.Utils.Info;

namespace MileDor.Bot.Commands.Usercontrols
{
    /// <summary>
    ///     Interaction logic for CommandsViewer.xaml
    /// </summary>
    internal partial class CommandsViewer : UserControl
    {
        /// <summary>
        /// Holds the add panel currently in use. The click handlers replace it with a fresh
        /// instance. CryButton_ButtonClicked checks its Parent to tell whether it is already placed
        /// in MainGrid, so this first instance, which is never added, leads to a new one on the
        /// first click.
        /// </summary>
        AddCommands m_xAddCommandUI = new AddCommands();
        /// <summary>
        /// Created disabled. _ShowNotification starts it, and the tick handler collapses the banner
        /// and stops it again, so it fires once per notification.
        /// </summary>
        readonly System.Windows.Threading.DispatcherTimer _m_xVisibilityTimer = new System.Windows.Threading.DispatcherTimer()
        {
            Interval = TimeSpan.FromSeconds(5),
            IsEnabled = false
        };

        /// <summary>
        /// Errors are logged and then rethrown wrapped, so a failed XAML load still makes
        /// construction fail.
        /// </summary>
        public CommandsViewer()
        {
            try
            {
                InitializeComponent();
                _m_xVisibilityTimer.Tick += _m_xVisibilityTimer_Tick;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception(ex.ToString());
            }
        }

        /// <summary>
        /// The timer is stopped here, so the banner stays hidden until _ShowNotification starts the
        /// timer again.
        /// </summary>
        private void _m_xVisibilityTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                SaveNotification.Visibility = Visibility.Collapsed;
                _m_xVisibilityTimer.Stop();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// A null sInfo shows the banner with the optional bordered text collapsed and cleared. Any
        /// string, even an empty one, shows the border with that text.
        /// </summary>
        void _ShowNotification(string? sInfo = null)
        {
            try
            {
                if (sInfo != null) {
                    SaveNotificationOptionalText.Text = sInfo;
                    SaveNotificationOptionalBorder.Visibility = Visibility.Visible;
                } else {
                    SaveNotificationOptionalText.Text = "";
                    SaveNotificationOptionalBorder.Visibility = Visibility.Collapsed;
                }

                SaveNotification.Visibility = Visibility.Visible;

                // Stopping before Start restarts the countdown. A second notification four seconds
                // after the first stays visible for a full five seconds instead of vanishing one
                // second later.
                if (_m_xVisibilityTimer.IsEnabled)
                {
                    _m_xVisibilityTimer.Stop();
                }
                _m_xVisibilityTimer.Start();
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Inserting at index 0 puts the newest entry at the top of the list. The entry's save and
        /// delete events are routed back to this viewer.
        /// </summary>
        internal void AddEntry(Command.Command xCommand)
        {
            try
            {
            CommandsViewerEntry xItem = new CommandsViewerEntry(xCommand);
            xItem.DelEvent += XEntry_DelEvent;
            xItem.SaveEvent += XEntry_SaveEvent;

            CommandsStackpanel.Children.Insert(0, xItem);
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// The steps run in order: show the entry, start it if it is a timer, add it to the config
        /// list under a lock on that list, save, then notify. If any step throws, the steps already
        /// done are kept and only a message box is shown.
        /// </summary>
        void AddCommandUI_AddCommandEvent(Command.Command xCommand)
        {
            try
            {
            AddEntry(xCommand);
            if (xCommand.eFeature == EFeatureType.Timer) xCommand.StartTimer();
            lock (Globals.m_xConfigHandler.m_xConfig.m_lxCommands)
            {
            Globals.m_xConfigHandler.m_xConfig.m_lxCommands.Add(xCommand);
            }
            Globals.m_xConfigHandler.SaveSettings();

            _ShowNotification("Added\n" + xCommand.sName + "\nto the commands");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                CryMessagebox.Create("Could not add the command.");
            }
        }

        void XEntry_SaveEvent(string sInfo)
        {
            try
            {
            _ShowNotification("Saved\n" + sInfo);
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// Deletion is keyed on the command name. The command is disposed and removed only when
        /// exactly one command in the config has that name; zero or several matches abort with a
        /// message and change nothing.
        /// </summary>
        void XEntry_DelEvent(string sInfo)
        {
            try
            {
            IEnumerable<Command.Command> m_xCommandsToRemove;
            lock (Globals.m_xConfigHandler.m_xConfig) {
            m_xCommandsToRemove = Globals.m_xConfigHandler.m_xConfig.m_lxCommands.Where(x => x.sName == sInfo);
            }
            // Count() runs the Where query again on each call. The query is deferred, so it reads
            // the list at this point and not inside the lock above.
            if (m_xCommandsToRemove.Count() > 1)
            {
            CryMessagebox.Create("Guess you are a magician, you have the same command more than once, please delete one manualy from your config file.");
            return;
            }
            else if (m_xCommandsToRemove.Count() == 0)
            {
            CryMessagebox.Create("Welp rip dude, cant find the command, guess something unexpected went wrong. Or can you timetravel and delete and save the same command at the same time?");
            return;
            }

            // The command is disposed before it is dropped from the config list. The same First()
            // result is then used for the removal.
            m_xCommandsToRemove.First().Dispose();
            lock (Globals.m_xConfigHandler.m_xConfig.m_lxCommands) {
            Globals.m_xConfigHandler.m_xConfig.m_lxCommands.Remove(m_xCommandsToRemove.First());
            }
            // The foreach casts every child to CommandsViewerEntry, so the panel must hold only
            // entries. The break is needed because removing a child while enumerating Children
            // would invalidate the enumerator on the next step.
            foreach (CommandsViewerEntry xEntry in CommandsStackpanel.Children)
            {
                if (xEntry.CommandNameTextBlock.Text == sInfo)
                {
                CommandsStackpanel.Children.Remove(xEntry);
                break;
                }
            }
            Globals.m_xConfigHandler.SaveSettings();
            _ShowNotification("Removed " + sInfo + " from the commands");
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                CryMessagebox.Create("There went something wrong while deleting the command, maybe try again?");
            }
        }

        /// <summary>
        /// Every click here creates and places a new add panel in column 1. Unlike
        /// CryButton_ButtonClicked, it does not first check whether one is already in MainGrid.
        /// </summary>
        private void Border_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
            m_xAddCommandUI = new AddCommands();
            MainGrid.Children.Add(m_xAddCommandUI);
            m_xAddCommandUI.SetValue(Grid.ColumnProperty, 1);
            m_xAddCommandUI.AddCommandEvent += AddCommandUI_AddCommandEvent;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// If the current add panel is already in the visual tree, it is only made visible again.
        /// Otherwise a new one is created, placed in column 1 and wired to AddCommandEvent.
        /// </summary>
        private void CryButton_ButtonClicked(object sender, EventArgs e)
        {
            try
            {
            if (m_xAddCommandUI.Parent != null)
            {
            m_xAddCommandUI.Visibility = Visibility.Visible;
            return;
            }

            m_xAddCommandUI = new AddCommands();
            MainGrid.Children.Add(m_xAddCommandUI);
            m_xAddCommandUI.SetValue(Grid.ColumnProperty, 1);
            m_xAddCommandUI.AddCommandEvent += AddCommandUI_AddCommandEvent;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }
    }
}
