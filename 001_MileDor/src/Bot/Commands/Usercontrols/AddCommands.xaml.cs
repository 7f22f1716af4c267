/*
 * Collects a feature type, name and description, plus a time for timers. After checking that the
 * required fields are filled and the name is not yet in the config's command list, it raises
 * AddCommandEvent with a new Command; subscribers do the actual adding. The type combobox lists
 * every EFeatureType value and shows the time box only for Timer, and the time box strips
 * non-digits as the user types. The close button only hides the control, so entered text stays.
 */
using MileDor.Bot.Command;
using MileDor.Bot.Utils;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;

namespace MileDor.Bot.Commands.Usercontrols
{
    /// <summary>
    /// Interaction logic for AddCommands.xaml
    /// </summary>
    public partial class AddCommands : UserControl
    {
        internal event Utils.EventHandler.CommandEvent AddCommandEvent;

        public AddCommands()
        {
            try
            {
                InitializeComponent();

                // Lists every EFeatureType value and preselects the first, so SelectedItem is set
                // from the start.
                FeatureTypeCombobox.ItemsSource = Enum.GetValues(typeof(EFeatureType));
                FeatureTypeCombobox.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), e);
                SyriNex.CryMessagebox.Create("Couldnt show the Add Command UI");
            }
        }

        private void FeatureTypeCombobox_SelectionChanged(object sender, EventArgs e)
        {
            try
            {
                // Only Timer needs a time; Hidden keeps the box's layout space instead of
                // collapsing it.
                if ((EFeatureType)FeatureTypeCombobox.SelectedValue == EFeatureType.Timer)
                {
                    TimerTimeTextBox.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    TimerTimeTextBox.Visibility = System.Windows.Visibility.Hidden;
                }
            }
            catch (Exception s)
            {
                Globals.m_xLogHandler.LogError(s.ToString());
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), s);
                SyriNex.CryMessagebox.Create("Something went wrong.");
            }
        }

        private void TimerTimeTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // "6a0" becomes "60". Writing Text raises this handler again, and that pass finds
                // no non-digit and stops.
                if (System.Text.RegularExpressions.Regex.Match(TimerTimeTextBox.Text, @"\D").Success)
                {
                    if (TimerTimeTextBox.Text.Length > 0)
                    {
                        TimerTimeTextBox.Text = System.Text.RegularExpressions.Regex.Replace(TimerTimeTextBox.Text, @"\D", "");
                    }
                }
            }
            catch (Exception s)
            {
                Globals.m_xLogHandler.LogError(s.ToString());
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), s);
                SyriNex.CryMessagebox.Create("Something went wrong while checking the time in your textbox.");
            }
        }

        private void AddButton_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            try
            {
                // Takes the lock _CheckMessage uses while scanning commands; it is released before
                // the event is raised.
                lock (Globals.m_xConfigHandler.m_xConfig.m_lxCommands)
                {
                    if (FeatureTypeCombobox.SelectedItem == null || string.IsNullOrWhiteSpace(CommandNameTextBox.Text) || string.IsNullOrWhiteSpace(CommandDescriptionTextBox.Text))
                    {
                        SyriNex.CryMessagebox.Create("Please fill all boxes before you create the command, creating an empty command can result in unwanted behavior.");
                        return;
                    }

                    if ((EFeatureType)FeatureTypeCombobox.SelectedItem == EFeatureType.Timer && string.IsNullOrWhiteSpace(TimerTimeTextBox.Text))
                    {
                        // Only emptiness is checked here; the digit filter keeps the text numeric,
                        // and any positive value is accepted.
                        SyriNex.CryMessagebox.Create("Please fill the timer textbox, this should never be 1 or lower, i would recommend a time above 60 seconds");
                        return;
                    }

                    // Case-sensitive comparison on the trimmed name, so "!Hi" passes when "!hi"
                    // exists, although chat matching ignores case.
                    if (Globals.m_xConfigHandler.m_xConfig.m_lxCommands.Any(x => x.sName == CommandNameTextBox.Text.Trim()))
                    {
                        SyriNex.CryMessagebox.Create("You can not create a command with the same name twice! " + CommandNameTextBox.Text.Trim() + " already exists!");
                        return;
                    }
                }

                if ((EFeatureType)FeatureTypeCombobox.SelectedItem == EFeatureType.Timer)
                {
                    // A digit string too long for int makes int.Parse throw, which the catch below
                    // reports.
                    AddCommandEvent?.Invoke(new Command.Command((EFeatureType)FeatureTypeCombobox.SelectedItem, CommandNameTextBox.Text.Trim(), CommandDescriptionTextBox.Text.Trim(), int.Parse(TimerTimeTextBox.Text.Trim())));
                }
                else
                {
                    AddCommandEvent?.Invoke(new Command.Command((EFeatureType)FeatureTypeCombobox.SelectedItem, CommandNameTextBox.Text.Trim(), CommandDescriptionTextBox.Text.Trim()));
                }
            }
            catch (Exception s)
            {
                Globals.m_xLogHandler.LogError(s.ToString());
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), s);
                SyriNex.CryMessagebox.Create("Something went wrong while creating the command, please try again.");
            }
        }

        private void Button_PreviewMouseLeftButtonUp(object sender, EventArgs e)
        {
            try
            {
                // Hides the control instead of removing it, so reopening shows the previous input.
                Visibility = System.Windows.Visibility.Hidden;
            }
            catch (Exception s)
            {
                Globals.m_xLogHandler.LogError(s.ToString());
                Globals.m_xExceptionManager.AddException(MethodInfo.GetCurrentMethod(), s);
            }
        }
    }
}
