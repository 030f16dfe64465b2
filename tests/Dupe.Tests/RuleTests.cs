/*
 * Checks the reading and collecting rules directly, without the form. Character and warehouse
 * bytes built by Layout are turned into hex strings and parsed into a collector dictionary keyed
 * per item. The exclusion, hex-slicing and file-reading helpers are each pinned to exact outputs.
 */
namespace Dupe.Tests {
using Quadaro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The rules the scan rests on: how the files are read and how their items are collected.
/// </summary>
public class RuleTests {

    [Fact]
    public void InventoryReadsItemEntriesAndSkipsTheOthers() {
        byte[] Other = Layout.CharacterEntry("Bow", 200, 3);
        // Not the bag marker: the entry is skipped, and its size still leads to the next one.
        Other[4] = 0x85;
        // Of four entries, two are kept: the altered one is skipped, the potion is excluded, and
        // both Sword and the tagged Shield are read.
        string Hex = Layout.Hex(Layout.CharacterFile(Other, Layout.CharacterEntry("Sword", 100, 7),
            Layout.CharacterEntry("Mana Potion", 5, 9), Layout.CharacterEntry("Shield", 300, 11, true)));
        Dictionary<string, ArrayList> Collector = new Dictionary<string, ArrayList>();
        // Parse returns the number of items it added to the collector.
        Assert.Equal(2, Inventory.Parse("Alice", Hex, ref Collector));
        Assert.Equal(new[] { "Sword 100 7 Alice", "Shield 300 11 Alice" },
            Collector.Values.Select(Item => string.Join(" ", Item.ToArray())));
    }

    [Fact]
    public void WarehouseReadsItsRecordsUnlessByteFourIs255() {
        // The checksum is read from three bytes, so its top byte is dropped.
        byte[] File = Layout.WarehouseFile(Layout.Item("Ring", 400, 13), Layout.Item("Axe", 500, 0x01000005));
        Dictionary<string, ArrayList> Collector = new Dictionary<string, ArrayList>();
        Assert.Equal(2, Warehouse.Parse("Carol", Layout.Hex(File), ref Collector));
        // The second checksum, 0x01000005, is read as 0x000005, which is 5.
        Assert.Equal(new[] { "Ring 400 13 (WH)Carol", "Axe 500 5 (WH)Carol" },
            Collector.Values.Select(Item => string.Join(" ", Item.ToArray())));
        // Index 4 lies inside the 48-byte zero header that WarehouseFile writes first.
        File[4] = 255;
        Collector.Clear();
        Assert.Equal(0, Warehouse.Parse("Carol", Layout.Hex(File), ref Collector));
        Assert.Empty(Collector);
    }

    [Fact]
    public void DicoAddsANewKeyAndEachHolderOnce() {
        Dictionary<string, ArrayList> Collector = new Dictionary<string, ArrayList>();
        // True is returned only when a new item key is added; a new holder on an existing key
        // gives false.
        Assert.True(Dico.Add(ref Collector, "Alice", "Sword", 100, 7));
        Assert.False(Dico.Add(ref Collector, "Bob", "Sword", 100, 7));
        Assert.False(Dico.Add(ref Collector, "Bob", "Sword", 100, 7));
        // A field read as zero is a half-read record, and is not kept.
        Assert.False(Dico.Add(ref Collector, "Carol", "Sword", 100, 0));
        // The single value list holds the name, head and checksum as strings, then the holders in
        // the order they were added.
        Assert.Equal(new object[] { "Sword", "100", "7", "Alice", "Bob" }, Assert.Single(Collector.Values).ToArray());
    }

    [Fact]
    public void ExcludeLeavesOutPotionsInAnyCase() {
        Assert.True(Exclude.Item("Big POTION of life"));
        Assert.False(Exclude.Item("Sword"));
    }

    [Fact]
    public void HexadecimalReadsLittleEndianAndGivesZeroOutOfRange() {
        // "0102" holds two bytes, so two bytes from index 1 run past the end, and a zero length
        // also gives "00".
        Assert.Equal("00", Hexadecimal.HexSubstring("0102", 1, 2));
        Assert.Equal("00", Hexadecimal.HexSubstring("0102", 0, 0));
        Assert.Equal("C3B2A1", Hexadecimal.HexReverse("A1B2C3"));
        // The two bytes at byte index 1 are 01 00, and read little-endian they give 1.
        Assert.Equal(1u, Hexadecimal.HexExtract32("AA0100", 1, 2));
        Assert.Equal(0u, Hexadecimal.HexExtract32("AA", 1, 4));
        // The reading stops at the first zero byte, so the 43 after it is not included.
        Assert.Equal("AB", Hexadecimal.HexToASCII("4142004300"));
    }

    [Fact]
    public void OpenBinaryReadsPastItsBufferAndRefusesAMissingFile() {
        string Name = Path.GetTempFileName();
        // The 5000 bytes are more than the reader's buffer holds, so it must read several times.
        byte[] Bytes = Enumerable.Range(0, 5000).Select(Index => (byte)Index).ToArray();
        File.WriteAllBytes(Name, Bytes);
        try {
            Assert.Equal(Layout.Hex(Bytes), FileReader.OpenBinary(Name));
        } finally {
            File.Delete(Name);
        }
        // A missing file raises a plain Exception with this message.
        Assert.Equal("The file doesn't exist", Assert.Throws<Exception>(() => FileReader.OpenBinary(Name)).Message);
    }
}

}
