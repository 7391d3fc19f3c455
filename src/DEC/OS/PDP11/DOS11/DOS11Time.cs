/*
 * Converts a DOS-11 time held in two 16-bit words into a WTime of hours, minutes and seconds, and
 * back. The count is in sixtieths of a second, spread over the two words at 15 bits each. That is
 * why the high word is weighted by 0x8000 when the words are joined, and bit 15 of each word is
 * masked off.
 */
using System;

using Ru.RenleRen.Helpers;
using Ru.RenleRen.Support.Interfaces;

namespace Ru.RenleRen.DEC.OS.PDP11.DOS11
{
        [Serializable]

        public class DOS11Time
        {
                WTime time;

                public DOS11Time(uint value)
                {
                        time = Decode(value);
                }
                /// <summary>
                /// value[offset] is the high word and value[offset + 1] the low word.
                /// </summary>
                public DOS11Time(IArray<ushort> value, int offset)
                {
                        time = Decode((uint)(value[offset] * 0x10000 + value[offset + 1]));
                }

                public WTime Time
                {
                        get => time;
                        set => time = value;
                }


                /// <summary>
                /// Example: 450450 ticks gives 450450 / 216000 = 2 hours, the remaining 18450 gives
                /// 5 minutes, and the remaining 450 gives 7 seconds; the last 30 ticks are dropped.
                /// </summary>
                public static WTime Decode(uint w, IInformator informator = null)
                {
                        WTime time = new WTime();
                        UInt16 high = (UInt16)(w / 0x10000);
                        UInt16 low = (UInt16)(w % 0x10000);

                        int ticks = ((high & 0x7FFF) * 0x8000) + (low & 0x7FFF);

                        UInt32 t = (UInt32)(ticks / 60 / 60 / 60);
                        time.Hour = t;
                        ticks -= (int)t * 60 * 60 * 60;

                        t = (UInt32)(ticks / 60 / 60);
                        time.Minute = t;
                        ticks -= (int)t * 60 * 60;

                        t = (UInt32)(ticks / 60);
                        time.Second = t;

                        return time;
                }
                public static uint Encode(WTime t)
                {
                        uint ticks = ((t.Hour * 60 + t.Minute) * 60 + t.Second) * 60;
                        // Example: 2:05:07 is 7507 seconds or 450420 ticks; 450420 / 0x8000 = 13
                        // goes to the high word and 24436 to the low, and Decode reads this back
                        // as 450420.
                        return (ticks / 0x8000) * 0x10000 + ticks % 0x8000;
                }

                public static explicit operator uint(DOS11Time d) => Encode(d.Time);
                public static explicit operator DOS11Time(uint b) => new DOS11Time(b);
        }
}
