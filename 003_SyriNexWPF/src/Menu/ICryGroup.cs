/*
 * Contract for a titled menu group with a numeric ID and an observable collection of content
 * controls.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace SyriNex.WPF.Menu
{
    public interface ICryGroup
    {
        string Title {get;set;}
        uint GroupID {get;set;}
        ObservableCollection<ContentControl> Items { get; set; }
    }
}
