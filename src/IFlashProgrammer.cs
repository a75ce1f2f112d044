/*
 * Single entry point for a complete flash run, implemented by FlashHIDDev.
 */
namespace Flash
{
    public interface IFlashProgrammer
    {
        void FlashInstrument();
    }
}
