/*
 * Builds a statistics page from four two-column tables. Two tables show the counters held in
 * Globals.m_xBotLiveStatistics and Globals.m_xBotTotalStatistics, filled once in the constructor.
 * The other two show channel and stream data that _GetTwitchStatistics requests through
 * Globals.m_xRestClient on a background task. Those rows are then added on the UI thread through
 * each list box's Dispatcher. Errors are logged through Globals.m_xLogHandler and reported with a
 * CryMessagebox.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using SyriNex;
using SyriNex.WPF;
using SyriNex.Core;

using MileDor.Bot;
using MileDor.Bot.Twitch;

namespace MileDor.Pages
{
    public partial class StatisticsPage : Page
    {
        /*
         *      CONSTRUCTOR
         */
        public StatisticsPage()
        {
            // This runs outside the try block, so a failure here leaves the constructor without
            // the error box. The named list boxes used below exist only after this call.
            InitializeComponent();

            try
            {
                // Sets two columns for this table. The first column takes star width and the
                // second a width of 0, with the header titles Statistic and Value.
                StatisticsListBox.HeaderCount = new Tuple<int, GridLength[], string[]>(2, new GridLength[] { new GridLength(1.0, GridUnitType.Star), new GridLength(0)}, new string[] { "Statistic", "Value" });

                // Each counter is turned into a string at construction, so these rows show a
                // snapshot and do not change while the page stays open.
                StatisticsListBox.AddEntry(new string[] { "Used custom commands", Globals.m_xBotLiveStatistics.m_iUsedCustomCommands.ToString() });
                StatisticsListBox.AddEntry(new string[] { "Used !help", Globals.m_xBotLiveStatistics.m_iUsedHelp.ToString() });
                StatisticsListBox.AddEntry(new string[] { "Used !np", Globals.m_xBotLiveStatistics.m_iUsedNowPlaying.ToString() });
                StatisticsListBox.AddEntry(new string[] { "Used !quote", Globals.m_xBotLiveStatistics.m_iUsedQuote.ToString() });
                // The total ban count is read from its own counter, not added up from the two rows
                // below it.
                StatisticsListBox.AddEntry(new string[] { "Total users banned", Globals.m_xBotLiveStatistics.m_iUsersBanned.ToString() });
                StatisticsListBox.AddEntry(new string[] { "Users banned for wording", Globals.m_xBotLiveStatistics.m_iUsersBannedForBadWords.ToString() });
                StatisticsListBox.AddEntry(new string[] { "Users banned for links", Globals.m_xBotLiveStatistics.m_iUsersBannedForPermissions.ToString() });

                // The totals table uses the same column layout and the same row order as the table
                // above, so the two can be read side by side.
                TotalStatisticsListBox.HeaderCount = new Tuple<int, GridLength[], string[]>(2, new GridLength[] { new GridLength(1.0, GridUnitType.Star), new GridLength(0) }, new string[] { "Statistic", "Value" });
                TotalStatisticsListBox.AddEntry(new string[] { "Used custom commands", Globals.m_xBotTotalStatistics.m_iUsedCustomCommands.ToString() });
                TotalStatisticsListBox.AddEntry(new string[] { "Used !help", Globals.m_xBotTotalStatistics.m_iUsedHelp.ToString() });
                TotalStatisticsListBox.AddEntry(new string[] { "Used !np", Globals.m_xBotTotalStatistics.m_iUsedNowPlaying.ToString() });
                TotalStatisticsListBox.AddEntry(new string[] { "Used !quote", Globals.m_xBotTotalStatistics.m_iUsedQuote.ToString() });
                TotalStatisticsListBox.AddEntry(new string[] { "Total users banned", Globals.m_xBotTotalStatistics.m_iUsersBanned.ToString() });
                TotalStatisticsListBox.AddEntry(new string[] { "Users banned for wording", Globals.m_xBotTotalStatistics.m_iUsersBannedForBadWords.ToString() });
                TotalStatisticsListBox.AddEntry(new string[] { "Users banned for links", Globals.m_xBotTotalStatistics.m_iUsersBannedForPermissions.ToString() });

                // The Twitch requests run on a thread-pool task, so the constructor returns
                // without waiting for the network. Exceptions on that task are caught inside
                // _GetTwitchStatistics, not by the catch below.
                Task.Run(() => { _GetTwitchStatistics(); });
            }
            catch(Exception e)
            {
                // Rows added before the failure stay in the tables. The constructor then returns
                // with the page only partly filled.
                Globals.m_xLogHandler.LogError(e.ToString());
                CryMessagebox.Create("Something went wrong while getting the statistics, either try again or restart to bot please.");
                return;
            }
        }

        /// <summary>
        /// Makes two requests in sequence, one for channel data and one for stream data. Each
        /// result is sorted into one of four cases. An OK status with the expected type is kept. An
        /// OK status with any other type shows a message. A non-OK status with a non-null Item2
        /// shows its error code and message. A non-OK status with a null Item2 is ignored silently.
        /// Only the results that were kept are rendered, so one table can fill while the other
        /// stays empty.
        /// </summary>
        private void _GetTwitchStatistics()
        {
            try
            {
                TwitchChannel xChannel = null;
                TwitchStream xStream = null;

                // The channel name comes from the IRC bot and is used again for the stream request
                // below.
                var result = Globals.m_xRestClient.RequestChannelData(Globals.m_xIrcBot.GetChannel());
                if (result.Item1 == System.Net.HttpStatusCode.OK)
                {
                    // An OK status alone is not enough. Item2 must also be a TwitchChannel before
                    // it is stored.
                    if (result.Item2 is TwitchChannel)
                    {
                        xChannel = result.Item2;
                    }
                    else
                    {
                        MessageBox.Show("Could not get the Channel Statistics, try it later again.");
                    }
                }
                else if (result.Item2 != null)
                {
                    // Shown for a non-OK response, for example as the error code followed by " - "
                    // and the server's message.
                    MessageBox.Show(result.Item2.eErrorCode + " - " + result.Item2.sErrorMessage);
                }

                // The result variable is reused here. The channel outcome has already been moved
                // into xChannel or reported by this point.
                result = Globals.m_xRestClient.RequestStreamData(Globals.m_xIrcBot.GetChannel());

                if (result.Item1 == System.Net.HttpStatusCode.OK)
                {
                    if (result.Item2 is TwitchStream)
                    {
                        xStream = result.Item2;
                    }
                    else
                    {
                        // The message asks the user to make sure a stream or a VOD is running.
                        MessageBox.Show("Could not get the Stream Statistics, try it later again and make sure that your stream or a VOD is running.");
                    }
                }
                else if (result.Item2 != null)
                {
                    MessageBox.Show(result.Item2.eErrorCode + " - " + result.Item2.sErrorMessage);
                }

                // The channel table is built only when the channel request succeeded with the
                // expected type.
                if(xChannel != null)
                {
                    // This method runs off the UI thread, so the list box is changed through a
                    // synchronous Invoke on its own Dispatcher.
                    TwitchChannelStatisticsListBox.Dispatcher.Invoke(()=>
                    {
                        TwitchChannelStatisticsListBox.HeaderCount = new Tuple<int, GridLength[], string[]>(2, new GridLength[] { new GridLength(1.0, GridUnitType.Star), new GridLength(0) }, new string[] { "Channel Statistic", "Value" });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "ID", xChannel.ID.ToString() });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Status", xChannel.sStatus });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Name", xChannel.sName });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Displayname", xChannel.sDisplayName });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Broadcaster Language", xChannel.sBroadcast_Language });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Broadcaster Software", xChannel.sBroadcast_Software });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Game", xChannel.sGame });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Language", xChannel.sLanguage });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Created", xChannel.xCreatedAt.ToString() });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Updated", xChannel.xUpdatedAt.ToString() });
                        // The partner flag is shown as Yes or No instead of True or False.
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Partner", xChannel.bPartner ? "Yes" : "No" });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Views", xChannel.iViews.ToString() });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Follower", xChannel.iFollower.ToString() });
                        TwitchChannelStatisticsListBox.AddEntry(new string[] { "Stream Delay", xChannel.iDelay.ToString() });

                    });
                }

                if(xStream != null)
                {
                    TwitchStreamStatisticsListBox.Dispatcher.Invoke(()=>
                    {
                        TwitchStreamStatisticsListBox.HeaderCount = new Tuple<int, GridLength[], string[]>(2, new GridLength[] { new GridLength(1.0, GridUnitType.Star), new GridLength(0) }, new string[] { "Stream Statistic", "Value" });
                        TwitchStreamStatisticsListBox.AddEntry(new string[] { "Title", xStream.sTitle });
                        TwitchStreamStatisticsListBox.AddEntry(new string[] { "Game ID", xStream.sGameID });
                        TwitchStreamStatisticsListBox.AddEntry(new string[] { "User ID", xStream.sUserID });
                        TwitchStreamStatisticsListBox.AddEntry(new string[] { "Stream ID", xStream.sID });

                        // The start time is optional, so the Started row is added only when it has
                        // a value. The stream table can therefore have one row fewer.
                        if (xStream.xStartTime.HasValue)
                        {
                            TwitchStreamStatisticsListBox.AddEntry(new string[] { "Started", xStream.xStartTime.ToString() });
                        }

                        TwitchStreamStatisticsListBox.AddEntry(new string[] { "Language", xStream.sLanguage });
                        // The tag IDs are joined into one cell. For example, the IDs a and b
                        // appear as "a, b".
                        TwitchStreamStatisticsListBox.AddEntry(new string[] { "Tag IDs", string.Join(", ", xStream.axTagIDs) });
                    });
                }
            }
            catch (Exception e)
            {
                // This also catches exceptions thrown inside the Invoke delegates above, because
                // Invoke passes them back to this thread.
                Globals.m_xLogHandler.LogError(e.ToString());
                CryMessagebox.Create("Something went wrong while getting the statistics, either try again or restart to bot please.");
                return;
            }
        }
    }
}
