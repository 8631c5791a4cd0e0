namespace Torritix.GUI.Core.Events
{
    /// <summary>
    /// Called when BitLocker is switched on or off, or an encryption operation starts or ends.
    /// </summary>
    public delegate void OnBitLockerStatusChangedEventHandler();
}
