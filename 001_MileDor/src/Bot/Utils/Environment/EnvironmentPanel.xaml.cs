/*
 * Shows one checkbox per processor thread and lets the user change the process's CPU affinity.
 * FillThreadPanel reads the stored affinity string on the UI dispatcher and builds the checkboxes,
 * while the save handler turns the checkbox states back into a string, validates and stores it,
 * then applies the stored value to the running process. Both directions reverse the string, so
 * thread i matches the i-th character from the string's end.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace MileDor.Bot.Utils.Environment
{
    /// <summary>
    /// Interaction logic for EnvironmentPanel.xaml
    /// </summary>
    public partial class EnvironmentPanel : System.Windows.Controls.UserControl
    {
        public EnvironmentPanel()
        {
            this.InitializeComponent();
        }

        internal void FillThreadPanel()
        {
            try
            {
                this.Dispatcher.Invoke(delegate ()
                {
                    // Clears earlier boxes so that calling this again does not add duplicates.
                    this.ThreadWrapPanel.Children.RemoveRange(0, this.ThreadWrapPanel.Children.Count);

                    // Reversing puts the last character at index 0, so "0011" becomes "1100":
                    // threads 0 and 1 are unchecked and threads 2 and 3 are checked.
                    char[] affinity = Globals.m_xEnvironmentController.GetAffinity().Reverse().ToArray();

                    for (int i = 0; i < affinity.Count(); i++)
                    {
                        SyriNex.WPF.CheckBox check_box = new SyriNex.WPF.CheckBox
                        {
                            Name = "thread" + i.ToString(),
                            InfoText = "Thread " + i.ToString(),
                            CheckStatusSilent = affinity[i] == '1' ? SyriNex.WPF.CheckState.Unchecked : SyriNex.WPF.CheckState.Checked
                        };

                        this.ThreadWrapPanel.Children.Add(check_box);
                    }
                });
            }
            catch(Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), ex);

                // Rethrows with the method name added, so the caller still sees the failure after
                // it has been logged.
                throw new Exception(ex.ToString() + "\n" + System.Reflection.MethodInfo.GetCurrentMethod().Name);
            }
        }

        private void SaveButton_ButtonClicked(object sender, EventArgs e)
        {
            try
            {
                string affinity = "";

                // Children are read in panel order, which is thread order, and any control that is
                // not a CheckBox is skipped.
                foreach (System.Windows.Controls.Control control in this.ThreadWrapPanel.Children)
                {
                    if (control is SyriNex.WPF.CheckBox)
                        affinity += (((SyriNex.WPF.CheckBox)control).CheckStatus == SyriNex.WPF.CheckState.Checked ? 0 : 1).ToString();
                }

                // Undoes the reversal, so boxes unchecked, unchecked, checked, checked give "1100"
                // and then "0011".
                affinity = new string(affinity.Reverse().ToArray());

                if (Globals.m_xEnvironmentController.Validate(affinity, out char[] mask))
                {
                    Globals.m_xEnvironmentController.SetAffinity(affinity);
                    Globals.m_xEnvironmentController.Save();
                }
                else
                    SyriNex.CryMessagebox.Create("Could not save the new thread count, since it was not valid.");

                try
                {
                    // Applies the stored affinity even if validation failed, parsing it as base 2,
                    // so "0011" becomes the mask 3.
                    System.Diagnostics.Process.GetCurrentProcess().ProcessorAffinity = (System.IntPtr)Convert.ToInt32(Globals.m_xEnvironmentController.GetAffinity(), 2);
                }
                catch (Exception ex)
                {
                    Globals.m_xLogHandler.LogError(ex.ToString());
                    SyriNex.CryMessagebox.Create("Could not set the process affinty, please restart the bot. Not being able to set this state can cause major issues.");
                }
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                Globals.m_xExceptionManager.AddException(System.Reflection.MethodInfo.GetCurrentMethod(), ex);

                SyriNex.CryMessagebox.Create("Something went wrong while saving the new affinity.");
            }
        }
    }
}
