/*
 * Declares one Handle method that returns its result as a bool.
 */
namespace MileDor.UserControls.KeyCounter
{
    public interface IKeyHandler
    {
        bool Handle();
    }
}
