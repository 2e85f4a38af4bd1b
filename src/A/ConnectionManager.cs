namespace A
{
    /// <summary>
    /// Callback signature for starting a connection to an address on a given platform, with
    /// completion reported through the handler.
    /// </summary>
    public delegate ZJN NUQ(HOB osplatform, string address, string argument2, ZALRELIN.Device.SyncCompletedHandler completed, object userState);

    internal sealed class ALB
    {
        /// <summary>
        /// Hard cast; throws InvalidCastException when the object is not an ODB.
        /// </summary>
        internal static ODB I(object I)
        {
            return (ODB)I;
        }
    }

    internal sealed class BLB
    {
        /// <summary>
        /// Soft cast; returns null when the object is not a DPB.
        /// </summary>
        internal static DPB I(object I)
        {
            return I as DPB;
        }
    }

    internal sealed class CLB
    {
        internal static System.Data.DataRow I(object I)
        {
            return (System.Data.DataRow)I;
        }
    }

    internal sealed class DLB
    {
        /// <summary>
        /// Allocates an array of the given length; a negative length throws.
        /// </summary>
        internal static MDB[] I(int I)
        {
            return new MDB[I];
        }
    }

    internal sealed class ELB
    {
        /// <summary>
        /// Ordinal string equality; two nulls compare equal.
        /// </summary>
        internal static bool I(string I, string Z)
        {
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
        internal static XJN I;
    }

    internal sealed class ILB
    {
        internal static DUQ I;
    }

    internal sealed class JLB
    {
        internal static UUQ I(object I)
        {
            return (UUQ)I;
        }
    }

    internal sealed class KLB
    {
        /// <summary>
        /// Converts the length to nuint; throws NullReferenceException on a null array.
        /// </summary>
        internal static nuint I(MDB[] I)
        {
            return (nuint)I.Length;
        }
    }

    internal sealed class LLB
    {
        internal static System.Collections.Generic.Dictionary<string, System.Collections.Generic.KeyValuePair<string, string>> I;
    }

    internal sealed class MLB
    {
        internal static WDB I(object I)
        {
            return (WDB)I;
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
        /// <summary>
        /// Concatenation treats null as empty, so null plus "a" gives "a".
        /// </summary>
        internal static string I(string I, string Z)
        {
            return I + Z;
        }
    }

    internal sealed class QLB
    {
        internal static GOB I;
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
        internal static HUQ I(object I)
        {
            return I as HUQ;
        }
    }

    internal sealed class TLB
    {
        internal static BDB I(object I)
        {
            return (BDB)I;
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
        /// Strictly earlier; equal times return false.
        /// </summary>
        internal static bool I(System.DateTime I, System.DateTime Z)
        {
            return I < Z;
        }
    }

    internal sealed class YLB
    {
        internal static YMN I(object I)
        {
            // Returns null rather than throwing on a mismatched type.
            return I as YMN;
        }
    }

    internal sealed class ZLB
    {
        internal static System.EventArgs I;
    }

}
