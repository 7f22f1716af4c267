/*
 * Shows one command as an editable row with a fixed name, a description, a feature type and, for
 * timers, an interval. Saving writes the edited values back onto the command in the global config
 * list that has the displayed name. It then restarts the command if it is a timer, saves settings
 * and raises SaveEvent with the name. Deleting asks for confirmation and only raises DelEvent with
 * the name, leaving the actual removal to the subscriber. The displayed name is therefore the key
 * both paths use to find the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using SyriNex;
using SyriNex.WPF;
using MileDor.Bot.Command;
using MileDor.Bot.Utils;
using static MileDor.Bot.Utils.EventHandler;

namespace MileDor.Bot.Commands.Usercontrols
{
    /// <summary>
    ///     Interaction logic for CommandsViewerEntry.xaml
    /// </summary>
    internal partial class CommandsViewerEntry : UserControl
    {

       /// <summary>
       /// Raised with the command name only after the user confirms the deletion.
       /// </summary>
       internal event StringEvent DelEvent;

       /// <summary>
       /// Raised with the command name after the edited values were applied and settings saved.
       /// </summary>
       internal event StringEvent SaveEvent;

        internal CommandsViewerEntry(Command.Command xCommand)
        {
            try
            {
                InitializeComponent();

                // Enum.GetValues lists the members sorted by value. Selecting by (int)eFeature
                // therefore lines up only when the values run 0, 1, 2 and so on; a member with
                // value 2 then selects index 2.
                FeatureTypeCombobox.ItemsSource = Enum.GetValues(typeof(EFeatureType));
                FeatureTypeCombobox.SelectedIndex = 0;
                CommandNameTextBlock.Text = xCommand.sName;
                CommandDescriptionTextBox.Text = xCommand.sDescription;
                FeatureTypeCombobox.SelectedIndex = (int)xCommand.eFeature;
                // The interval box is made visible only for timer commands. For other commands the
                // constructor leaves its visibility alone.
                if (xCommand.eFeature == EFeatureType.Timer)
                {
                    TimerTimeTextBox.Visibility = Visibility.Visible;
                    TimerTimeTextBox.Text = xCommand.iTimerInterval.ToString();
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception(ex.ToString());
            }
        }

        private void TimerTimeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
            // Strips every non-digit, so "1a2-3" becomes "123", and a minus sign can never remain.
            // Setting Text raises TextChanged again, but that second pass finds no non-digit and
            // stops.
            if (Regex.Match(TimerTimeTextBox.Text, @"\D").Success && TimerTimeTextBox.Text.Length > 0)
            {
                TimerTimeTextBox.Text = Regex.Replace(TimerTimeTextBox.Text, @"\D", "");
            }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        private void FeatureTypeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
            // A null SelectedValue, which happens with no selection, makes the cast throw. The
            // catch below logs it, and the box's visibility is left unchanged.
            if ((EFeatureType)FeatureTypeCombobox.SelectedValue == EFeatureType.Timer)
            {
                TimerTimeTextBox.Visibility = Visibility.Visible;
                return;
            }
            TimerTimeTextBox.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
            }
        }

        /// <summary>
        /// The command is found by name, as in the viewer's delete handler, and zero or several
        /// matches abort. The loop therefore runs exactly once. Unlike the other handlers, this one
        /// rethrows after logging.
        /// </summary>
        private void SaveButton_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
            IEnumerable<Command.Command> m_xCommandsToSave;
            lock (Globals.m_xConfigHandler.m_xConfig.m_lxCommands) {
            m_xCommandsToSave = Globals.m_xConfigHandler.m_xConfig.m_lxCommands
                .Where(x => x.sName == CommandNameTextBlock.Text);
            }
            if (m_xCommandsToSave.Count() > 1)
            {
            CryMessagebox.Create("Guess you are a magician, you have the same command more than once, please delete one manualy from your config file.");
            return;
            }
            else if (m_xCommandsToSave.Count() == 0)
            {
            CryMessagebox.Create("Welp rip dude, cant find the command, guess something unexpected went wrong. Or can you timetravel and delete and save the same command at the same time?");
            return;
            }

            foreach (Command.Command xCommand in m_xCommandsToSave)
            {
            // Starts from the stored interval, so non-timer commands keep their old value. For
            // timers, a TryParse failure (empty text, or a number too large for int such as
            // "99999999999") aborts before any field is changed.
            int iInterval = xCommand.iTimerInterval;
            if ((EFeatureType)FeatureTypeCombobox.SelectedItem == EFeatureType.Timer && !int.TryParse(TimerTimeTextBox.Text, out iInterval))
            {
            CryMessagebox.Create("Check your interval textbox, seems like there is an issue. You know you should only use digits for an interval right? Something like E-9^10 doesnt work.");
            return;
            }
            xCommand.sDescription = CommandDescriptionTextBox.Text;
            xCommand.eFeature = (EFeatureType)FeatureTypeCombobox.SelectedItem;
            xCommand.iTimerInterval = iInterval;
            // The command is always disposed after the edit. It is started again only when its new
            // feature type is Timer, so it picks up the new interval.
            xCommand.Dispose();
            if (xCommand.eFeature == EFeatureType.Timer) xCommand.StartTimer();
            }
            Globals.m_xConfigHandler.SaveSettings();
            SaveEvent?.Invoke(CommandNameTextBlock.Text);
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                throw new Exception(ex.ToString());
            }
        }

        private void DelButton_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
            // The delete event is raised only when the yes/no box returns Yes. Any other answer
            // does nothing.
            if ((CryMessagebox.Create("Are you sure you want to delete the Command" + Environment.NewLine + CommandNameTextBlock.Text + Environment.NewLine + "You can not undo this action!", MessageboxStyle.YesNo)) == MessageboxButton.Yes)
                {
                    DelEvent?.Invoke(CommandNameTextBlock.Text);
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
                CryMessagebox.Create("Could not delete the command.");
            }
        }
    }
}
