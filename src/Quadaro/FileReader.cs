/*
 * Reads a whole file into a byte buffer that doubles when full, then returns its bytes as an
 * uppercase hex string with two characters per byte and no separators.
 */
namespace Quadaro {

using System;
using System.IO;

internal static class FileReader {

	public static string OpenBinary(string FileName) {
        // 4000 bytes is only the starting buffer size. Larger files are still read in full.
        return OpenBinary(FileName, 4000);
	}

    public static string OpenBinary(string FileName, int Length) {
        // A missing file raises a plain Exception, whose message Dupe's per-file catch logs.
        if (!File.Exists(FileName)) {
            throw new Exception("The file doesn't exist");
        }
        byte[] Bytes = new byte[Length];
        int I = 0;
        using (FileStream FS = new FileStream(FileName, FileMode.Open, FileAccess.Read)) {
            int Read;
            while ( (Read = FS.Read(Bytes, I, Bytes.Length - I)) > 0 ) {
                I += Read;
                if (I == Bytes.Length) {
                    int Next = FS.ReadByte();
                    if (Next == -1) { break; }
                    byte[] NewFile = new byte[Bytes.Length * 2];
                    Array.Copy(Bytes, NewFile, Bytes.Length);
                    NewFile[I] = (byte)Next;
                    Bytes = NewFile;
                    I++;
                }
            }
        }
        byte[] Converted = new byte[I];
        Array.Copy(Bytes, Converted, I);
		return BitConverter.ToString(Converted).Replace("-", "");
	}

}

}
