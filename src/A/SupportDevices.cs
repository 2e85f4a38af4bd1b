namespace A
{
    /// <summary>
    /// Capability flags; QL is every bit, 15, and BL is QL without DL, 15 ^ 2 = 13.
    /// </summary>
    [System.Flags]
    public enum CUQ
    {
        I = 0,
        Z = 1,
        DL = 2,
        LL = 4,
        WL = 8,
        QL = 15,
        BL = QL ^ DL
    }

    public enum EUQ
    {
        I = 0,
        Z,
        DL,
        LL,
        WL,
        QL,
        BL,
        VL,
        OL
    }

    /// <summary>
    /// Connect modes with non-contiguous values 1, 3 and 4; ConnectRequest checks each one
    /// separately.
    /// </summary>
    public enum FUQ
    {
        I = 1,
        Z = 3,
        DL = 4
    }

    public enum GUQ
    {
        None = 0,
        USB = 1,
        WiFi = 2,
        BlueTooth = 3,
        Infrared = 4,
        SerialPort = 5,
        Backup = 6,
        Restore = 7,
        Wireless = 8
    }

    public enum IUQ
    {
        I = 0,
        Z = 1,
        DL = 2,
        LL = 3,
        WL = 100
    }

    /// <summary>
    /// VL is 192, the same value as OL | PL; SL is 63, the union of Z through BL; NL is SL | OL,
    /// which is 127; XL is 255, every bit.
    /// </summary>
    [System.Flags]
    public enum JUQ
    {
        I = 0,
        Z = 1,
        DL = 2,
        LL = 4,
        WL = 8,
        QL = 16,
        BL = 32,
        VL = 192,
        OL = 64,
        PL = 128,
        SL = 63,
        XL = 255,
        NL = SL | OL
    }

    public enum KUQ
    {
        I = 8,
        Z = 1,
        DL = 3,
        LL = 4,
        WL = 5
    }

    /// <summary>
    /// The order fixes the numeric values, so inserting a member shifts every later one.
    /// </summary>
    public enum YUQ
    {
        Unplug = 0,
        Offline,
        Connecting,
        Ready,
        Online,
        Error,
        Recovery,
        NeedDrivers,
        NeedDebuggingMode,
        NeedAuth,
        NeedUnlock,
        NeedReplug,
        NeedReboot,
        NeedUpdateDrivers,
        UserDeniedAuth,
        NeedAllowUnknownSource,
        NeedConfirmInstallDaemon
    }

    public interface RUQ : System.IDisposable, System.IServiceProvider, System.ComponentModel.Design.IServiceContainer, TUQ, MUQ, AUQ
    {
        GUQ NQ
        {
            get;
        }

        YUQ SQ
        {
            get;
        }

        EUQ XQ
        {
            get;
            set;
        }

        bool BQ
        {
            get;
        }

        bool VQ
        {
            get;
        }

        bool RQ
        {
            get;
        }

        TOB DB
        {
            get;
        }

        System.DateTime IQ
        {
            get;
        }

        CUQ LL();
        XJN FL(FUQ I, nint Z, SDB DL, ZALRELIN.Device.SyncCompletedHandler LL, object WL);
        void SW();
        XJN UL(KUQ I, SDB Z, ZALRELIN.Device.SyncCompletedHandler DL, object LL);
        XJN DW(ZALRELIN.Device.SyncCompletedHandler I, object Z);
        XJN LW(ZALRELIN.Device.SyncCompletedHandler I, object Z);
        XJN WW(UOB I, ZALRELIN.Device.SyncCompletedHandler Z, object DL);
        XJN QW(LDB I, ZALRELIN.Device.SyncCompletedHandler Z, object DL);
        XJN OW(System.Net.IPEndPoint I, ZALRELIN.Device.SyncCompletedHandler Z, object DL);
        XJN PW(ZALRELIN.Device.SyncCompletedHandler I, object Z);
    }

    public interface SUQ
    {
        string I
        {
            get;
        }

        HOB Z
        {
            get;
        }

        GUQ LL
        {
            get;
        }

        bool DL(RUQ I);
        RUQ WL();
    }

    public interface TUQ
    {
        event BDB MQ;
        event BDB JQ;
        event ODB AQ;
        event System.EventHandler TQ;
        event System.EventHandler HQ;
        event WDB GQ;
        event UUQ ZQ;
        event System.EventHandler KQ;
        event System.EventHandler FQ;
        event System.EventHandler CQ;
        event System.EventHandler UQ;
    }

    public interface AUQ
    {
        bool PQ
        {
            get;
        }

        void RW();
        bool MW();
        event System.EventHandler EQ;
    }

    public interface MUQ
    {
        bool OQ
        {
            get;
        }

        /// <summary>
        /// Defaults to SL, bits 1 through 32, leaving OL and PL clear.
        /// </summary>
        void XW(JUQ I = JUQ.SL);
        bool NW(bool I = true);
        bool IW(JUQ I);
        event System.EventHandler YQ;
    }

    public enum ADB
    {
        LL = 0,
        I = LL,
        Z = 1,
        WL = 2,
        DL = WL,
    }

    public delegate void ODB(object sender, PDB e);

    public enum JDB
    {
        I = 0,
        Z
    }

    /// <summary>
    /// DL aliases Z, so LL is 2 and WL is 3.
    /// </summary>
    public enum LDB
    {
        I = 0,
        Z,
        DL = Z,
        LL,
        WL
    }

    internal enum RDB
    {
        I = 0,
        Z,
        DL,
        LL,
        WL,
        QL,
        BL,
        VL,
        OL
    }

    public delegate void BDB(object sender, VDB e);

    public delegate void WDB(object sender, QDB e);

    /// <summary>
    /// Z aliases I, the empty set of flags, so DL is the only real bit.
    /// </summary>
    [System.Flags]
    public enum SDB
    {
        I = 0,
        Z = I,
        DL = 1
    }

    public delegate void UUQ(object sender, DDB e);
    public delegate void XUQ(GJN parentTask, System.Collections.Generic.IList<SUQ> list);

    internal interface ZUQ
    {
        void FW();
        /// <summary>
        /// EDB.PL calls this before returning true.
        /// </summary>
        void CW();
    }

    public interface HUQ : RUQ, System.IDisposable, System.IServiceProvider, System.ComponentModel.Design.IServiceContainer, TUQ, MUQ, AUQ
    {
        XJN LB(bool I);
        DPB DB
        {
            get;
        }
    }
}
