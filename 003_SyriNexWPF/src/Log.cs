/*
 * Shows a list of LogItem entries and can cap its length. _RemoveItems trims the list whenever the
 * Items collection is replaced, its contents change or MaxEntries changes. The Items callback
 * moves the CollectionChanged subscription from the old collection to the new one, so only the
 * current list is watched. ShowTime, ShowHeader, TimeFormat and the per-entry border thickness are
 * dependency properties for the template.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Collections.Specialized;
using SyriNex.WPF.Styles;

#region NAMESPACE

namespace SyriNex.WPF
{
    [ContentProperty(nameof(Items))]
    public class Log : ContentControl
    {

        /// <summary>
        /// <para>Type: <see cref="ObservableCollection{T}"/>.</para>
        /// <para>Element 1: <see cref="LogItem"/></para>
        /// This is the content for the contents. You can swap to a View by changing the template or adding a item DataTemplate
        /// </summary>
        public ObservableCollection<LogItem> Items
        {
            get => (ObservableCollection<LogItem>)GetValue(ItemsProperty);
            set => SetValue(ItemsProperty, value);
        }
        /// <summary>
        /// Registered with a null default, so the first assignment in the constructor goes from
        /// null to a new collection and subscribes to it; assigning a collection later unsubscribes
        /// the old one, subscribes the new one and trims it right away.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(nameof(Items), typeof(ObservableCollection<LogItem>), typeof(Log), new PropertyMetadata(new PropertyChangedCallback((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        {
            if (d is not Log log)
                return;

            if (e.OldValue is ObservableCollection<LogItem> oldItems)
            {
                oldItems.CollectionChanged -= log.LogItems_CollectionChanged;
            }

            if (e.NewValue is ObservableCollection<LogItem> newItems)
            {
                newItems.CollectionChanged += log.LogItems_CollectionChanged;
            }

            log._RemoveItems();
        })));

        /// <summary>
        /// <para>Type: <see cref="uint"></see></para>
        /// The max amount of log entries allowed. When that amount is surpassed older entries will
        /// vanish to make room for new ones. Set to 0 for infinite.
        /// </summary>
        public uint MaxEntries
        {
            get { return (uint)GetValue(MaxEntriesProperty); }
            set { SetValue(MaxEntriesProperty, value); }
        }
        /// <summary>
        /// Lowering MaxEntries trims the current items at once; the default of 0 means no limit,
        /// and the uint type rules out negative values.
        /// </summary>
        public static readonly DependencyProperty MaxEntriesProperty = DependencyProperty.Register(nameof(MaxEntries), typeof(uint), typeof(Log), new PropertyMetadata(0u, new PropertyChangedCallback((DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        {
            if (d is not Log log)
                return;

            log._RemoveItems();
        })));

        /// <summary>
        /// <para>Type: <see cref="bool"/></para>
        /// Wether to show the time in the log or wether to hide it.
        /// </summary>
        public bool ShowTime
        {
            get { return (bool)GetValue(ShowTimeProperty); }
            set { SetValue(ShowTimeProperty, value); }
        }
        public static readonly DependencyProperty ShowTimeProperty = DependencyProperty.Register(nameof(ShowTime), typeof(bool), typeof(Log), new PropertyMetadata(true));

        /// <summary>
        /// <para>Type: <see cref="bool"/></para>
        /// Wether to show the header in the log or wether to hide it.
        /// </summary>
        public bool ShowHeader
        {
            get { return (bool)GetValue(ShowHeaderProperty); }
            set { SetValue(ShowHeaderProperty, value); }
        }
        public static readonly DependencyProperty ShowHeaderProperty = DependencyProperty.Register(nameof(ShowHeader), typeof(bool), typeof(Log), new PropertyMetadata(true));

        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// THe time format for the log that is shown. Refer to <see href="https://learn.microsoft.com/en-us/dotnet/standard/base-types/custom-date-and-time-format-strings"/>
        /// for more information on the formats.
        /// </summary>
        public string TimeFormat
        {
            get { return (string)GetValue(TimeFormatProperty); }
            set { SetValue(TimeFormatProperty, value); }
        }
        /// <summary>
        /// Default pattern for the time column; any custom date and time format string can be set
        /// instead.
        /// </summary>
        public static readonly DependencyProperty TimeFormatProperty = DependencyProperty.Register(nameof(TimeFormat), typeof(string), typeof(Log), new PropertyMetadata("yyyy/MM/dd hh:mm:ss.fff"));

        /// <summary>
        /// <para>Type: <see cref="Thickness"/></para>
        /// The thickness between each time entry in the log
        /// </summary>
        public new Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }
        /// <summary>
        /// Declared with new, so it hides Control.BorderThickness: setting it through a Log
        /// reference, as the constructor does, changes this property, while code holding a Control
        /// reference sets the inherited one.
        /// </summary>
        public static new readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register(nameof(BorderThickness), typeof(Thickness), typeof(Log), new PropertyMetadata(new Thickness(1)));


        #region METHODS
        /// <summary>
        /// Constructor. This starts up the log and loads the theme until I make them load automatically.
        /// </summary>
        public Log()
        {
            // Local values beat style setters, so the loaded style cannot override this
            // background, thickness or brush.
            Background = StaticValues.BackgroundDefaultColor;
            BorderThickness = new Thickness(1);
            BorderBrush = StaticValues.BorderDefaultColor;

            // Assigning the collection triggers the Items callback, which subscribes to it;
            // MaxEntries is still 0 here, so nothing is trimmed.
            Items = new ObservableCollection<LogItem>();

            // Sets the style of the Control
            Style = StyleLoaderHelper.GetStyle(nameof(Log), "LogStyle");
            ApplyTemplate();
        }

        private void _RemoveItems()
        {
            // Trims from the end of the collection until Count equals MaxEntries, keeping the
            // entries at the lowest indexes. Example with MaxEntries 3: adding a fourth item makes
            // Count 4, i starts at 3, RemoveAt(3) drops the last item, and the loop ends at i = 2.
            // When Count already equals MaxEntries, the loop body never runs.
            if (MaxEntries != 0 && Items.Count >= MaxEntries)
            {
                for (int i = Items.Count - 1; MaxEntries <= i; i--)
                {
                    Items.RemoveAt(Items.Count - 1);
                }
            }
        }

        /// <summary>
        /// Runs on every add, remove, replace, move or reset of the current Items collection.
        /// </summary>
        private void LogItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(_RemoveItems));
        }
        #endregion
    }
}

#endregion
