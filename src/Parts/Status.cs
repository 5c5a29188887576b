namespace JALRAVIO.Parts
{
    /// <summary>
    /// State of a device.
    /// </summary>
    public enum Status
    {
        空闲中
    }
}
