/*
 * Hosts a list of clickable rows, each holding a row of strings, and turns clicks on those rows
 * into two events. Each command takes the clicked ListBoxItemMvvM as its parameter, checks its
 * type and raises the matching event with this control as sender. Items, header texts, column
 * widths and the header brush are dependency properties, so they can be bound or set from markup.
 * The style comes by name from the styles helper and is applied in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using SyriNex.WPF.Styles;

#region NAMESPACE

namespace SyriNex.WPF
{
    /// <summary>
    /// Child elements written between the control's XAML tags are added to Items instead of
    /// replacing Content, so entries can be listed directly inside the tag.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class ListBoxMvvM : ContentControl
    {

        #region EVENTS

        /// <summary>
        /// Invoked when the ItemLeftClickedCommand is invoked.
        /// </summary>
        public event EventHandler<ListBoxItemMvvM> ItemLeftClicked;
        /// <summary>
        /// Invoked when the ItemRightClickedCommand is invoked.
        /// </summary>
        public event EventHandler<ListBoxItemMvvM> ItemRightClicked;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// <para>Type: <see cref="ObservableCollection{T}"/></para>
        /// <para>Element 1: <see cref="ListBoxItemMvvM"/></para>
        /// This is the items of the List View.
        /// </summary>
        public ObservableCollection<ListBoxItemMvvM> Items
        {
            get { return (ObservableCollection<ListBoxItemMvvM>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }
        /// <summary>
        /// Registered with no default value, so Items starts null; the constructor gives every
        /// instance its own collection, which keeps instances from sharing one list as they would
        /// if a collection were the default in the metadata.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(nameof(Items), typeof(ObservableCollection<ListBoxItemMvvM>), typeof(ListBoxMvvM), new PropertyMetadata());


        /// <summary>
        /// <para>Type: <see cref="GridLength"/></para>
        /// This is the width of the first column of the grouping.
        /// The first element is for the first line.
        /// </summary>
        public GridLength GroupColumn1Width
        {
            get { return (GridLength)GetValue(GroupColumn1WidthProperty); }
            set { SetValue(GroupColumn1WidthProperty, value); }
        }
        /// <summary>
        /// Both column widths default to one star, so where the two are used together as star
        /// widths they split the space evenly, for example 100 and 100 pixels out of 200.
        /// </summary>
        public static readonly DependencyProperty GroupColumn1WidthProperty = DependencyProperty.Register(nameof(GroupColumn1Width), typeof(GridLength), typeof(ListBoxMvvM), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));


        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// The text for the first column of the header column.
        /// The first element is for the first line.
        /// </summary>
        public string Column1Text
        {
            get { return (string)GetValue(Column1TextProperty); }
            set { SetValue(Column1TextProperty, value); }
        }
        public static readonly DependencyProperty Column1TextProperty = DependencyProperty.Register(nameof(Column1Text), typeof(string), typeof(ListBoxMvvM), new PropertyMetadata(string.Empty));


        /// <summary>
        /// <para>Type: <see cref="GridLength"/></para>
        /// This is the width of the second column of the grouping.
        /// The first element is for the first line.
        /// </summary>
        public GridLength GroupColumn2Width
        {
            get { return (GridLength)GetValue(GroupColumn2WidthProperty); }
            set { SetValue(GroupColumn2WidthProperty, value); }
        }
        public static readonly DependencyProperty GroupColumn2WidthProperty = DependencyProperty.Register(nameof(GroupColumn2Width), typeof(GridLength), typeof(ListBoxMvvM), new PropertyMetadata(new GridLength(1, GridUnitType.Star)));


        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// The text for the second column of the header column.
        /// The first element is for the first line.
        /// </summary>
        public string Column2Text
        {
            get { return (string)GetValue(Column2TextProperty); }
            set { SetValue(Column2TextProperty, value); }
        }
        public static readonly DependencyProperty Column2TextProperty = DependencyProperty.Register(nameof(Column2Text), typeof(string), typeof(ListBoxMvvM), new PropertyMetadata(string.Empty));


        /// <summary>
        /// <para>Type: <see cref="Brush"/></para>
        /// This is the background of the header grouping.
        /// </summary>
        public Brush HeaderBackground
        {
            get { return (Brush)GetValue(HeaderBackgroundProperty); }
            set { SetValue(HeaderBackgroundProperty, value); }
        }
        /// <summary>
        /// The default brush in the metadata is created once and shared by every instance that does
        /// not set its own.
        /// </summary>
        public static readonly DependencyProperty HeaderBackgroundProperty = DependencyProperty.Register(nameof(HeaderBackground), typeof(Brush), typeof(ListBoxMvvM), new PropertyMetadata(Extensions.BrushFromHex("#FF404040")));

        #endregion

        #region COMMANDS

        /// <summary>
        /// This is the command when the item is left clicked. Passes the ListBoxItemMvvM so the action knows where it was clicked.
        /// </summary>
        public CryCommand ItemLeftClickedCommand { get; }
        /// <summary>
        /// This is the command when the item is right clicked. Passes the ListBoxItemMvvM so the action knows where it was clicked.
        /// </summary>
        public CryCommand ItemRightClickedCommand { get; }

        #endregion


        #region METHODS

        /// <summary>
        /// Constructor. Starts all commands and the ObservableCollection. Also parses in the style from the Styles Resource Dictionary.
        /// </summary>
        public ListBoxMvvM()
        {
            Items = new ObservableCollection<ListBoxItemMvvM>();

            // The parameter is tested with a type pattern, so null or any other object is ignored
            // without raising the event; the second delegate always returns true, so the command
            // is always enabled.
            ItemLeftClickedCommand = new CryCommand(
                    (e) =>
                    {
                        if(e is not ListBoxItemMvvM typedE)
                            return;

                        // With no subscribers the null-conditional invoke makes the click do
                        // nothing.
                        ItemLeftClicked?.Invoke(this, typedE);
                    },
                    () =>
                    {
                        return true;
                    }
                );

            // Same pattern as the left-click command, but raises ItemRightClicked.
            ItemRightClickedCommand = new CryCommand(
    (e) =>
    {
        if (e is not ListBoxItemMvvM typedE)
            return;

        ItemRightClicked?.Invoke(this, typedE);
    },
    () =>
    {
        return true;
    }
);


            // Set as a local value, so this style replaces any implicit style for ListBoxMvvM
            // unless a caller assigns Style again after construction.
            Style = StyleLoaderHelper.GetStyle(nameof(ListBoxMvvM), "ListBoxMvvMStyle");
            // Forces the template to be built now, so its parts exist straight after the
            // constructor rather than only at the first layout pass.
            ApplyTemplate();
        }

        #endregion
    }
}

#endregion
