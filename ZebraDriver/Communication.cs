namespace ZebraDriver
{
    /// <summary>
    /// The interface a Zebra printer is driven over: see OverTcp and OverUsb.
    /// </summary>
    public enum Communication
    {
        /// <summary>
        /// Implicit values are Tcp = 0 and Usb = 1; reordering the members changes them.
        /// </summary>
        Tcp,
        Usb
    }
}
