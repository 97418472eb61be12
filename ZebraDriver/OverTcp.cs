namespace ZebraDriver
{
    /// <summary>
    /// Driver's implementation using network interface.
    /// </summary>
    public class OverTcp
    {
        /// <summary>
        /// Parameterless and empty, so constructing it opens no connection and stores no settings.
        /// </summary>
        public OverTcp()
        {
        }
    }
}
