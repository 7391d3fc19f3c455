namespace Ru.RenleRen.Common.Devices {
  public static partial class DevicesDescription {
    public static long CPM8ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = blkNum % 26;
      if (t >= 2) {
        d = checked(d * 6 % 26 + d / 13);
      }
      return checked(t * 26 + d);
    }

    public static long RX01RX02ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = (blkNum % 26) << 1;
      if (d >= 26) {
        d = checked(d + 1);
      }

      long
        c = checked(d + 6 * t) % 26;
      t = checked(t + 1);
      t %= 77;
      return checked(t * 26 + c);
    }

    public static long RX08ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = checked((blkNum % 26) * 3);
      if (d >= 26) {
        d = checked(d + 1);
      }

      long
        c = d % 26;
      return checked((t + 1) % 77 * 26 + c);
    }

    public static long RX08ToPhysical2(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 26,
        d = checked((blkNum % 26) * 3);
      if (d >= 26) {
        d = checked(d + 1);
      }

      long c = checked(d + 6 * t) % 26;
      t = checked(t + 1);
      t %= 77;
      return checked(t * 26 + c);
    }

    public static long FD1ToPhysical(long blkNum, long maxBlkNum) {
      long
        r = blkNum;
      if (blkNum < 1216) {
        long
          t = blkNum / 16,
          d = checked(blkNum % 16 + 4 * t) % 16;
        r = checked(26 + t * 16 + d);
      }
      else {
        r = checked(r - 1216);
      }

      return r;
    }

    public static long RX50ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 10,
        d = (blkNum % 10) << 1;
      if (d >= 10) {
        d = checked(d + 1);
      }

      long
        c = checked(d + 2 * t) % 10;
      t = checked(t + 1);
      t %= 80;
      return checked(t * 10 + c);
    }

    public static long DSRX50ToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 800;
      blkNum %= 800;
      long
        c = blkNum / 10,
        d = (blkNum % 10) << 1;
      if (d >= 10) {
        d = checked(d + 1);
      }

      long
        e = checked(d + 2 * c) % 10;
      c = checked(c + 1);
      c %= 80;
      return checked(((c * 2) + t) * 10 + e);
    }

    public static long RX50ToPhysicalS(long blkNum, long maxBlkNum) {
      return checked(blkNum + 10) % maxBlkNum;
    }
    public static long RX50ToPhysicalS2(long blkNum, long maxBlkNum) {
      return checked(blkNum + 20) % maxBlkNum;
    }

    public static long OSA0ToPhysical(long blkNum, long maxBlkNum) {
      return OSAToPhysicalC(0, blkNum, maxBlkNum);
    }

    public static long OSA1ToPhysical(long blkNum, long maxBlkNum) {
      return OSAToPhysicalC(1, blkNum, maxBlkNum);
    }

    public static long OSAToPhysicalC(long dev, long blkNum, long maxBlkNum) {
      long
        t = blkNum / 10,
        d = (blkNum % 10) << 1;
      if (d >= 10) {
        d = checked(d + 1);
      }

      long
        c = checked(d + 2 * t) % 10;
      t = checked(t + 1);
      t %= 80;
      return checked((t * 2 + dev) * 10 + c);
    }

    public static long OSAHToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 10,
        d = blkNum % 10,
        c = checked(t * 2 % 10 + d * 2) % 10;
      if (((blkNum % 10) >= 5)) {
        c = checked(c + 1);
      }

      t = checked(t + 1);
      if ((t > 79)) {
        t = 0;
      }

      return checked(t * 10 + c);
    }

    public static long AppleToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 16,
        s = blkNum % 16;
      return checked((t + 1) % 35 * 16 + (4 * (t % 4) + s * 3) % 16);
    }

    public static long Apple0ToPhysical(long blkNum, long maxBlkNum) {
      return AppleToPhysicalC(0, blkNum, maxBlkNum);
    }

    public static long Apple1ToPhysical(long blkNum, long maxBlkNum) {
      return AppleToPhysicalC(1, blkNum, maxBlkNum);
    }

    public static long AppleToPhysicalC(long dev, long blkNum, long maxBlkNum) {
      long
        t = blkNum / 16,
        s = blkNum % 16;
      return checked(((t + 1) % 35 * 2 + dev) * 16 + (4 * (t % 4) + s * 3) % 16);
    }

    public static long RDToPhysical(long blkNum, long maxBlkNum) {
      return checked(blkNum + 1) % maxBlkNum;
    }

    public static long DWKToPhysical(long blkNum, long maxBlkNum) {
      long
        t = blkNum / 16,
        s = checked(blkNum % 16 + 1) % 16;
      return checked(t * 16 + s);
    }
  }
}
