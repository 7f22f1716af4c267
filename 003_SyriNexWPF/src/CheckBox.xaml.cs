/*
 * A round check box made as a user control, whose state is held in _eCheckState and shown by
 * hiding or showing CheckElipse. The state can be set in two ways: CheckStatus raises
 * CheckStatusChanged when the value really changes, while CheckStatusSilent changes it without any
 * event. A mouse-up on the ellipse toggles the state through CheckStatus, so CheckStatusChanged
 * fires first and CheckBoxItemClicked after it. The other properties pass colour and font size
 * through to the named XAML elements.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyriNex.WPF
{
    /// <summary>
    /// Interaction logic for CheckBox.xaml
    /// </summary>
    public partial class CheckBox : UserControl
    {
        #region CustomProperties
        [Description("InfoText")]
        [Category("Options")]
        [RefreshProperties(RefreshProperties.Repaint)]
        [Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design", "System.Drawing.Design.UITypeEditor")]
        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }
        /// <summary>
        /// The default is an empty string. Only this property is a dependency property; the rest
        /// are plain wrappers around the child elements.
        /// </summary>
        public static DependencyProperty InfoTextProperty = DependencyProperty.Register("InfoText", typeof(string),
            typeof(CheckBox), new PropertyMetadata(""));

        /// <summary>
        /// To set the CheckStatus without raising the 'CheckStatusChanged' event
        /// </summary>
        [Description("CheckStateSilent")]
        [Category("Options")]
        [RefreshProperties(RefreshProperties.Repaint)]
        public CheckState CheckStatusSilent 
        {
            get
            {
                try
                {
                    // Any value other than Checked reads back as Unchecked, so the getter only
                    // ever returns these two states.
                    return _eCheckState == CheckState.Checked ? CheckState.Checked : CheckState.Unchecked;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return CheckState.Unchecked;
                }
            }
            set
            {
                try
                {
                    // No event fires here, so code that listens to CheckStatusChanged will not see
                    // changes made through this property.
                    _eCheckState = value;
                    CheckElipse.Visibility = _eCheckState == CheckState.Checked ? Visibility.Visible : Visibility.Collapsed;
                    UpdateLayout();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }

        }

        [Description("CheckState")]
        [Category("Options")]
        public CheckState CheckStatus
        {
            get
            {
                try
                {
                    return _eCheckState == CheckState.Checked ? CheckState.Checked : CheckState.Unchecked;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                    return CheckState.Unchecked;
                }
            }
            set
            {
                try
                {
                    // The old state is kept so that the event fires only on a real change. Setting
                    // the same value twice raises it at most once.
                    CheckState eLastState = _eCheckState;
                    _eCheckState = value;
                    CheckElipse.Visibility = _eCheckState == CheckState.Checked ? Visibility.Visible : Visibility.Collapsed;
                    // The event starts as an empty delegate, so the null check only matters if
                    // every handler, including that empty one, has been removed.
                    if (CheckStatusChanged != null && _eCheckState != eLastState)
                        CheckStatusChanged(this, new EventArgs());
                    UpdateLayout();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        [Description("CheckColor")]
        [Category("Options")]
        public Brush CheckColor
        {
            // These properties read and write the XAML elements directly, so they do not take part
            // in data binding or styling the way InfoText does.
            get { return CheckElipse.Fill; }
            set 
            {
                this.CheckElipse.Fill = value;
                UpdateLayout();
            }
        }

        [Description("BackgroundColorCheck")]
        [Category("Options")]
        public Brush BackgroundColorCheck
        {
            get { return CheckCanvas.Background; }
            set
            {
                this.CheckCanvas.Background = value;
                UpdateLayout();
            }
        }
        
        [Description("TextFontSize")]
        [Category("Options")]
        public double TextFontSize
        {
            get { return InfoTextbox.FontSize; }
            set
            {
                this.InfoTextbox.FontSize = Convert.ToDouble(value);
                UpdateLayout();
            }
        }

        /// <summary>
        /// The state of the CheckBox
        /// </summary>
        CheckState _eCheckState = CheckState.Unchecked;
    #endregion

        #region EventHandlers
        /// <summary>
        /// This fires on every click on the ellipse, after the state has been toggled, and carries
        /// the MouseButtonEventArgs passed in as EventArgs.
        /// </summary>
        [Browsable(true)]
        [Category("Options")]
        public event EventHandler CheckBoxItemClicked = delegate { };

        /// <summary>
        /// This fires only from the CheckStatus setter and only when the stored state changes.
        /// </summary>
        [Browsable(true)]
        [Category("Options")]
        public event EventHandler CheckStatusChanged = delegate { };

        #endregion

        /// <summary>
        /// WPF skips hit testing on a panel whose Background is null, so without the transparent
        /// fill, clicks on the empty parts of the canvas would not register.
        /// </summary>
        public CheckBox()
        {
            InitializeComponent();

            //To guarantee that the background is transparent to get the correct mouse state
            if (CheckCanvas.Background == null)
                CheckCanvas.Background = Brushes.Transparent;
        }

        /// <summary>
        /// Event handler for the clicking on the Checkbox. Execute an external event delegate if needed.
        /// </summary>
        private void OuterElipse_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            //Toggle the check state
            if (this.CheckStatus == CheckState.Unchecked)
                this.CheckStatus = CheckState.Checked;
            else
                this.CheckStatus = CheckState.Unchecked;

            //Execute the external event handler
            CheckBoxItemClicked?.Invoke(this, e);

        }
    }
}
