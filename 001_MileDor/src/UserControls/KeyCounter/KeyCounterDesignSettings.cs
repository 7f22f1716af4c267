/*
 * Holds the default brushes for a key counter's backgrounds and text, as internal fields that
 * JsonProperty opts into Newtonsoft.Json serialization.
 */
using System.Windows.Media;
using Newtonsoft.Json;

namespace MileDor.UserControls.KeyCounter
{
    internal class KeyCounterDesignSettings
    {
        [JsonProperty]
        internal Brush m_KeyBGColor = new SolidColorBrush(Color.FromArgb(255 , 53 ,53 ,53));

        [JsonProperty]
        internal Brush m_InfoBGColor = new SolidColorBrush(Color.FromArgb(255, 85, 85, 85));
        
        [JsonProperty]
        internal Brush m_WrapPanelBGColor = new SolidColorBrush(Color.FromArgb(255, 85, 85, 85));

        [JsonProperty]
        internal Brush m_KpsForeground = Brushes.White;

        [JsonProperty]
        internal Brush m_TotalForeground = Brushes.White;

        [JsonProperty]
        internal Brush m_KeyForeground = Brushes.White;

    }
}
