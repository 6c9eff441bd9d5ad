/*
 * Declares a renderer that turns a name and slot number into numbered and unnumbered byte bitmaps.
 */
namespace CBProFirmwareUtils
{
    public interface IProfileNameRenderer
    {
        void RenderName(string name, int slotNumber, out byte[] numberedBitmap, out byte[] unnumberedBitmap);
        bool DoesFit(string name);
        bool InvertYAxis { get; set; }
    }
}
