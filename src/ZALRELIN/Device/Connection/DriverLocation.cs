/*
 * Says whether a driver is local (0) or remote (1).
 */
namespace ZALRELIN.Device.Connection
{
	public enum DriverLocation : int { Local = 0, Remote, }
}
