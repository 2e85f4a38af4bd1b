namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Names of the connection steps
    /// </summary>
    internal static class R
    {
        public const string ConnStepDetectingWorkingMode = "Detecting the working mode of the device";

        public const string ConnStepRemoveAndPlugInDevice = "Remove the device and plug it in again";

        public const string ConnStepInitializingDevice = "Initializing the device";
    }
}
