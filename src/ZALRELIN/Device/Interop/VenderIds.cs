/*
 * Groups 16-bit vendor identifiers by mobile platform in four enums. An int vendor value can be
 * cast to one of them and checked with Enum.IsDefined. The same value can appear in more than one
 * enum, so a lookup across several enums may match more than one platform.
 */
using System.Reflection;

namespace ZALRELIN.Device.Interop {
    #region Android Venders

    [Obfuscation]
    public enum AndroidVenderIds {
        Google = 0x18D1,        // 6353
        HTC = 0x0BB4,           // 2996
        Samsung = 0x04E8,       // 1256
        Moto = 0x22B8,
        LGE = 0x1004,           // 4LGE
        HUAWEI = 0x12D1,        // 4817
        Acer = 0x0502,          // 1282
        SonyEricsson = 0x0FCE,  // 4046
        FOXCONN = 0x0489,       // 1161 - FOXCONN(pcb) for Google Nexus One       
        DELL = 0x413C,          // 16700
        nVidia = 0x0955,        // 2389 - Nvidia Tegra 2 Tablet(OTG)
        GarminAsus = 0x091E,    // 2334 - Garmin-ASUS tablet(Padfone)
        Sharp = 0x04DD,         // 1245
        ZTE = 0x19D2,           // 6610
        Kyocera = 0x482,        // 1154
        Pantech = 0x10A9,       // 4265
        Qualcomm = 0x5c6,       // 1478
        OTGV = 0x2257,          // 8791
        NEC = 0x0409,           // 1033
        Panasonic = 0x04DA,     // 1242
        Toshiba = 0x0930,       // 2352
        SK_TELESYS = 0x1F53,    // 8019
        KT_TECH = 0x2116,       // 8470
        Asus = 0x0B05,          // 2821
        Philips = 0x0471,       // 1137
        TexasInstruments = 0x0451,  // 1105
        Lenovo = 0x17EF,        // 6127
        /// <summary>
        /// Repeats the 0x05C6 value declared earlier in this enum, so Enum.ToString and
        /// Enum.GetName on it may return either name.
        /// </summary>
        Haier = 0x05C6,         // 1478, PID=860E
        TCL = 0x1BBB,           // 7099
        Oppo = 0x22D9,          // 8921
        CoolPad = 0x1EBF,       // 7871
        Hisense = 0x109B,       // 4251, PID=6020,etc
        Cube = 0x2207,          // 8711
        Pegatron = 0x1D4D,      // 7501
        MEIZU = 0x0547,         // 1351
        MEIZU2 = 0x2A45,        // 10821
        Sprd = 0x1782,          // 6018
        Xiaomi = 0x2717,        // 10007
        Micromax = 0x1C9E,      // 7326
        LUMIGON = 0x25E3,       // 9699
        Quanta = 0x0408,        // 1032
        INQ_Mobile = 0x2314,    // 8980
        Lab126 = 0x1949,        // 6473
        KOBO = 0x2237,          // 8759
        POSITIVO = 0x1662,      // 5730
        VIZIO = 0xE040,         // 57408
        COMPAL = 0x1219,        // 4633
        IRIVER = 0x2420,        // 9248
        GIGABYTE = 0x0414,      // 1044
        FUNAI = 0x0F1C,         // 3868
        /// <summary>
        /// Repeats 0x0451 from earlier in this enum, so both names parse to one value and compare
        /// equal.
        /// </summary>
        TI = 0x0451,            // 1105
        /// <summary>
        /// Also a repeat: 0x0955 is declared earlier in this enum under another name.
        /// </summary>
        NVIDIA = 0x0955,        // 2389
        Smartisan = 0x29A9,     // 10665
        OnePlus = 0x2A70,       // 10864
        Onkyo = 0x0746,         // 0x746
        Amazon = 0x0E8D,        // 3725
    };
    #endregion Android Venders
    #region WindowsPhoneVenderIds
    [Obfuscation]
    public enum WindowsPhoneVenderIds {
        Microsoft = 0x045E,     // 1118
        /// <summary>
        /// This value and the next three members' values also appear in AndroidVenderIds, so one
        /// vendor value can belong to both enums.
        /// </summary>
        Samsung = 0x04E8,       // 1256
        LGE = 0x1004,
        HUAWEI = 0x12D1,
        ZTE = 0x19D2,
        NOKIA = 0x421         // 1057
    }
    #endregion WindowsPhoneVenderIds
    #region BlackBerry Venders

    [Obfuscation]
    public enum BlackBerryVenderIds {
        /// <summary>
        /// A single member, so any other value is undefined here, although a cast still produces
        /// it.
        /// </summary>
        RIM = 0x0FCA    // 4042
    };
    #endregion BlackBerry Venders

    #region IOSVenderIds

    public enum IOSVenderIds {
        [Obfuscation]
        Apple = 0x05AC
    };
    #endregion IOSVenderIds
}
