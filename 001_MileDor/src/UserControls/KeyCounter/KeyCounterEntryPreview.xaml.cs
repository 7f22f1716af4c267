/*
 * A sample key tile that lets the user pick its background: a click prompts for a hex color,
 * validates and completes it, writes the resulting brush into the shared key counter design
 * settings and shows it on the tile.
 */
using System;
using SyriNex;
using SyriNex.Core;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MileDor.UserControls.KeyCounter
{
    /// <summary>
    /// Interaction logic for KeyCounterEntryPreview.xaml
    /// </summary>
    public partial class KeyCounterEntryPreview : UserControl
    {
        public KeyCounterEntryPreview()
        {
            try { 
                InitializeComponent();
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        private void MainGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try { 
                // The prompt returns the entered text and the pressed button; only the text is
                // used.
                ValueTuple<string?, MessageboxButton> result = SyriNex.CryMessagebox.CreateTextBox("Set Color in Form of FF353535, "+
                    "the # will be set automaticly. The value has to be 6-8 chars, if FF not set the color will always be max brightness, which is FF as well.", 8);

                string sText = result.Item1;

                // Validate string
                ValueTuple<bool, string> res = Tools.ValidateStringToHexBrush(sText);

                // On a failed check the validator's message is shown and nothing is changed.
                if (!res.Item1)
                {
                    CryMessagebox.Create(res.Item2);
                    return;
                }

                // Validation successful
                Tools.CompleteHexBrush(ref sText);
                
                // BrushConverter parses the completed hex string; the cast assumes it yields a
                // solid color.
                Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KeyBGColor = (SolidColorBrush)new BrushConverter().ConvertFrom(sText);

                this.MainGrid.Background = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KeyBGColor;
            }
            catch (Exception ex)
            {
                Globals.m_xLogHandler.LogError(ex.ToString());
                // Errors are logged and reported with a generic message instead of escaping the
                // event handler.
                CryMessagebox.Create("Something went wrong.");
            }
        }
    }
}
