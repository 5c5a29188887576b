namespace JALRAVIO.Entity.Cameras
{
    /// <summary>
    /// How the camera takes frames.
    /// </summary>
    public enum CameraTrgMode
    {
        /// <summary>
        /// The station's capture thread asks for a frame on each trigger.
        /// </summary>
        软件触发,
        /// <summary>
        /// The camera pushes each frame it takes.
        /// </summary>
        单张拍摄,
        连续拍摄
    }
}
