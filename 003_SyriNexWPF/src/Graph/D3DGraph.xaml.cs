using System.Windows.Controls;

namespace SyriNex.WPF.Graph
{
    /// <summary>
    /// Interaction logic for D3DGraph.xaml
    /// </summary>
    public partial class D3DGraph : UserControl
    {
        public D3DGraph()
        {
            InitializeComponent();
        }
    }
}
