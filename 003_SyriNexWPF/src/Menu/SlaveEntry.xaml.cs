/*
 * Hosts a single child control inside MainFrame. If no child was passed to the constructor, Show
 * asks for one through RequestControl with the owning master. The first control supplied is kept
 * and shown again later. Back and refresh navigation in the frame are cancelled. Dispose drops the
 * child and empties the frame.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace SyriNex.WPF.Menu
{
    /// <summary>
    /// Interaktionslogik für SlaveEntry.xaml
    /// </summary>
    public partial class SlaveEntry : UserControl, IDisposable
    {
        private MasterEntry m_xMaster;

        private Control m_xChild;

        /// <summary>
        /// Handlers fill in Slave on the passed arguments; this is only raised when no child exists
        /// yet.
        /// </summary>
        public event Action<RequestSlaveControlEventArgs> RequestControl = (d) => { };

        public Control Child
        {
            get { return m_xChild; }
        }

        public SlaveEntry(MasterEntry Master, Control Child)
        {
            InitializeComponent();
            m_xMaster = Master;
            m_xChild = Child;
        }

        internal void Show()
        {
            try
            {
                if (m_xChild == null)
                {
                    RequestSlaveControlEventArgs cArgs = new RequestSlaveControlEventArgs(m_xMaster);
                    RequestControl(cArgs);
                    // With no handler setting Slave, Show throws and the frame is left unchanged.
                    if (cArgs.Slave == null)
                        throw new ArgumentNullException("No slave control set to display");
                    else
                        m_xChild = cArgs.Slave;
                }
                MainFrame.Content = m_xChild;
                m_xChild.Focus();
            }
            catch
            {
                throw;
            }
        }

        private void MainFrame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Cancelling these keeps the frame on the hosted control instead of returning to
            // earlier frame content.
            if (e.NavigationMode == NavigationMode.Back || e.NavigationMode == NavigationMode.Refresh)
                e.Cancel = true;
        }

        public void Dispose()
        {
            m_xChild = null;
            if (MainFrame != null)
                MainFrame.Content = null;
        }
    }
}
