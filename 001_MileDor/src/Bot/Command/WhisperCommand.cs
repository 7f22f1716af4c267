/*
 * Sends a fixed answer as a "/w" whisper to the user who triggered it and counts it as a custom
 * command use; OnCheck always passes.
 */
namespace MileDor.Bot.Command
{
	internal class WhisperCommand : BotCommand
	{
		private string answer;
		internal WhisperCommand(string triggerKey, string answer) : base(triggerKey)
		{
			this.answer = answer;
		}

		internal override bool Execute()
		{
			Globals.m_xIrcBot.SendChatMessage("/w " + m_sUserId + " " + answer);
			Globals.m_xBotLiveStatistics.m_iUsedCustomCommands++;
			return true;
		}

		internal override bool OnCheck()
		{
			return true;
		}

		protected override void OnSetupParams(string[] parameters) { }
	}
}
