/*
 * Walks the inventory body of a character file entry by entry and adds each named item that
 * Exclude.Item doesn't reject to the shared Collector through Dico.Add. Parse reads an entry count
 * and a body length from fixed offsets in Content and cuts out the body. For each entry it follows
 * a chain of one-byte markers and length-prefixed fields to find a unit value, a count and a name.
 * Entries whose markers don't match an accepted shape are skipped.
 */
using System.Collections;
using System.Collections.Generic;

namespace Quadaro {
  // The Inventory library reads the character files and collects
  // the inventory items, skipping the items to exclude.
  static class Inventory {
    // The function Parse extract all inventory items from the character files.
    public static int Parse(string Character, string Content, ref Dictionary<string, ArrayList> Collector) {
      uint Inventory = Hexadecimal.HexExtract32(Content, 1764, 4);
      uint Length = Hexadecimal.HexExtract32(Content, 1772, 4);
      // Inventory is unsigned, so this only catches zero, and an empty inventory returns before
      // the body is cut.
      if (Inventory <= 0) {
        return 0;
      }
      string Body = Hexadecimal.HexSubstring(Content, 1776, Length);
      // Position holds the start of the next entry, while Exit walks inside the current one.
      uint Position = 0;
      uint Size;
      uint Over;
      uint Count;
      uint Bag;
      uint Item;
      uint Unit;
      uint Uno;
      uint Dos;
      uint Tres;
      uint Quatro;
      uint Exit;
      uint Tag;
      uint Number;
      string Name;
      int Found = 0;
      for (uint Index = 0; Index < Inventory; Index++) {
        // Reset per entry so values never leak between entries; Unit and Count stay 0 when their
        // fields are absent.
        Unit = 0;
        Count = 0;
        Name = "";
        Exit = Position;
        Size = Hexadecimal.HexExtract32(Body, Exit, 4);
        // Position advances before parsing, so every continue below still lands on the next entry.
        Position += Size;
        Exit += 4;
        Over = Hexadecimal.HexExtract32(Body, Exit, 1);
        // A leading 1 marks a two-byte prefix, and Over lowers the expected bag marker from 132 to
        // 131.
        if (Over == 1) {
          Exit += 2;
        } else {
          Over = 0;
        }
        Bag = Hexadecimal.HexExtract32(Body, Exit, 1);
        if (Bag == 132 - Over) {
          Exit += 1;
          Uno = Hexadecimal.HexExtract32(Body, Exit, 1);
          // A field is a length byte plus that many bytes, so a length of 5 moves Exit by 6.
          Exit += Uno + 1;
          Dos = Hexadecimal.HexExtract32(Body, Exit, 1);
          if ((Dos == 131) || (Dos == 130)) {
            Exit += 1;
            Tres = Hexadecimal.HexExtract32(Body, Exit, 1);
            Exit += Tres + 1;
            // An optional 130 field may come before the item marker; Tag keeps 130 or becomes 0,
            // and the accepted item markers depend on it.
            Tag = Hexadecimal.HexExtract32(Body, Exit, 1);
            if (Tag == 130) {
              Exit += 1;
              Quatro = Hexadecimal.HexExtract32(Body, Exit, 1);
              Exit += Quatro + 1;
            } else {
              Tag = 0;
            }
            Item = Hexadecimal.HexExtract32(Body, Exit, 1);
            // && binds tighter than ||, so this accepts 135 after a 130 tag, or 138 or 139 without
            // one.
            if ((Tag == 130) && (Item == 135) || (Tag == 0) && ((Item == 138) || (Item == 139))) {
              Exit++;
              Uno = Hexadecimal.HexExtract32(Body, Exit, 1);
              Exit++;
              Unit = Hexadecimal.HexExtract32(Hexadecimal.HexSubstring(Body, Exit, 4), 0, 4);
              Exit += Uno;
              if (Item == 138) {
                Dos = Hexadecimal.HexExtract32(Body, Exit, 1);
                if (Dos != 131) {
                  continue;
                }
                Exit++;
                Tres = Hexadecimal.HexExtract32(Body, Exit, 1);
                Exit++;
                Number = Exit + Tres;
                // A 134 just past this field means it holds a count; otherwise Exit steps back two
                // so the name parser rereads this 131 field.
                Tag = Hexadecimal.HexExtract32(Body, Number, 1);
                if (Tag == 134) {
                  Count = Hexadecimal.HexExtract32(Hexadecimal.HexSubstring(Body, Exit, 4), 0, 4);
                  Exit += Tres;
                } else {
                  Exit -= 2;
                }
              } else if (Item == 135) {
                Dos = Hexadecimal.HexExtract32(Body, Exit, 1);
                if (Dos == 132) {
                  Exit += 1;
                  Tres = Hexadecimal.HexExtract32(Body, Exit, 1);
                  Exit++;
                  Count = Hexadecimal.HexExtract32(Hexadecimal.HexSubstring(Body, Exit, 4), 0, 4);
                  Exit += Tres;
                }
              }
              Uno = Hexadecimal.HexExtract32(Body, Exit, 1);
              if (Uno == 134) {
                Exit += 1;
                Dos = Hexadecimal.HexExtract32(Body, Exit, 1);
                Exit++;
                Name = Hexadecimal.HexToASCII(Hexadecimal.HexSubstring(Body, Exit + 3, Dos - 3));
                Exit += Dos;
              } else if ((Uno == 131) || (Uno == 130)) {
                Exit += 1;
                Dos = Hexadecimal.HexExtract32(Body, Exit, 1);
                Exit++;
                if (Uno == 130) {
                  Name = Hexadecimal.HexToASCII(Hexadecimal.HexSubstring(Body, Exit + 3, Dos - 3));
                } else {
                  // A following 130, 133 or 134 puts the count inside this field and the name in
                  // the next; otherwise both sit in this field at offsets 4 and 16.
                  Number = Exit + Dos;
                  Tag = Hexadecimal.HexExtract32(Body, Number, 1);
                  if ((Tag == 130) || (Tag == 133) || (Tag == 134)) {
                    Exit += 1;
                    Tres = Hexadecimal.HexExtract32(Body, Exit, 1);
                    Exit++;
                    Count = Hexadecimal.HexExtract32(Hexadecimal.HexSubstring(Body, Exit, 4), 0, 4);
                    Exit = Number + 1;
                    Dos = Hexadecimal.HexExtract32(Body, Exit, 1);
                    Exit++;
                    Name = Hexadecimal.HexToASCII(Hexadecimal.HexSubstring(Body, Exit + 3, Dos - 3));
                  } else {
                    Count = Hexadecimal.HexExtract32(Body, Exit + 4, 4);
                    Name = Hexadecimal.HexToASCII(Hexadecimal.HexSubstring(Body, Exit + 16, Dos - 16));
                  }
                }
                Exit += Dos;
              } else {
                continue;
              }
              if (Exclude.Item(Name) == false) {
                // Found only rises when Dico.Add returns true, so the result counts added items,
                // not entries.
                if (Dico.Add(ref Collector, Character, Name, Unit, Count) == true) {
                  Found++;
                }
              }
            }
          }
        }
      }
      return Found;
    }
  }
}
