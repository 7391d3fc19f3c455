/*
 * Lists the storage devices the program knows about. Each Device member carries three attributes:
 * a display name, a mnemonic and a free-text description. DeviceType separately classifies a
 * device by fixed or variable block size. IDeviceType pairs a settable Device value with the
 * read-only name and mnemonic strings an implementor reports for it. Device values are written
 * explicitly and run from 0 to 48 without gaps, so each integer in that range casts to exactly one
 * member. Mnemonics, unlike values and DeviceName strings, repeat across members.
 */
using Ru.RenleRen.Attributes.CommonAttributes;
using System.ComponentModel;


namespace Ru.RenleRen.Common.Devices
{
    /// <summary>
    /// !!!!!!MUST BE AS ODS-2 (SIMH)!!!!!!
    /// </summary>
    public enum Device
    {
        /// <summary>
        /// Path has value 0, so it is also default(Device): an uninitialized Device field or array
        /// element reads as Path rather than as any disk or tape.
        /// </summary>
        [DeviceName("Path")]
        [DeviceMnemonic("PATH")]
        [Description("Windows folder")]
        Path = 0,
        [DeviceName("Disk")]
        [DeviceMnemonic("DG")]
        [Description("Generic Disk")]
        Disk = 1,
        [DeviceName("Tape")]
        [DeviceMnemonic("TG")]
        [Description("Generic tape")]
        Tape = 2,
        [DeviceName("CPM8")]
        [DeviceMnemonic("CPM8")]
        [Description("CP/M 8\" floppy disk")]
        CPM8 = 3,
        [DeviceName("TU60")]
        [DeviceMnemonic("CT")]
        [Description("CT - TA11/TU60, 93000 bytes, 87000 bytes for 256 byte block size")]
        TU60 = 4,
        [DeviceName("TM11")]
        [DeviceMnemonic("MT")]
        [Description("MT - TM11/(*), 5-20 Mbytes on a 2400' 0.5\" wide magnetic tape on a standard 10-1/2\" reel. It supports 7-track operation at 200, 556, and 800 BPI, and 9-track at 800 BPI")]
        TM11 = 5,
        [DeviceName("TU56")]
        [DeviceMnemonic("DT")]
        [Description("DT - TC11/TU56")]
        TU56 = 6,
        [DeviceName("TU58")]
        [DeviceMnemonic("DD")]
        [Description("DD - (RS232)/TU58")]
        TU58 = 7,
        [DeviceName("RX01")]
        [DeviceMnemonic("DX")]
        [Description("DX - (RX11, RXV11)/RX01")]
        RX01 = 8,
        [DeviceName("RX02")]
        [DeviceMnemonic("DY")]
        [Description("DY - (RX211, RXV21)/RX02")]
        RX02 = 9,
        [DeviceName("R8X01")]
        [DeviceMnemonic("RX08")]
        [Description("OS8 - RX8/RX01")]
        R8X01 = 10,
        [DeviceName("FD1")]
        [DeviceMnemonic("FD1")]
        [Description("FD1 - (RX01 from SMS ?? http://bitsavers.org/bits/SMS)")]
        FD1 = 11,
        [DeviceName("RX50")]
        [DeviceMnemonic("DZ")]
        [Description("DZ - (RQDX1, RQDX2, RQDX3, RUX50, RCX50)/RX50")]
        RX50 = 12,
        /// <summary>
        /// RX50S, DSRX50, DRX50S and DRX50S2 are separate members with their own mnemonics (DZS,
        /// DSDZ, DDZS, DDZS2), so each RX50 layout variant can be picked by mnemonic, unlike the
        /// shared mnemonics further down.
        /// </summary>
        [DeviceName("RX50S")]
        [DeviceMnemonic("DZS")]
        [Description("DZS - (RQDX1, RQDX2, RQDX3, RUX50, RCX50)/RX50S nonnterlaced, but with cylinder shifts")]
        RX50S = 13,
        [DeviceName("DSRX50")]
        [DeviceMnemonic("DSDZ")]
        [Description("DSDZ - (RQDX1, RQDX2, RQDX3, RUX50, RCX50)/DSRX50 double (with 2 heads) RX50, second head blocks after first head blocks (spanned)")]
        DSRX50 = 14,
        [DeviceName("DRX50S")]
        [DeviceMnemonic("DDZS")]
        [Description("DRX50S - double (with 2 heads) RX50 deinterlaced, but with 1 cylinder shifts")]
        DRX50S = 15,
        [DeviceName("DRX50S2")]
        [DeviceMnemonic("DDZS2")]
        [Description("DRX50S2 - double (with 2 heads) RX50 deinterlaced, but with 2 cylinder shifts")]
        DRX50S2 = 16,
        [DeviceName("R8X50")]
        [DeviceMnemonic("DZ8")]
        [Description("OS8 RX50")]
        R8X50 = 17,
        /// <summary>
        /// OSA0/OSA1 and OSAH0/OSAH1 each give one member per head; their mnemonics equal their
        /// DeviceName strings, as do those of CPM8, FD1, HX, MY and the APPLE members.
        /// </summary>
        [DeviceName("OSA0")]
        [DeviceMnemonic("OSA0")]
        [Description("OSA0 - MS0515 double sided disk - head 0")]
        OSA0 = 18,
        [DeviceName("OSA1")]
        [DeviceMnemonic("OSA1")]
        [Description("OSA1 - MS0515 double sided disk - head 1")]
        OSA1 = 19,
        [DeviceName("OSAH0")]
        [DeviceMnemonic("OSAH0")]
        [Description("OSAH0 - MS0515 double sided disk - only head 0 readed")]
        OSAH0 = 20,
        [DeviceName("OSAH1")]
        [DeviceMnemonic("OSAH1")]
        [Description("OSAH1 - MS0515 double sided disk - only head 1 readed")]
        OSAH1 = 21,
        /// <summary>
        /// DeviceName here is upper case while the member is Apple (likewise Apple0, Apple1, RL02v2
        /// and RL02v3), so matching a name string against member names needs a case-insensitive
        /// comparison or the attribute value itself.
        /// </summary>
        [DeviceName("APPLE")]
        [DeviceMnemonic("APPLE")]
        [Description("Apple - from some Poland PDP-11 clone")]
        Apple = 22,
        [DeviceName("APPLE0")]
        [DeviceMnemonic("APPLE0")]
        [Description("Apple0 - from some Poland PDP-11 clone, double sided - head 0")]
        Apple0 = 23,
        [DeviceName("APPLE1")]
        [DeviceMnemonic("APPLE1")]
        [Description("Apple1 double sided - from some Poland PDP-11 clone, double sided - head 1")]
        Apple1 = 24,
        [DeviceName("RS11")]
        [DeviceMnemonic("DF")]
        [Description("DF - RF11/RS11 (up to 8 devices as single unit)")]
        RS11 = 25,
        [DeviceName("RS64")]
        [DeviceMnemonic("DC")]
        [Description("DC - RC11/RS64")]
        RS64 = 26,
        [DeviceName("RS03")]
        [DeviceMnemonic("DS")]
        [Description("DS - (RH11, RH70, RH10)/RS04")]
        RS03 = 27,
        /// <summary>
        /// RS03 and RS04 share the DS mnemonic, so the mnemonic alone cannot pick between them;
        /// only the value or DeviceName is unique here.
        /// </summary>
        [DeviceName("RS04")]
        [DeviceMnemonic("DS")]
        [Description("DS - (RH11, RH70, RH10)/RS04")]
        RS04 = 28,
        /// <summary>
        /// RK024 and RK035 both use DK, so a mnemonic-to-device lookup has two candidates.
        /// </summary>
        [DeviceName("RK024")]
        [DeviceMnemonic("DK")]
        [Description("RK - RK11C/(RK02 RK04)")]
        RK024 = 29,
        [DeviceName("RK035")]
        [DeviceMnemonic("DK")]
        [Description("RK - (RK11D,RKV11D)/(RK03,RK05)")]
        RK035 = 30,
        /// <summary>
        /// Four members, RL01, RL02, RL02v2 and RL02v3, share DL; the two variants differ from RL02
        /// only in value, name and description.
        /// </summary>
        [DeviceName("RL01")]
        [DeviceMnemonic("DL")]
        [Description("DL - (RL11,RLV11,RLV12)/RL01")]
        RL01 = 31,
        [DeviceName("RL02")]
        [DeviceMnemonic("DL")]
        [Description("DL - (RL11,RLV11,RLV12)/RL02")]
        RL02 = 32,
        [DeviceName("RL02V2")]
        [DeviceMnemonic("DL")]
        [Description("DL - (RL11,RLV11,RLV12)/RL02, variant 2 for XXDP v2.x")]
        RL02v2 = 33,
        [DeviceName("RL02V3")]
        [DeviceMnemonic("DL")]
        [Description("DL - (RL11,RLV11,RLV12)/RL02, variant 3 for XXDP v2.x")]
        RL02v3 = 34,
        /// <summary>
        /// RK06/RK07 share DM, RP02/RP03 share DP, RP04 to RP06 share DB and RM023/RM05 share DR,
        /// so each of these mnemonics is ambiguous in the same way.
        /// </summary>
        [DeviceName("RK06")]
        [DeviceMnemonic("DM")]
        [Description("DM - RK611/RK07")]
        RK06 = 35,
        [DeviceName("RK07")]
        [DeviceMnemonic("DM")]
        [Description("DM - RK611/RK07")]
        RK07 = 36,
        [DeviceName("RP02")]
        [DeviceMnemonic("DP")]
        [Description("DP - RP11/RP02")]
        RP02 = 37,
        [DeviceName("RP03")]
        [DeviceMnemonic("DP")]
        [Description("DP - RP11/RP03")]
        RP03 = 38,
        [DeviceName("RP04")]
        [DeviceMnemonic("DB")]
        [Description("DB - (RH11, RH70)/RP04")]
        RP04 = 39,
        [DeviceName("RP05")]
        [DeviceMnemonic("DB")]
        [Description("DB - (RH11, RH70)/RP05")]
        RP05 = 40,
        [DeviceName("RP06")]
        [DeviceMnemonic("DB")]
        [Description("DB - (RH11, RH70)/RP06")]
        RP06 = 41,
        [DeviceName("RM023")]
        [DeviceMnemonic("DR")]
        [Description("DR - (RH11, RH70)/(RM02, RM03)")]
        RM023 = 42,
        [DeviceName("RM05")]
        [DeviceMnemonic("DR")]
        [Description("DR - (RH11, RH70)/RM05")]
        RM05 = 43,
        /// <summary>
        /// DeviceName is DU, the same as the member, but the mnemonic is MSCP, so searching the
        /// mnemonics for DU finds nothing.
        /// </summary>
        [DeviceName("DU")]
        [DeviceMnemonic("MSCP")]
        [Description("DU - MSCP")]
        DU = 44,
        /// <summary>
        /// RD and DWK, the last member, both use mnemonic DW, although they are not adjacent in the
        /// list.
        /// </summary>
        [DeviceName("RD")]
        [DeviceMnemonic("DW")]
        [Description("RD - Pro Series")]
        RD = 45,
        [DeviceName("HX")]
        [DeviceMnemonic("HX")]
        [Description("HX - Emulated VT52 disk drive")]
        HX = 46,
        [DeviceName("MY")]
        [DeviceMnemonic("MY")]
        [Description("MY from DWK, MZ from UKNC")]
        MY = 47,
        /// <summary>
        /// DWK holds the highest value, 48. Because every value is written explicitly, a new member
        /// needs its own unused number; reusing one would make two members compare equal.
        /// </summary>
        [DeviceName("DWK")]
        [DeviceMnemonic("DW")]
        [Description("RD from DWK")]
        DWK = 48
    }

    /// <summary>
    /// the way how disk based on
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Unknown - need to robust identify
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Not applicable - cannot divide any device to variable and fixed block size
        /// </summary>
        NotApplicable = 1,
        /// <summary>
        /// Variable block size
        /// </summary>
        VariableBlockSize = 2,
        /// <summary>
        /// Fixed block size
        /// </summary>
        FixedBlockSize = 3
        
    }

    /// <summary>
    /// Implementors must vote about definition of device type
    /// </summary>
    public interface IDeviceType
    {
        /// <summary>
        /// The element
        /// </summary>
        Device Device { get; set;  }

        /// <summary>
        /// Name
        /// </summary>
        string DeviceName {  get; }

        /// <summary>
        /// Mnemonic
        /// </summary>
        string Mnemonic { get; }
    }
}
