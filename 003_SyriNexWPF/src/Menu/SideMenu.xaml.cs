/*
 * Builds a side menu of MenuEntry controls in two stacks, TopStackPanel and BottomStackPanel,
 * which come from the XAML loaded in the constructor. Each public Add overload creates an entry
 * named after its text and hands it to a private helper. The helper subscribes the entry's click
 * event and appends it to its panel. Clicks are re-raised through the menu's own MenuItemClicked,
 * and GetItemByName finds entries again by turning the search text into a name the same way.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace SyriNex.WPF.Menu
{
    /// <summary>
    /// Interaction logic for SideMenu.xaml
    /// </summary>
    public partial class SideMenu : UserControl
    {
        /// <summary>
        /// The name and hidden info from the clicked entry are passed through unchanged; the
        /// attributes show the event in the designer's property grid under "Options".
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("Options")]
        public event Action<string, string> MenuItemClicked;

        public SideMenu()
        {
            // This loads the XAML that defines TopStackPanel and BottomStackPanel, which every Add
            // and lookup method uses.
            InitializeComponent();
        }

        /// <summary>
        /// The three public top overloads differ only in the type of the second argument, which
        /// goes to the matching MenuEntry constructor.
        /// </summary>
        public void AddEntryTop(string sInfoText, ImageSource xInfoImage = null, System.Windows.Visibility visibility = System.Windows.Visibility.Visible, bool bShowSeperator = true, string sHiddenInfo = "")
        {
            // Name comes from ToEntryName, so "Save File" becomes "Save_File"; Stretch lets the
            // entry fill the panel's width.
            MenuEntry xMenu = new MenuEntry(sInfoText, xInfoImage, bShowSeperator, sHiddenInfo)
            {
                Name = ToEntryName(sInfoText),
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Visibility = visibility
            };
            AddEntryTop(xMenu);
        }

        public void AddEntryTop(string sInfoText, ImageBrush xInfoImage = null, System.Windows.Visibility visibility = System.Windows.Visibility.Visible, bool bShowSeperator = true, string sHiddenInfo = "")
        {
            MenuEntry xMenu = new MenuEntry(sInfoText, xInfoImage, bShowSeperator, sHiddenInfo)
            {
                Name = ToEntryName(sInfoText),
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Visibility = visibility
            };
            AddEntryTop(xMenu);
        }

        /// <summary>
        /// This overload passes a default background brush instead of an image.
        /// </summary>
        public void AddEntryTop(string sInfoText, Brush xBGDefaultColor = null, System.Windows.Visibility visibility = System.Windows.Visibility.Visible, bool bShowSeperator = true, string sHiddenInfo = "")
        {
            MenuEntry xMenu = new MenuEntry(sInfoText, xBGDefaultColor, bShowSeperator, sHiddenInfo)
            {
                Name = ToEntryName(sInfoText),
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Visibility = visibility
            };
            AddEntryTop(xMenu);
        }

        /// <summary>
        /// The handler is attached before the entry joins the panel, so its clicks always reach
        /// MenuEntry_MenuItemClicked; nothing here removes entries or detaches handlers.
        /// </summary>
        private void AddEntryTop(MenuEntry xMenuEntry)
        {
            xMenuEntry.MenuItemClicked += MenuEntry_MenuItemClicked;
            TopStackPanel.Children.Add(xMenuEntry);
        }

        /// <summary>
        /// This mirrors the AddEntryTop overloads but the entries go into BottomStackPanel.
        /// </summary>
        public void AddEntryBottom(string sInfoText, ImageSource xInfoImage = null, System.Windows.Visibility visibility = System.Windows.Visibility.Visible, bool bShowSeperator = true, string sHiddenInfo = "")
        {
            MenuEntry xMenu = new MenuEntry(sInfoText, xInfoImage, bShowSeperator, sHiddenInfo)
            {
                Name = ToEntryName(sInfoText),
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Visibility = visibility
            };
            AddEntryBottom(xMenu);
        }

        public void AddEntryBottom(string sInfoText, ImageBrush xInfoImage = null, System.Windows.Visibility visibility = System.Windows.Visibility.Visible, bool bShowSeperator = true, string sHiddenInfo = "")
        {
            MenuEntry xMenu = new MenuEntry(sInfoText, xInfoImage, bShowSeperator, sHiddenInfo)
            {
                Name = ToEntryName(sInfoText),
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Visibility = visibility
            };
            AddEntryBottom(xMenu);
        }

        public void AddEntryBottom(string sInfoText, Brush xBGDefaultColor = null, System.Windows.Visibility visibility = System.Windows.Visibility.Visible, bool bShowSeperator = true, string sHiddenInfo = "")
        {
            MenuEntry xMenu = new MenuEntry(sInfoText, xBGDefaultColor, bShowSeperator, sHiddenInfo)
            {
                Name = ToEntryName(sInfoText),
                VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
                Visibility = visibility
            };
            AddEntryBottom(xMenu);
        }

        private void AddEntryBottom(MenuEntry xMenuEntry)
        {
            xMenuEntry.MenuItemClicked += MenuEntry_MenuItemClicked;
            BottomStackPanel.Children.Add(xMenuEntry);
        }

        /// <summary>
        /// The search text is converted with ToEntryName so it matches how names were stored. The
        /// top panel is searched before the bottom one, and the first match wins. "Save-File" and
        /// "Save File" both map to "Save_File", so they find the same entry. Children that are not
        /// MenuEntry are skipped, and null is returned when nothing matches.
        /// </summary>
        public MenuEntry GetItemByName(string sName)
        {
            foreach (object xMenu in TopStackPanel.Children)
            {
                if (xMenu is MenuEntry xMenuEntryTop && xMenuEntryTop.Name == ToEntryName(sName))
                {
                    return xMenuEntryTop;
                }
            }
            foreach (object xMenu in BottomStackPanel.Children)
            {
                if (xMenu is MenuEntry xMenuEntryTop && xMenuEntryTop.Name == ToEntryName(sName))
                {
                    return xMenuEntryTop;
                }
            }
            return null;
        }

        private static string ToEntryName(string sText)
        {
            // A null text throws a NullReferenceException here, so both adding and lookup need
            // non-null text.
            char[] xChars = sText.ToCharArray();
            for (int i = 0; i < xChars.Length; i++)
            {
                // IsLetterOrDigit accepts Unicode letters too, so only other characters such as
                // spaces and punctuation become underscores.
                if (!char.IsLetterOrDigit(xChars[i]) && xChars[i] != '_')
                {
                    xChars[i] = '_';
                }
            }
            string sResult = new string(xChars);
            // A leading digit gets an underscore prefix, e.g. "3D View" becomes "3D_View" and then
            // "_3D_View". An empty text stays empty.
            return sResult.Length > 0 && char.IsDigit(sResult[0]) ? "_" + sResult : sResult;
        }

        private void MenuEntry_MenuItemClicked(string sName, string sHiddenInfo)
        {
            // The null-conditional call makes a click with no outside subscribers a no-op.
            this.MenuItemClicked?.Invoke(sName, sHiddenInfo);
        }
    }
}
