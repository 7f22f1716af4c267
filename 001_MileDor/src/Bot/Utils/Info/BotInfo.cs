/*
 * Holds the bot's update branch and version, both set at construction. Only the branch can change
 * afterwards, through SetBranch.
 */
using System;

namespace MileDor.Bot.Utils.Info
{
    class BotInfo
    {
        private EUpdaterBranch m_eBranch;
        private Version m_vVersion;
        internal BotInfo(EUpdaterBranch eBranch, Version vVer)
        {
            this.m_eBranch = eBranch;
            this.m_vVersion = vVer;
        }

        /// <summary>
        /// Returns true when the given version is higher than the stored one. For example, a stored
        /// 1.2 compared with 1.3 makes CompareTo negative, giving true. Equal versions give false.
        /// </summary>
        internal bool IsVersionGreater(Version verToCompare)
        {
            if (m_vVersion.CompareTo(verToCompare) < 0)
                return true;
            return false;
        }

        internal Version GetVersion()
        {
            return m_vVersion;
        }

        internal EUpdaterBranch GetBranch()
        {
            return m_eBranch;
        }

        internal void SetBranch(EUpdaterBranch eUpdaterBranch)
        {
            m_eBranch = eUpdaterBranch;
        }
    }
}
