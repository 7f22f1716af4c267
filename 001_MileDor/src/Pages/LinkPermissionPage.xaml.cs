/*
 * Manages which users may post links in the bot's chat channel. A button handler builds a
 * temporary or permanent user entry from the form, AddUser writes it into one of two shared lists
 * on the global config and announces it through the IRC bot, and each entry is mirrored as a
 * UserInfoUI row in a stack panel. Each list is locked on its own instance wherever it is read or
 * changed, and UI changes are passed to the dispatcher when called off the UI thread. A row's
 * DelEvent removes the user from both lists and the panel and whispers a notice. SaveSettings is
 * called only after the permanent list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

using SyriNex.WPF.UserInfo;
using SyriNex.WPF;

namespace MileDor.Pages
{
    /// <summary>
    /// Interaction logic for LinkPermissionPage.xaml
    /// </summary>
    public partial class LinkPermissionPage : UserControl
    {
        #region Constructor
        public LinkPermissionPage()
        {
            try
            {
                InitializeComponent();
                // The two strings are compared literally in PermitButton_ButtonClicked and
                // UserTypeComboBox_SelectionChanged, so renaming one here means changing those
                // checks too.
                UserTypeComboBox.ItemsSource = new string[] { "Temp", "Permanent" };
                // Index 0 starts the form in Temp mode.
                UserTypeComboBox.SelectedIndex = 0;
            }
            catch (Exception e)
            {
                // Failures are logged and recorded with the exception manager, then rethrown so
                // the page is not left half built; the other internal methods follow the same
                // pattern.
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }



        #endregion


        #region Internal Functions
        /// <summary>
        /// Rebuilds rows only for the permanent list, so temporary entries are not restored here.
        /// Rows are appended without clearing the panel first, so a second call shows each
        /// permanent user twice.
        /// </summary>
        internal void FillPermits()
        {
            try
            {
                // The lock is held for the whole loop so the list cannot change mid-enumeration,
                // which would make foreach throw.
                lock (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser)
                {
                    foreach (PermanentUserInfo xUser in Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser)
                        _AddUserToUI(xUser);
                }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Puts a user on exactly one of the two lists, replacing any earlier entry with the same
        /// name, announces it in chat and then adds a row. A permanent entry overrides a temporary
        /// one, but a temporary request for someone already permanent is refused with a chat
        /// message and adds nothing.
        /// </summary>
        internal void AddUser(UserInfo xUserInfo)
        {
            try
            {
                // The runtime type decides the list: PermanentUserInfo goes to the permanent list,
                // and any other UserInfo goes to the temporary list.
                if (xUserInfo is PermanentUserInfo)
                {
                    lock (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser)
                    {
                        // Locks are taken permanent first, then temporary, as in the other branch.
                        // _RemoveUser locks the same objects again, which works because a thread
                        // can reenter a lock it already holds.
                        lock (Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser)
                            if (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser.Any(xUser => xUser.sName == xUserInfo.sName) || Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser.Any(xUser => xUser.sName == xUserInfo.sName))
                                _RemoveUser(xUserInfo.sName);

                        // The type test above guarantees this cast succeeds.
                        Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser.Add((PermanentUserInfo)xUserInfo);
                        Globals.m_xConfigHandler.SaveSettings();

                        Globals.m_xIrcBot.SendChatMessage("@" + xUserInfo.sName + " You are now permanently permitted to post links in channel " + Globals.m_xIrcBot.GetChannel());
                    }
                }
                else
                {
                    // Checked by name before anything changes. Returning here also skips
                    // _AddUserToUI, so no row appears.
                    lock (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser)
                        if (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser.Find(xUser => xUser.sName == xUserInfo.sName) != null)
                        {
                            Globals.m_xIrcBot.SendChatMessage(xUserInfo.sName + " is already a permanent permitted user, remove him to put him on a temporerly permit.");
                            return;
                        }

                    lock (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser)
                    lock (Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser)
                    {
                        if (Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser.Any(xUser => xUser.sName == xUserInfo.sName))
                            _RemoveUser(Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser.Find(xUser => xUser.sName == xUserInfo.sName).sName);

                        Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser.Add(xUserInfo);
                        // A configured permission text is a template: {user} becomes the name and
                        // {secs} the time, so 'Hi {user}, {secs}s' with name 'bob' and time 60
                        // sends 'Hi bob, 60s'. Without a template, a fixed message naming the
                        // channel is sent.
                        if (!string.IsNullOrEmpty(Globals.m_xConfigHandler.m_xConfig.m_sPermissionText))
                            Globals.m_xIrcBot.SendChatMessage(Globals.m_xConfigHandler.m_xConfig.m_sPermissionText.Replace("{user}", xUserInfo.sName).Replace("{secs}", xUserInfo.iTime.ToString()));
                        else
                            Globals.m_xIrcBot.SendChatMessage(string.Format("@{0} You are now permitted to post links for {1} seconds in channel {2}", xUserInfo.sName, xUserInfo.iTime, Globals.m_xIrcBot.GetChannel()));
                    }
                }

                // Reached by both branches once the lists are updated. A replacement still gets a
                // fresh row because _RemoveUser removed the old one.
                _AddUserToUI(xUserInfo);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Adds one row and subscribes to its DelEvent so the row can later trigger removal of its
        /// user.
        /// </summary>
        private void _AddUserToUI(UserInfo xUserInfo)
        {
            try
            {
                // Calls from another thread are requeued on the panel's dispatcher at Background
                // priority and return at once, so the row appears later and the caller does not
                // wait.
                if (!UserInfosStackpanel.Dispatcher.CheckAccess())
                {
                    UserInfosStackpanel.Dispatcher.BeginInvoke(new MileDor.Bot.Utils.EventHandler.UserInfo(_AddUserToUI), System.Windows.Threading.DispatcherPriority.Background, xUserInfo);
                    return;
                }

                UserInfoUI xUI = new UserInfoUI(xUserInfo);
                xUI.DelEvent += new Action<string>(UserInfoUI_DelEvent);
                UserInfosStackpanel.Children.Add(xUI);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Removes every entry with this exact name from both lists, then one matching row. Names
        /// are compared case-sensitively; PermitButton lowercases names, so entries made there
        /// match only lowercase names.
        /// </summary>
        private void _RemoveUser(string sName)
        {
            try
            {
                lock (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser)
                {
                    // Walking from the end keeps the indexes of unvisited entries valid after a
                    // removal.
                    for (int i = Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser.Count() - 1; i >= 0; i--)
                    {
                        if (Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser[i].sName == sName)
                        {
                            Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser.Remove(Globals.m_xConfigHandler.m_xConfig.m_lxLinkPermittedUser[i]);
                            // Saves once for each permanent entry removed.
                            Globals.m_xConfigHandler.SaveSettings();
                        }
                    }
                }

                lock (Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser)
                {
                    for (int i = Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser.Count() - 1; i >= 0; i--)
                    {
                        if (Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser[i].sName == sName)
                        {
                            Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser.Remove(Globals.m_xConfigHandler.m_xConfig.m_lxTempLinkPermittedUser[i]);
                        }
                    }
                }

                _RemoveFromUI(sName);
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Removes at most one row, the last child whose Name matches. Like _AddUserToUI, calls
        /// from another thread are queued on the dispatcher.
        /// </summary>
        private void _RemoveFromUI(string sName)
        {
            try
            {
                if (!UserInfosStackpanel.Dispatcher.CheckAccess())
                {
                    UserInfosStackpanel.Dispatcher.BeginInvoke(new MileDor.Bot.Utils.EventHandler.StringEvent(_RemoveFromUI), System.Windows.Threading.DispatcherPriority.Background, sName);
                    return;
                }

                // On a match, the row's DelEvent handler is detached with a new delegate. This
                // removes the original subscription because delegates compare equal by target and
                // method, so the removed row no longer calls back into this page.
                for (int i = UserInfosStackpanel.Children.Count - 1; i >= 0; i--)
                    if ((UserInfosStackpanel.Children[i] as UserInfoUI).Name == sName)
                    {
                        (UserInfosStackpanel.Children[i] as UserInfoUI).DelEvent -= new Action<string>(UserInfoUI_DelEvent);
                        UserInfosStackpanel.Children.RemoveAt(i);
                        break;
                    }
            }
            catch (Exception e)
            {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }
        #endregion



        #region Events
        /// <summary>
        /// Handles a row's DelEvent by removing the user everywhere and whispering that their
        /// permission ran out. Invoke, unlike the BeginInvoke used elsewhere, blocks the raising
        /// thread until the removal and message are done.
        /// </summary>
        private void UserInfoUI_DelEvent(string sName)
        {
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new MileDor.Bot.Utils.EventHandler.StringEvent(UserInfoUI_DelEvent), sName);
                    return;
                }

                _RemoveUser(sName);
                Globals.m_xIrcBot.SendChatMessage("/w " + sName + " Your link permission in channel " + Globals.m_xIrcBot.GetChannel() + " run out.");
            }
            catch (Exception e) {
                Globals.m_xLogHandler.LogError(e.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }

        /// <summary>
        /// Builds a user from the form and passes it to AddUser. For Temp, TimeTextBox must parse
        /// as an int, so '30' gives 30 while '30s' shows a notification and stops; Permanent leaves
        /// the time at 0. Unlike the internal methods, errors end in a notification instead of
        /// being rethrown.
        /// </summary>
        private void PermitButton_ButtonClicked(object sender, EventArgs e)
        {
            try
            {
                int iTime = 0;
                bool bPermanent = false;
                if (UserTypeComboBox.SelectedValue.ToString() == "Temp")
                {
                    if (!int.TryParse(TimeTextBox.Text, out iTime))
                    {
                        Notifier.ShowNotification("'" + TimeTextBox.Text + "' is not a valid time");
                        return;
                    }
                }
                else if (UserTypeComboBox.SelectedValue.ToString() == "Permanent")
                    bPermanent = true;
                else
                {
                    Notifier.ShowNotification(UserTypeComboBox.SelectedValue.ToString() + " is not a valid user type");
                    return;
                }

                Uri xStatisticsImage = null;

                UserInfo xUserInfo;
                // Names are lowercased, so the exact-match duplicate checks in AddUser treat 'Bob'
                // and 'bob' as one user. The statistics image is always null here.
                if (bPermanent)
                    xUserInfo = new PermanentUserInfo(UserNameTextBox.Text.ToLower(), iTime, xStatisticsImage);
                else
                    xUserInfo = new UserInfo(UserNameTextBox.Text.ToLower(), iTime, xStatisticsImage);


                AddUser(xUserInfo);
            }
            catch (Exception xException)
            {
                Globals.m_xLogHandler.LogError(xException.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), xException);
                Notifier.ShowNotification("Ran into a problem while", "adding the user");
            }
        }

        /// <summary>
        /// Shows the time box only for Temp, the only case in which PermitButton_ButtonClicked
        /// reads it.
        /// </summary>
        private void UserTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (UserTypeComboBox.SelectedValue.ToString() == "Temp")
                    TimeTextBox.Visibility = Visibility.Visible;
                else if (UserTypeComboBox.SelectedValue.ToString() == "Permanent")
                    TimeTextBox.Visibility = Visibility.Collapsed;
                else
                {
                    Notifier.ShowNotification(UserTypeComboBox.SelectedValue.ToString() + " is not a valid user type");
                }
            }
            catch (Exception xException)
            {
                Globals.m_xLogHandler.LogError(xException.ToString());
                Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), xException);
                Notifier.ShowNotification("Ran into a problem while", "changing the user type");
            }
        }
        #endregion
    }
}
