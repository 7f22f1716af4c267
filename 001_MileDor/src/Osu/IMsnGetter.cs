/*
 * Lets an implementer receive a new dictionary of string pairs through SetNewMsnString.
 */
using MileDor.UserControls.KeyCounter;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MileDor.Osu
{
	public interface IMsnGetter
	{
		void SetNewMsnString(Dictionary<string, string> dictionary);
	}
}
