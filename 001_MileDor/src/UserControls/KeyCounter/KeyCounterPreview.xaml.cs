/*
 * Shows a live preview of the key counter and lets the user change its text colours and key
 * layout. The constructor copies the current brushes from the shared config at
 * Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings into the colour boxes and preview
 * elements, then adds one sample key entry. Each colour button checks the typed hex, converts it
 * to a brush, writes it back to that shared config and then repaints the matching preview element.
 * Picking a game mode finds the game's .cfg file, reads that mode's bindings and raises
 * eSwitchLayout with their virtual key codes.
 */
using static MileDor.Bot.Utils.EventHandler;
using SyriNex;
using SyriNex.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using static System.Windows.Input.KeyInterop;

namespace MileDor.UserControls.KeyCounter
{
	/// <summary>
	/// Interaktionslogik für KeyCounterPreview.xaml
	/// </summary>
	public partial class KeyCounterPreview : UserControl
	{
		/// <summary>
		/// The single sample key shown in KeyStackpanel; the key colour handler repaints its
		/// KeyText.
		/// </summary>
		internal KeyCounterEntryPreview xKeyPreview;

		/// <summary>
		/// Carries virtual key codes in the order their lines appear in the config file, or an
		/// empty array for "None"; it is not raised when no file or no keys are found.
		/// </summary>
		internal event IntArrayEvent eSwitchLayout;

		public KeyCounterPreview()
		{
			try
			{
				// Must run first, because every named control used below is created here.
				InitializeComponent();

				xKeyPreview = new KeyCounterEntryPreview();

				// For a SolidColorBrush, ToString gives a hex string such as #FFRRGGBB, so each
				// box starts out with text its button can convert back.
				KPSForegroundTextBox.Text = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KpsForeground.ToString();
				KeyForegroundTextBox.Text = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KeyForeground.ToString();
				TotalForegroundTextBox.Text = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_TotalForeground.ToString();

				MainGrid.Background = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_WrapPanelBGColor;
				InfoGrid.Background = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_InfoBGColor;

				xKeyPreview.KeyText.Foreground = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KeyForeground;
				KpsTextBlock.Foreground = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KpsForeground;
				TotalTextBlock.Foreground = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_TotalForeground;

				// Invoke runs the add on the control's dispatcher and waits for it; the returned
				// child index is discarded.
				KeyStackpanel.Dispatcher.Invoke(() =>
				{
					return KeyStackpanel.Children.Add(xKeyPreview);
				});

				ModeComboBox.ItemsSource = new string[] { "None", "Osu!", "Taiko", "CTB" };
				// The index is set before the handler is attached, so the starting "None" neither
				// raises eSwitchLayout nor touches the file system.
				ModeComboBox.SelectedIndex = 0;
				ModeComboBox.SelectionChanged += ModeComboBox_SelectionChanged;
			}
			catch (Exception e)
			{
				Globals.m_xLogHandler.LogError(e.ToString());
				Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
				// Logs and records the error, then wraps its text in a plain Exception, so callers
				// get the message but not the original exception type.
				throw new Exception(e.ToString());
			}
		}

		/// <summary>
		/// Searches %LOCALAPPDATA%\osu! for files named osu!.*.cfg and returns a single match
		/// directly. Among several, it returns the first path containing osu!.X.cfg, where X is
		/// Environment.UserName. It returns null for no match, and also when the folder is missing,
		/// after logging the error.
		/// </summary>
		private string _GetOsuConfigPath()
		{
			try
			{
				string[] sFiles = System.IO.Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\osu!", "osu!.*.cfg");
				if (sFiles.Count() == 0)
				{
					return null;
				}
				else if (sFiles.Count() > 1)
				{
					foreach (string sFile in sFiles)
					{
						if (sFile.Contains("osu!." + Environment.UserName + ".cfg"))
						{
							return sFile;
						}
					}
					return null;
				}
				else
				{
					return sFiles[0];
				}
			}
			catch (Exception e)
			{
				Globals.m_xLogHandler.LogError(e.ToString());
				Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
				return null;
			}
		}

