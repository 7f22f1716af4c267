/*
 * The library's one collector of caught exceptions: every part of SyriNex adds what it catches here
 * instead of throwing it on, and a reader takes the list or listens for each new one.
 */
using System.Reflection;

namespace SyriNex.Core.LibTools
{
	public static class ExceptionManager
	{
		public class ExceptionInfo
		{
			public MethodBase MethodBase { get; init; }
			public Exception CaughtException { get; init; }
		}

		private static readonly List<ExceptionInfo> m_lxExceptions = new List<ExceptionInfo>();

		public static event Action<ExceptionInfo> ExceptionCaught = delegate { };

		/// <summary>
		/// A copy of every exception added so far, oldest first.
		/// </summary>
		public static ExceptionInfo[] Exceptions
		{
			get { lock (m_lxExceptions) return m_lxExceptions.ToArray(); }
		}

		public static void AddException(Exception xException)
		{
			ExceptionInfo xInfo = new ExceptionInfo { MethodBase = xException.TargetSite, CaughtException = xException };
			lock (m_lxExceptions)
				m_lxExceptions.Add(xInfo);
			ExceptionCaught(xInfo);
		}
	}
}
