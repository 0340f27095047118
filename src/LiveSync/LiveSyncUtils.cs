using System;

using System.Runtime.InteropServices;
using Windows.Win32;


namespace ElraLor.LiveSync.Revit.LiveSync
{
  public static class LiveSyncUtils
  {
    #region string hashing
    /// <summary>
    /// Hashes a string into a ulong using the system HashData function.
    /// </summary>

    public static ulong HashString(this string str)
    {
      var result = new ulong[1];
      PInvoke.HashData(MemoryMarshal.AsBytes(str.AsSpan()), MemoryMarshal.AsBytes(result.AsSpan())).ThrowOnFailure();
      return result[0];
    }
    #endregion
  }
}
