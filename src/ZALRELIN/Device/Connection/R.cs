namespace ZALRELIN.Device.Connection
{
    /// <summary>
    /// Names of the connection steps
    /// </summary>
    internal static class R
    {
        public const string ConnStepDetectingWorkingMode = "ConnStepDetectingWorkingMode";

        public const string ConnStepRemoveAndPlugInDevice = "ConnStepRemoveAndPlugInDevice";

        public const string ConnStepInitializingDevice = "ConnStepInitializingDevice";
    }
}
