namespace ALBELOR.Canon
{
    /// <summary>
    /// The numeric value of each code crosses the pipe as an int, so reordering or inserting
    /// members breaks the helper protocol; comments give the payload after the code.
    /// </summary>
    public enum Message
    {
        None,
        Error,                  /* error, string */
        List,
        Open,
        Close,                  /* none */
        TakePicture,            /* none */
        StartLiveView,          /* none */
        StopLiveView,           /* none */
        SwitchTestMode,         /* none */
        Picture,                /* filename string and int repeated for each picture taken */
        CameraAdded,            /* none */
        CameraShutdown,         /* none */
        DeviceBusy,             /* none */
        CameraConnected,        /* none */
        CameraDisconnected,     /* none */
        WindowHandle            /* int64 */
    };
}