		/// <summary>
		/// "None" returns before any file read, so its path may be empty. For the other modes, each
		/// line that starts with one of the mode's setting names gives the text after its first
		/// '=', trimmed. That text is parsed as a WPF Key name and converted to a Win32 virtual
		/// key. Example: "keyOsuLeft = Z" gives "Z", then Key.Z, then 90.
		/// </summary>
		private void _SetMode(string sOsuConfigPath, string sMode)
		{
			try
			{
				if (sMode == "None")
				{
					eSwitchLayout?.Invoke(new int[] { });
					return;
				}

				string[] sLines = System.IO.File.ReadAllLines(sOsuConfigPath);

				List<int> xNewKeys = new List<int>();
				if (sMode == "Osu!")
				{
					foreach (string sLine in sLines)
					{
						if (sLine.StartsWith("keyOsuLeft"))
						{
							// A count of 2 keeps everything after the first '='. A line with no
							// '=' has no index 1, and a value that is not a Key name makes
							// Enum.Parse throw; both end in the catch below.
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
						else if (sLine.StartsWith("keyOsuRight"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
					}
				}
				else if (sMode == "Taiko")
				{
					foreach (string sLine in sLines)
					{
						if (sLine.StartsWith("keyTaikoOuterLeft"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
						else if (sLine.StartsWith("keyTaikoInnerLeft"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
						else if (sLine.StartsWith("keyTaikoInnerRight"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
						else if (sLine.StartsWith("keyTaikoOuterRight"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
					}
				}
				else if (sMode == "CTB")
				{
					foreach (string sLine in sLines)
					{
						if (sLine.StartsWith("keyFruitsDash"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
						else if (sLine.StartsWith("keyFruitsLeft"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
						else if (sLine.StartsWith("keyFruitsRight"))
						{
							string sKey = sLine.Split(new string[] { "=" }, count: 2, StringSplitOptions.None)[1].Trim();
							xNewKeys.Add(VirtualKeyFromKey((Key)Enum.Parse(typeof(Key), sKey)));
						}
					}
				}

				// With no keys found, the user is told and no event is raised, so the current
				// layout stays.
				if (xNewKeys.Count() == 0)
				{
					CryMessagebox.Create("Could not find any keys for this mode");
					return;
				}
				eSwitchLayout?.Invoke(xNewKeys.ToArray());
			}
			catch (Exception e)
			{
				Globals.m_xLogHandler.LogError(e.ToString());
				Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), e);
				throw new Exception(e.ToString());
			}
		}

		/// <summary>
		/// Invalid input only shows the validator's message. Because the config is assigned only
		/// after ConvertFrom succeeds, a failed conversion also leaves the stored colour unchanged.
		/// </summary>
		private void KeyForegroundTextBox_TextBoxButtonClicked(object sender, EventArgs e)
		{
			try
			{
				string sHex = KeyForegroundTextBox.Text.Trim();

				(bool bValid, string sMessage) = Tools.ValidateStringToHexBrush(sHex);

				if (!bValid)
				{
					CryMessagebox.Create(sMessage);
					return;
				}

				// Rewrites sHex through ref, so the string converted may differ from the text the
				// user typed.
				Tools.CompleteHexBrush(ref sHex);

				// The config is updated first, and the preview then reads the same brush object
				// back from it, so the two cannot drift apart.
				Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KeyForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(sHex);
				xKeyPreview.KeyText.Foreground = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KeyForeground;
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				CryMessagebox.Create("Something went wrong while setting the color");
				Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
			}
		}

		/// <summary>
		/// Same steps as the key colour handler, applied to the keys-per-second text.
		/// </summary>
		private void KPSForegroundTextBox_TextBoxButtonClicked(object sender, EventArgs e)
		{
			try
			{
				string sHex = KPSForegroundTextBox.Text.Trim();

				(bool bValid, string sMessage) = Tools.ValidateStringToHexBrush(sHex);

				if (!bValid)
				{
					CryMessagebox.Create(sMessage);
					return;
				}

				Tools.CompleteHexBrush(ref sHex);

				Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KpsForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(sHex);
				KpsTextBlock.Foreground = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_KpsForeground;
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				CryMessagebox.Create("Something went wrong while setting the color");
				Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
			}
		}

		/// <summary>
		/// Same steps again, applied to the total count text.
		/// </summary>
		private void TotalForegroundTextBox_TextBoxButtonClicked(object sender, EventArgs e)
		{
			try
			{
				string sHex = TotalForegroundTextBox.Text.Trim();

				(bool bValid, string sMessage) = Tools.ValidateStringToHexBrush(sHex);

				if (!bValid)
				{
					CryMessagebox.Create(sMessage);
					return;
				}

				Tools.CompleteHexBrush(ref sHex);

				Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_TotalForeground = (SolidColorBrush)new BrushConverter().ConvertFrom(sHex);
				TotalTextBlock.Foreground = Globals.m_xConfigHandler.m_xConfig.m_xKeyCounterDesignSettings.m_TotalForeground;
			}
			catch (Exception ex)
			{
				Globals.m_xLogHandler.LogError(ex.ToString());
				CryMessagebox.Create("Something went wrong while setting the color");
				Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
			}
		}

		/// <summary>
		/// A null selection is ignored. The three game modes need the config path first; if no path
		/// is found, a message replaces the mode switch and eSwitchLayout is not raised.
		/// </summary>
		private void ModeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (ModeComboBox.SelectedItem == null)
				{
					return;
				}

				if (ModeComboBox.SelectedItem is string sItem)
				{
					string sOsuPath;
					switch (sItem)
					{
						case "None":
							_SetMode("", "None");
							break;
						case "Osu!":
						case "Taiko":
						case "CTB":
							sOsuPath = _GetOsuConfigPath();
							if (sOsuPath == null)
							{
								CryMessagebox.Create("Could not find the config file to obtain the keybindings, please set them on your own.");
								return;
							}
							// ToString on the string item equals sItem, so _SetMode receives one
							// of its three mode names.
							_SetMode(sOsuPath, ModeComboBox.SelectedItem.ToString());
							break;
						default:
							CryMessagebox.Create($"{ModeComboBox.SelectedItem}" + " is not a valid Mode, please select one of the set presets.");
							break;
					}
				}
				else
				{
					CryMessagebox.Create($"{ModeComboBox.SelectedItem}" + " is not a valid Mode, please select one of the set presets.");
				}
			}
			catch (Exception ex)
			{
				// Exceptions that _SetMode rethrows end here and are shown as a message instead of
				// leaving the event handler.
				Globals.m_xLogHandler.LogError(ex.ToString());
				CryMessagebox.Create("Something went wrong while setting the mode");
				Globals.m_xExceptionManager.AddException(MethodBase.GetCurrentMethod(), ex);
			}
		}
	}
}
