namespace ZebraDriver
{
    /// <summary>
    /// Driver's implementation using USB interface.
    /// </summary>
    public class OverUsb
    {
        /// <summary>
        /// Parameterless and empty, so constructing it opens no device and stores no settings.
        /// </summary>
        public OverUsb()
        {
        }
    }
}
