/*
 * Delegate signature for click events on file explorer tile items.
 */
namespace SyriNex.WPF
{
    public delegate void IOClickEventHandler(FileExplorerTile.Item item, IOClickEventArgs e);
}
