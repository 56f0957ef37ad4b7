/*
 * Reads and writes a timestamp record made of a flag byte followed by up to three times, each a
 * signed 32-bit count of seconds since the Unix epoch. Times are held in local time and converted
 * to and from UTC at the record's edges. Each setter checks that its time fits in 32-bit seconds
 * and raises that time's flag, and Export writes only the flagged times, in modification, access,
 * creation order.
 */
using System;
using System.IO;

internal sealed class ExtendedTimestamp : ExtraField {
#region Inner Types 

   [Flags]
   internal enum TimestampFlags : byte {
      ModificationTime = 0x01,
      AccessTime = 0x02,
      CreateTime = 0x04
   }

#endregion Inner Types 

#region Fields 

   private TimestampFlags flags;
   private DateTime modifiedTime = new DateTime(1970, 1, 1);
   private DateTime accessedTime = new DateTime(1970, 1, 1);
   private DateTime createdTime = new DateTime(1970, 1, 1);

#endregion Fields 

#region Constructors 

   public ExtendedTimestamp() {}

#endregion Constructors 

#region Properties 

   public short ID {
      get {
         return 21589;
      }
   }

   public void Import(byte[] buffer, int index, int count) {
      using (MemoryStream memory = new MemoryStream(buffer, index, count, false))
      using (LittleEndianStream br = new LittleEndianStream(memory)) {
         flags = (TimestampFlags)(byte)br.ReadByte();
         // The flags byte is read first; each time is read only when the field is long enough for
         // it, because a short (central directory) field can carry the flags without the values.
         if ((flags & TimestampFlags.ModificationTime) != 0 && count >= 5) {
            int seconds = br.ReadInt32();
            // The seconds are signed, so negative values fall before the epoch. The UTC result is
            // shown in local time.
            modifiedTime = (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan(0, 0, 0, seconds, 0)).ToLocalTime();
         }
         // Each later time needs four more bytes beyond the current position. For example, count 9
         // with all flags set yields the modification and access times but not the creation time.
         if ((flags & TimestampFlags.AccessTime) != 0 && count >= memory.Position + 4) {
            int seconds = br.ReadInt32();
            accessedTime = (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan(0, 0, 0, seconds, 0)).ToLocalTime();
         }
         if ((flags & TimestampFlags.CreateTime) != 0 && count >= memory.Position + 4) {
            int seconds = br.ReadInt32();
            createdTime = (new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + new TimeSpan(0, 0, 0, seconds, 0)).ToLocalTime();
         }
      }
   }

   /// <summary>
   /// Writes whole UTC seconds, and the int cast drops any fraction. With the modification and
   /// access flags set, the output is 9 bytes: 1 + 4 + 4.
   /// </summary>
   public byte[] Export() {
      using (MemoryStream memory = new MemoryStream())
      using (LittleEndianStream bw = new LittleEndianStream(memory)) {
         bw.SetOwnsStream(false);
         bw.WriteByte((byte)flags);
         if ((flags & TimestampFlags.ModificationTime) != 0) {
            TimeSpan span = modifiedTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            int seconds = (int)span.TotalSeconds;
            bw.WriteInt32(seconds);
         }
         if ((flags & TimestampFlags.AccessTime) != 0) {
            TimeSpan span = accessedTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            int seconds = (int)span.TotalSeconds;
            bw.WriteInt32(seconds);
         }
         if ((flags & TimestampFlags.CreateTime) != 0) {
            TimeSpan span = createdTime.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            int seconds = (int)span.TotalSeconds;
            bw.WriteInt32(seconds);
         }
         return memory.ToArray();
      }
   }

   /// <summary>
   /// The bounds are the smallest and largest times that signed 32-bit seconds around the Unix
   /// epoch can hold. They are compared with the value as given, without converting its kind.
   /// </summary>
   internal static bool IsValidUnixTime(DateTime time) {
      return time >= new DateTime(1901, 12, 13, 20, 45, 52) && time <= new DateTime(2038, 1, 19, 3, 14, 7);
   }

   internal DateTime ModifiedTime() {
      return modifiedTime;
   }

   /// <summary>
   /// Besides these setters, Import is the only place that sets flags.
   /// </summary>
   internal void SetModifiedTime(DateTime value) {
      if (!IsValidUnixTime(value))
         throw new ArgumentOutOfRangeException(StringResources.LookupString(1782690308));
      flags |= TimestampFlags.ModificationTime;
      modifiedTime = value;
   }

   internal DateTime AccessedTime() {
      return accessedTime;
   }

   internal void SetAccessedTime(DateTime value) {
      if (!IsValidUnixTime(value))
         throw new ArgumentOutOfRangeException(StringResources.LookupString(1782690308));
      flags |= TimestampFlags.AccessTime;
      accessedTime = value;
   }

   internal DateTime CreatedTime() {
      return createdTime;
   }

   internal void SetCreatedTime(DateTime value) {
      if (!IsValidUnixTime(value))
         throw new ArgumentOutOfRangeException(StringResources.LookupString(1782690308));
      flags |= TimestampFlags.CreateTime;
      createdTime = value;
   }
#endregion Properties 
}
