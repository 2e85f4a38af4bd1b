/*
 * Static holders for further single operations: casts to device, HTTP and IDisposable types, byte
 * and char array allocation, a type-handle lookup, and shared static fields. Hard casts throw on a
 * mismatch, while `as` casts return null.
 */
namespace A
{
    internal sealed class AWB
    {
        internal static nuint I(byte[] I)
        {
            // The exact element count as nuint; a null array throws NullReferenceException.
            return (nuint)I.Length;
        }
    }

    internal sealed class BWB
    {
        internal static ZALRELIN.Device.IUSBDeviceBaseInfo I(object I)
        {
            return (ZALRELIN.Device.IUSBDeviceBaseInfo)I;
        }
    }

    internal sealed class DWB
    {
        internal static System.IDisposable I(object I)
        {
            // Returns null for objects that do not implement IDisposable.
            return I as System.IDisposable;
        }
    }

    internal sealed class JWB
    {
        internal static byte[] I(int I)
        {
            return new byte[I];
        }
    }

    internal sealed class LWB
    {
        internal static System.Net.HttpWebRequest I(object I)
        {
            // Throws InvalidCastException when the request is of another WebRequest type.
            return (System.Net.HttpWebRequest)I;
        }
    }

    internal sealed class MWB
    {
        internal static System.IO.MemoryStream I;
    }

    internal sealed class NWB
    {
        internal static string I(object I, object Z)
        {
            // Each object is turned into a string with ToString, and a null counts as empty.
            return string.Concat(I, Z);
        }
    }

    internal sealed class OWB
    {
        internal static System.RuntimeTypeHandle I()
        {
            // Gets the handle without an instance; Type.GetTypeFromHandle turns it back into the
            // Type.
            return typeof(ZALRELIN.Device.Interop.AndroidVenderIds).TypeHandle;
        }
    }

    internal sealed class PWB
    {
        internal static System.Data.DataTable I;
    }

    internal sealed class QWB
    {
        internal static ZALRELIN.Device.IDeviceBaseInfo I(object I)
        {
            return (ZALRELIN.Device.IDeviceBaseInfo)I;
        }
    }

    internal sealed class RWB
    {
        internal static char[] I(int I)
        {
            return new char[I];
        }
    }

    internal sealed class SWB
    {
        internal static System.DBNull I(object I)
        {
            // DBNull has only the instance DBNull.Value, so a non-null result means a
            // database-null cell.
            return I as System.DBNull;
        }
    }

    internal sealed class TWB
    {
        internal static byte[] I;
    }

    internal sealed class VWB
    {
        internal static nuint I(System.Data.DataRow[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class WWB
    {
        internal static System.Net.HttpWebResponse I(object I)
        {
            return (System.Net.HttpWebResponse)I;
        }
    }

    internal sealed class XWB
    {
        internal static System.Data.DataRowView I;
    }

    internal sealed class IWB
    {
        internal static ZALRELIN.Device.AsyncTask I;
    }

    internal sealed class CDB
    {
        /// <summary>
        /// A typed null, passed as a task's user state.
        /// </summary>
        internal static object I;
    }
}
