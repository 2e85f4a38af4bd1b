namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Keys of the connection step names
    /// </summary>
    internal static class R
    {
        public const string ConnStepDetectingWorkingMode = "ConnStepDetectingWorkingMode";

        public const string ConnStepRemoveAndPlugInDevice = "ConnStepRemoveAndPlugInDevice";

        public const string ConnStepInitializingDevice = "ConnStepInitializingDevice";
    }
}
