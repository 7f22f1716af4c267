/*
 * Lets whitelisted users register new chat commands from a message; only the Respond feature type
 * creates a command.
 */
using SyriNex.WPF;
using System;

namespace MileDor.Bot.Command {
    class AddCommandCommand : BotCommand {
        Bot _Bot;
        string triggerKey;
        EFeatureType feature;
        string[] featureParams;

        internal AddCommandCommand(Bot worker)
            : base("!addcommand") {
            _Bot = worker;
        }

        /// <summary>
        /// Feature values other than Respond register nothing but still return true. The words
        /// after the feature are joined with single spaces, so '!addcommand !hi Respond hello
        /// there' registers !hi replying 'hello there'.
        /// </summary>
        internal override bool Execute() {
            if (feature == EFeatureType.Respond) {
                _Bot.RegisterCommand(new RespondCommand(triggerKey, string.Join(" ", featureParams)));
            }
            return true;
        }

        /// <summary>
        /// Index 0 is skipped. At least three entries are needed, and parameters[2] must name an
        /// EFeatureType member or Enum.Parse throws.
        /// </summary>
        protected override void OnSetupParams(string[] parameters) {
            triggerKey = parameters[1];
            feature = (EFeatureType)Enum.Parse(typeof(EFeatureType), parameters[2]);
            featureParams = new string[parameters.Length - 3];
            for (int i = 3; i < parameters.Length; i++) {
                featureParams[i - 3] = parameters[i];
            }
        }
        
        internal override bool OnCheck() {
            return Globals.m_xConfigHandler.m_xConfig.m_lsWhiteList.Contains(m_sUserId);
        }
    }
}
