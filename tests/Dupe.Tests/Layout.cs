using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

// The form and the stored folder are shared by the whole program, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dupe.Tests {

/// <summary>
/// Builds the bytes that Inventory.Parse and Warehouse.Parse read, server trees made of them, and
/// reaches the form's private controls.
/// </summary>
internal static class Layout {

    // [entry size] 84 01 00 83 01 00 8A 04 [head] 83 04 [count] 86 (n+3) 00 00 00 [name]; a tagged
    // entry is of type 87: 84 01 00 83 01 00 82 01 00 87 04 [head] 84 04 [count] 86 ...
    public static byte[] CharacterEntry(string Name, uint Head, uint Count, bool Tagged = false) {
        List<byte> Entry = new List<byte> { 0x84, 1, 0, 0x83, 1, 0 };
        Entry.AddRange(Tagged ? new byte[] { 0x82, 1, 0, 0x87, 4 } : new byte[] { 0x8A, 4 });
        Entry.AddRange(BitConverter.GetBytes(Head));
        Entry.AddRange(new byte[] { (byte)(Tagged ? 0x84 : 0x83), 4 });
        Entry.AddRange(BitConverter.GetBytes(Count));
        Entry.AddRange(new byte[] { 0x86, (byte)(Name.Length + 3), 0, 0, 0 });
        Entry.AddRange(Encoding.ASCII.GetBytes(Name));
        Entry.InsertRange(0, BitConverter.GetBytes((uint)Entry.Count + 4));
        return Entry.ToArray();
    }

    public static byte[] CharacterFile(params byte[][] Entries) {
        List<byte> Body = new List<byte>();
        foreach (byte[] Entry in Entries) { Body.AddRange(Entry); }
        byte[] File = new byte[1776 + Body.Count];
        BitConverter.GetBytes((uint)Entries.Length).CopyTo(File, 1764);
        BitConverter.GetBytes((uint)Body.Count).CopyTo(File, 1772);
        Body.CopyTo(File, 1776);
        return File;
    }

    public static byte[] CharacterFile(string Name, uint Head, uint Count) {
        return CharacterFile(CharacterEntry(Name, Head, Count));
    }

    // The markers of one record, each with a zero length, up to the head field.
    private static readonly byte[] WarehouseMarkers = {
        0x8E, 0x8B, 0x83, 0x83, 0xB7, 0x82, 0xBF, 0x87, 0x83, 0x83, 0x82, 0x83, 0x82 };

    public static byte[] WarehouseFile(params Tuple<string, uint, uint>[] Items) {
        List<byte> Block = new List<byte>();
        foreach (Tuple<string, uint, uint> Item in Items) {
            Block.Add(0);
            foreach (byte Marker in WarehouseMarkers) { Block.AddRange(new byte[] { Marker, 0 }); }
            Block.AddRange(new byte[] { 0xA0, 4 });
            Block.AddRange(BitConverter.GetBytes(Item.Item2));
            Block.AddRange(new byte[] { 0x83, 7, 0, 0, 0, 0 });
            Block.AddRange(BitConverter.GetBytes(Item.Item3).Take(3));
            Block.AddRange(new byte[] { 0x86, (byte)(Item.Item1.Length + 3), 0, 0, 0 });
            Block.AddRange(Encoding.ASCII.GetBytes(Item.Item1));
            Block.Add(0xA5);
        }
        Block.InsertRange(0, BitConverter.GetBytes((uint)Block.Count + 4));
        Block.InsertRange(0, new byte[48]);
        return Block.ToArray();
    }

    public static Tuple<string, uint, uint> Item(string Name, uint Head, uint Checksum) {
        return Tuple.Create(Name, Head, Checksum);
    }

    public static string Hex(byte[] Bytes) {
        return BitConverter.ToString(Bytes).Replace("-", "");
    }

    /// <summary>
    /// A server root in a temporary folder, with the dataserver folders named; Write puts a file
    /// at a path below it.
    /// </summary>
    public static string ServerTree(params string[] Folders) {
        string Root = Path.Combine(Path.GetTempPath(), "dupe-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        foreach (string Folder in Folders) {
            Directory.CreateDirectory(Path.Combine(Root, "dataserver", Folder));
        }
        return Root;
    }

    public static string Write(string Root, string Relative, byte[] Bytes) {
        string Name = Path.Combine(Root, "dataserver", Relative);
        Directory.CreateDirectory(Path.GetDirectoryName(Name));
        File.WriteAllBytes(Name, Bytes);
        return Name;
    }

    public static T Field<T>(object Owner, string Name) {
        return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
    }

    public static void Call(object Owner, string Name, params object[] Args) {
        Owner.GetType().GetMethod(Name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Owner, Args);
    }

    /// <summary>
    /// Whether X shows a window whose title matches, as xdotool finds it.
    /// </summary>
    public static bool OnScreen(string Title) {
        using (System.Diagnostics.Process Search = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(
                   "xdotool", "search --onlyvisible --name \"" + Title + "\"") { UseShellExecute = false, RedirectStandardOutput = true })) {
            string Found = Search.StandardOutput.ReadToEnd();
            Search.WaitForExit();
            return Found.Trim() != "";
        }
    }

    /// <summary>
    /// Runs the form's message loop until Done holds, for at most the given seconds.
    /// </summary>
    public static bool Pump(Func<bool> Done, int Seconds) {
        DateTime Limit = DateTime.Now.AddSeconds(Seconds);
        while (!Done() && DateTime.Now < Limit) {
            Application.DoEvents();
            System.Threading.Thread.Sleep(5);
        }
        return Done();
    }
}

/// <summary>
/// Points the stored server folder at a value for one test and puts the old value back after.
/// </summary>
internal sealed class StoredFolder : IDisposable {

    private readonly object Old;

    public StoredFolder(string Value) {
        using (RegistryKey Key = Registry.CurrentUser.CreateSubKey(@"Software\Quadaro")) {
            Old = Key.GetValue("ServerPath");
            if (Value != null) { Key.SetValue("ServerPath", Value); }
        }
    }

    public void Dispose() {
        using (RegistryKey Key = Registry.CurrentUser.CreateSubKey(@"Software\Quadaro")) {
            if (Old == null) {
                Key.DeleteValue("ServerPath", false);
            } else {
                Key.SetValue("ServerPath", Old);
            }
        }
    }
}

}
