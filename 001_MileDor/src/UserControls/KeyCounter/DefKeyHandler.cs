/*
 * A key handler for one virtual key: Handle tells whether that key is down right now. Windows only.
 */
using System.Runtime.InteropServices;

namespace MileDor.UserControls.KeyCounter
{
	public class DefKeyHandler : IKeyHandler
	{
		private readonly int m_iKeyCode;

		[DllImport("user32.dll")]
		private static extern short GetAsyncKeyState(int vKey);

		public DefKeyHandler(int iKeyCode)
		{
			m_iKeyCode = iKeyCode;
		}

		public bool Handle()
		{
			return (GetAsyncKeyState(m_iKeyCode) & 0x8000) != 0;
		}
	}
}
