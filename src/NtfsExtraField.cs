/*
 * Reads and writes a record of three Windows file times. The record is a leading 4-byte value
 * followed by entries of a 2-byte tag, a 2-byte length and that many data bytes. Import takes the
 * modification, access and creation times from the first entry with tag 1. Export always writes
 * exactly one such entry in the same order. Setters accept only times that convert to a UTC file
 * time.
 */
using System;
using System.IO;

internal sealed class NtfsExtraField : ExtraField {
#region Fields 

   private DateTime accessedTime = DateTime.FromFileTime(0);
   private DateTime modifiedTime = DateTime.FromFileTime(0);
   private DateTime createdTime = DateTime.FromFileTime(0);

#endregion Fields 

#region Constructors 

   public NtfsExtraField() {}


#endregion Constructors 

#region Properties 

   public short ID {
      get {
         return 10;
      }
   }

   public void Import(byte[] buffer, int index, int count) {
      using (System.IO.MemoryStream memory = new MemoryStream(buffer, index, count, false))
      using (LittleEndianStream br = new LittleEndianStream(memory)) {
         // The leading 4-byte value is read and ignored.
         br.ReadInt32();
         while (br.Position < br.Length) {
            int tag = br.ReadUInt16();
            int length = br.ReadUInt16();
            // A tag-1 entry shorter than 24 bytes cannot hold three 8-byte times, so reading stops
            // and the default times stay.
            if (tag == 1) {
               if (length < 24)
                  break;
               long fileTime = br.ReadInt64();
               modifiedTime = DateTime.FromFileTime(fileTime);
               long fileTime1 = br.ReadInt64();
               accessedTime = DateTime.FromFileTime(fileTime1);
               long fileTime3 = br.ReadInt64();
               createdTime = DateTime.FromFileTime(fileTime3);
               break;
            }
            // Entries with any other tag are skipped using their declared length.
            br.Seek(length, System.IO.SeekOrigin.Current);
         }
      }
   }


   public byte[] Export() {
      using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
      using (LittleEndianStream bw = new LittleEndianStream(memory)) {
         bw.SetOwnsStream(false);
         // Writes zero, then tag 1 with length 24, giving 32 bytes in all.
         bw.WriteInt32(0);
         bw.WriteInt16(1);
         bw.WriteInt16(24);
         bw.WriteInt64(modifiedTime.ToFileTime());
         bw.WriteInt64(accessedTime.ToFileTime());
         bw.WriteInt64(createdTime.ToFileTime());
         return memory.ToArray();
      }
   }

   /// <summary>
   /// ToFileTimeUtc throws for times it cannot express, such as times before the file-time epoch,
   /// and that throw becomes false.
   /// </summary>
   internal static bool IsValidFileTime(System.DateTime time) {
      bool valid = true;
      try {
         time.ToFileTimeUtc();
      } catch {
         valid = false;
      }
      return valid;
   }


   internal System.DateTime ModifiedTime() {
      return modifiedTime;
   }

   internal void SetModifiedTime(System.DateTime value) {
      if (!IsValidFileTime(value))
         throw new System.ArgumentOutOfRangeException(StringResources.LookupString(1782690308));
      modifiedTime = value;
   }

   internal System.DateTime CreatedTime() {
      return createdTime;
   }

   internal void SetCreatedTime(System.DateTime value) {
      if (!IsValidFileTime(value))
         throw new System.ArgumentOutOfRangeException(StringResources.LookupString(1782690308));
      createdTime = value;
   }

   internal System.DateTime AccessedTime() {
      return accessedTime;
   }

   internal void SetAccessedTime(System.DateTime value) {
      if (!IsValidFileTime(value))
         throw new System.ArgumentOutOfRangeException(StringResources.LookupString(1782690308));
      accessedTime = value;
   }
#endregion Properties 
}
