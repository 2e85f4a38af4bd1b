/*
 * Static helper classes that each wrap a single operation, plus a delegate type for adding a
 * wireless connection. The operations are delegate and interface casts, array allocation, string
 * joining and equality, array lengths as nuint, and a DateTime comparison. Hard casts throw
 * InvalidCastException on a mismatch, while the `as` casts return null. Fields such as HLB.I and
 * ILB.I are static and shared by every caller; they start as null until something assigns them. No
 * helper calls another, so they can be used in any order.
 */
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace A
{
    /// <summary>
    /// Takes the platform, an address, a second string, a completion handler and a user-state
    /// object, and returns an IAsyncTaskControl.
    /// </summary>
    public delegate IAsyncTaskControl AddWirelessConnectionHandler(MobilePlatformID osplatform, string address,
        string argument2, ZALRELIN.Device.SyncCompletedHandler completed, object userState);

    internal sealed class ALB
    {
        /// <summary>
        /// Hard cast; throws InvalidCastException when the object is not a
        /// ConnectionStepChangedEventHandler.
        /// </summary>
        internal static ConnectionStepChangedEventHandler I(object I)
        {
            // A null argument passes through the cast and comes back as null without throwing.
            return (ConnectionStepChangedEventHandler)I;
        }
    }

    internal sealed class BLB
    {
        /// <summary>
        /// Soft cast; returns null when the object is not an IUSBDeviceBaseInfo.
        /// </summary>
        internal static IUSBDeviceBaseInfo I(object I)
        {
            return I as IUSBDeviceBaseInfo;
        }
    }

    internal sealed class CLB
    {
        internal static System.Data.DataRow I(object I)
        {
            // Throws InvalidCastException for any other type, and returns null for null.
            return (System.Data.DataRow)I;
        }
    }

    internal sealed class DLB
    {
        internal static DriverSetupStep[] I(int I)
        {
            // A count of zero gives an empty array, and a negative count throws OverflowException.
            return new DriverSetupStep[I];
        }
    }

    internal sealed class ELB
    {
        internal static bool I(string I, string Z)
        {
            // Compares strings by value with ordinal rules, so two nulls are equal and a null
            // argument never throws.
            return I == Z;
        }
    }

    internal sealed class FLB
    {
        internal static System.Data.SQLite.SQLiteParameter[] I(int I)
        {
            return new System.Data.SQLite.SQLiteParameter[I];
        }
    }

    internal sealed class GLB
    {
        internal static ZALRELIN.Device.SyncCompletedHandler I(object I)
        {
            return (ZALRELIN.Device.SyncCompletedHandler)I;
        }
    }

    internal sealed class HLB
    {
        /// <summary>
        /// Static, so one value is shared by all users of this class.
        /// </summary>
        internal static IAsyncTask I;
    }

    internal sealed class ILB
    {
        internal static ConnectionDataCollector I;
    }

    internal sealed class JLB
    {
        internal static DeviceShutdowningEventHandler I(object I)
        {
            return (DeviceShutdowningEventHandler)I;
        }
    }

    internal sealed class KLB
    {
        internal static nuint I(DriverSetupStep[] I)
        {
            // Length is a non-negative int, so the conversion is exact; three elements give 3. A
            // null array throws NullReferenceException.
            return (nuint)I.Length;
        }
    }

    internal sealed class LLB
    {
        /// <summary>
        /// Maps each string key to a pair of strings; the field is static and shared.
        /// </summary>
        internal static System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<string, string>> I;
    }

    internal sealed class MLB
    {
        internal static DeviceConnectionEventHandler I(object I)
        {
            return (DeviceConnectionEventHandler)I;
        }
    }

    internal sealed class NLB
    {
        internal static nuint I(System.IO.FileInfo[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class OLB
    {
        internal static object[] I(int I)
        {
            return new object[I];
        }
    }

    internal sealed class PLB
    {
        internal static string I(string I, string Z)
        {
            // The + operator treats null as empty, so "a" + null gives "a".
            return I + Z;
        }
    }

    internal sealed class QLB
    {
        internal static IDeviceNodeInfo I;
    }

    internal sealed class RLB
    {
        internal static System.EventHandler I(object I)
        {
            return (System.EventHandler)I;
        }
    }

    internal sealed class SLB
    {
        internal static IUSBDeviceConnection I(object I)
        {
            // Returns null both for null input and for objects that do not implement
            // IUSBDeviceConnection.
            return I as IUSBDeviceConnection;
        }
    }

    internal sealed class TLB
    {
        internal static DeviceConnectingEventHandler I(object I)
        {
            return (DeviceConnectingEventHandler)I;
        }
    }

    internal sealed class UDB
    {
        internal static nuint I(string[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class ULB
    {
        internal static string I(string I, string Z, string DL)
        {
            // Any null part counts as empty, so "x" + null + "z" gives "xz".
            return I + Z + DL;
        }
    }

    internal sealed class VLB
    {
        internal static string[] I(int I)
        {
            return new string[I];
        }
    }

    internal sealed class WLB
    {
        internal static System.Collections.Generic.KeyValuePair<string, string>[] I(int I)
        {
            return new System.Collections.Generic.KeyValuePair<string, string>[I];
        }
    }

    internal sealed class XLB
    {
        /// <summary>
        /// The comparison is strict and uses Ticks only, ignoring Kind, so equal times give false.
        /// </summary>
        internal static bool I(System.DateTime I, System.DateTime Z)
        {
            return I < Z;
        }
    }

    internal sealed class YLB
    {
        internal static AsyncTask I(object I)
        {
            // Gives null when the object is not an AsyncTask.
            return I as AsyncTask;
        }
    }

    internal sealed class ZLB
    {
        internal static System.EventArgs I;
    }

}
