/*
 * Answers "!quote" with a random entry from the configured quote list and counts the use. OnCheck
 * requires quotes to be enabled and the command to be enabled; if a cooldown timer exists, Execute
 * disables the command and starts the timer.
 */
using MileDor.Bot.Utils;
using System;
using System.Linq;

using SyriNex.WPF;

namespace MileDor.Bot.Command
{
	internal class QuoteCommand : BotCommand
	{
		internal QuoteCommand() : base("!quote", Globals.m_xConfigHandler.m_xConfig.m_iQuoteAwaitTime) { }

		internal override bool Execute()
		{
			try
			{
				var rnd = new Random();
				// The upper bound is exclusive, so any index from 0 to Count-1 can be chosen; an
				// empty list throws, and the catch returns false.
				Globals.m_xIrcBot.SendChatMessage("Quote: " + Globals.m_xConfigHandler.m_xConfig.m_lsQuote[rnd.Next(0, Globals.m_xConfigHandler.m_xConfig.m_lsQuote.Count)]);
				Globals.m_xBotLiveStatistics.m_iUsedQuote++;

				if(m_xEnableTimer != null)
				{
					bEnabled = false;

					startQuoteTimer();
				}
				return true;
			}
			catch(Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				return false;
			}
		}

		internal override bool OnCheck()
		{
			return Globals.m_xConfigHandler.m_xConfig.m_bQuote && bEnabled;
		}

		protected override void OnSetupParams(string[] parameters) { }

		private void startQuoteTimer()
        {
			if (m_xEnableTimer != null)
				m_xEnableTimer.Start();
		}
	}
}
