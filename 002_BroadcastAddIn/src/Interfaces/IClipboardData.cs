/*
 * Supplies clipboard content as a single string through GetData.
 */
namespace Broadcast.AddIn.Interfaces
{
    public interface IClipboardData
    {
        string GetData();
    }
}
