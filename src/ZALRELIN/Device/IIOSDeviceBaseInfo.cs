/*
 * Declares read-only device identifiers as strings, plus one color given as text and another as a
 * System.Drawing.Color value.
 */
using System.Diagnostics.Contracts;
using System.Drawing;

namespace ZALRELIN.Device
{
    public interface IIOSDeviceBaseInfo
	{
		string DeviceClassName { get; }
		string DeviceName { get; }
		string ProductType { get; }
		string Product { get; }
		string UniqueDeviceID { get; }
		string DeviceColor { get; }
		Color DeviceEnclosureColor { get; }
    }
}
