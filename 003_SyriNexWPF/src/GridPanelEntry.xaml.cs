using System.Windows;
using System.Windows.Controls;

namespace SyriNex.WPF
{
	/// <summary>
	/// Interaction logic for GridPanelEntry.xaml
	/// </summary>
	public partial class GridPanelEntry : UserControl
	{
		/// <summary>
		/// Size of the panel in grid cells where:
		/// SX = X
		/// SY = Y
		/// </summary>
		public (int SX, int SY) PanelSize { get; private set; } = (1, 1);
		public GridPanelEntry()
		{
			try
			{
				InitializeComponent();
			}
			catch
			{ throw; }
		}
		public GridPanelEntry((int SX, int SY) Size) : this()
		{
			try
			{
				PanelSize = Size;
				Grid.SetRowSpan(this, Size.SY);
				Grid.SetColumnSpan(this, Size.SX);
			}
			catch
			{
				throw;
			}
		}

		public void SetContent(object xContent)
		{
			try
			{
				MainFrame.Content = xContent;
			}
			catch
			{
				throw;
			}
		}
	}
}
