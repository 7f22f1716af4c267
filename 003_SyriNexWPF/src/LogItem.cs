/*
 * Represents one log entry, with title, description, status and timestamp each stored as a
 * dependency property so the log template can bind to them. The two full constructors reject null
 * text and always leave Time set. The parameterless one leaves Time null and every other property
 * at its registered default.
 */
using System;
using System.Windows;

#region NAMESPACE

namespace SyriNex.WPF
{
    public class LogItem : CryBaseModel
    {
        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// The title of the log text.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        /// <summary>
        /// Defaults to an empty string for items created without the full constructors.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(LogItem), new PropertyMetadata(""));

        /// <summary>
        /// <para>Type: <see cref="string"/></para>
        /// The description
        /// </summary>
        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(LogItem), new PropertyMetadata(""));

        /// <summary>
        /// <para>Type: <see cref="ELogStatus"/></para>
        /// The status of the log to present to the UI.
        /// </summary>
        public ELogStatus Status
        {
            get { return (ELogStatus)GetValue(StatusProperty); }
            set { SetValue(StatusProperty, value); }
        }
        /// <summary>
        /// Entries built without a status get ELogStatus.DEFAULT, from this metadata or from the
        /// constructor defaults.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.Register(nameof(Status), typeof(ELogStatus), typeof(LogItem), new PropertyMetadata(ELogStatus.DEFAULT));

        /// <summary>
        /// <para>Type: <see cref="DateTime"/></para>
        /// The time of the log call.
        /// </summary>
        public DateTime? Time
        {
            get { return (DateTime?)GetValue(TimeProperty); }
            set { SetValue(TimeProperty, value); }
        }
        /// <summary>
        /// Nullable so that an item created in markup can exist with no time; the constructors
        /// never leave it null.
        /// </summary>
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register(nameof(Time), typeof(DateTime?), typeof(LogItem), new PropertyMetadata(null));

        /// <summary>
        /// Constructor. This just for binding in a UI or xaml file. Use the <see cref="LogItem(string, string, DateTime?, ELogStatus)"/>, later on setting the time
        /// will automatically update.
        /// </summary>
        public LogItem() { }

        /// <summary>
        /// Constructor. This creates a LogItem for you automatically for adding in most cases.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="time">If left null it will automatically put the current date time in.</param>
        /// <param name="status"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public LogItem(string title, string description, DateTime? time, ELogStatus status = ELogStatus.DEFAULT)
        {
            // Title is checked before Description, so when both are null the exception names
            // title.
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            Status = status;
            // A null time means the current local time. new LogItem("t", "d", null) picks this
            // constructor because null cannot convert to ELogStatus. new LogItem("t", "d") picks
            // the three-parameter one, which has no required time.
            Time = time ?? DateTime.Now;
        }

        /// <summary>
        /// Constructor. This creates a LogItem for you automatically for adding in most cases.
        /// This version automatically adds DateTime.Now and should be the preferred.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="description"></param>
        /// <param name="status"></param>
        /// <exception cref="ArgumentNullException"></exception>
        public LogItem(string title, string description, ELogStatus status = ELogStatus.DEFAULT)
        {
            Title = title ?? throw new ArgumentNullException(nameof(title));
            Description = description ?? throw new ArgumentNullException(nameof(description));
            Status = status;
            // Always stamps local DateTime.Now, so entries made this way carry the moment they
            // were constructed, not the moment they are added to a Log.
            Time = DateTime.Now;
        }
    }
}

#endregion
