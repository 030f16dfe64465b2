using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Quadaro {
  // The Log library allows to write a log files with the results.
  static class Log {
    // Save a log file with an item name for an inventory or a warehouse.
    public static void WriteItem(string Title, ref Dictionary<string, ArrayList> Collector) {
      // The file name carries a timestamp to the second, so runs in different seconds never
      // overwrite each other.
      TextWriter text = new StreamWriter(Application.StartupPath + @"\" + Title + "_" +
                                         DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");
      foreach (KeyValuePair<string, ArrayList> Pair in Collector) {
        // Entries hold three leading fields and then one value per occurrence, so more than four
        // means the item appears at least twice.
        if (Pair.Value.Count > 4) {
          string[] Range = new string[Pair.Value.Count - 3];
          // Copies everything after the three leading fields; with six entries Range has three
          // elements.
          Pair.Value.CopyTo(3, Range, 0, Range.Length);
          string Line = Pair.Value[0] + "\t\t";
          Line += Pair.Value[1] + "\t\t";
          Line += Pair.Value[2] + "\t\t";
          Line += string.Join(", ", Range);
          text.WriteLine(Line);
        }
      }
      text.Close();
    }
    // Write into a log file the exact item search.
    public static void WriteFind(string Title, string Item, ref Dictionary<string, ArrayList> Collector) {
      // Spaces in the item name become underscores so the file name has no spaces.
      TextWriter text = new StreamWriter(Application.StartupPath + @"\" + Title + "_" + Item.Replace(' ', '_') +
                                         "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".log");
      foreach (KeyValuePair<string, ArrayList> Pair in Collector) {
        // Every entry is written here, so each must hold at least three fields or the array size
        // turns negative.
        string[] Range = new string[Pair.Value.Count - 3];
        Pair.Value.CopyTo(3, Range, 0, Range.Length);
        string Line = Pair.Value[0] + "\t\t";
        Line += Pair.Value[1] + "\t\t";
        Line += Pair.Value[2] + "\t\t";
        Line += string.Join(", ", Range);
        text.WriteLine(Line);
      }
      text.Close();
    }
    // Update the log.
    public static void Update(ref TextBox Box, string Text) {
      UI.UpdateText(ref Box, Text, true, true);
      UI.ScrollText(ref Box);
    }
  }
}
