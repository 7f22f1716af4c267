/*
 * A shared key handler whose Handle always returns false, reached through Get.
 */
namespace MileDor.UserControls.KeyCounter
{
	public class NoKeyHandler : IKeyHandler
	{
		private static NoKeyHandler instance = new NoKeyHandler();

		public static IKeyHandler Get()
		{
			return instance;
		}
		public bool Handle()
		{
			return false;
		}
	}
}
