using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Quadaro {
  // The Folder library contains all functions for operation on
  // the server folder structure.
  static class Folder {
    // Read the server path from registry, if found we store it
    // in memory and update the Textbox with this value.
    public static void RegistryOpen(ref TextBox Box) {
      // A missing key or missing value leaves ServerPath and the box unchanged, so an empty path
      // stays the default.
      var key = Registry.CurrentUser.OpenSubKey(@"Software\Quadaro");
      if ((key != null) && (key.GetValue("ServerPath") != null)) {
        ServerPath = (string)key.GetValue("ServerPath");
        Box.Text = ServerPath;
      }
      if (key != null) {
        key.Close();
      }
    }
    // Save the server path in registry. First we prepare the key to
    // in the desired location, then we write the path in it.
    public static void RegistrySave(string Value) {
      // The key is opened writable, so SetValue also works once the key exists.
      var key = Registry.CurrentUser.OpenSubKey(@"Software\Quadaro", true);
      if (key == null) {
        key = Registry.CurrentUser.CreateSubKey(@"Software\Quadaro");
      }
      if (key != null) {
        key.SetValue("ServerPath", Value);
        key.Close();
      }
    }
    // Select the server folder, we don't want the executable path
    // but the root folder instead.
    public static void Select(ref TextBox Box) {
      OpenFileDialog Explore = new OpenFileDialog();
      Explore.Multiselect = false;
      Explore.Filter = "Server executable (*.exe)|*.exe" +
                       "|All files (*.*)|*.*";
      // Falls back to the program folder when the box holds no existing directory, including an
      // empty box.
      if (Directory.Exists(Box.Text)) {
        Explore.InitialDirectory = Box.Text;
      } else {
        Explore.InitialDirectory = Application.StartupPath;
      }
      try {
        if (Explore.ShowDialog() == DialogResult.OK) {
          // The dialog picks the executable, but only its folder is kept, so any file inside the
          // root gives the same result.
          ServerPath = Path.GetDirectoryName(Explore.FileName);
          Box.Text = ServerPath;
          RegistrySave(Box.Text);
        }
      } catch (Exception e) {
        MessageBox.Show(e.Message);
      }
    }
    // Test functions for the preexistence of important folders.
    public static bool Server() {
      return Directory.Exists(ServerPath);
    }
    public static bool Dataserver() {
      // All checks build paths by plain concatenation, so a ServerPath ending in a backslash
      // yields a doubled separator.
      return Directory.Exists(ServerPath + @"\dataserver");
    }
    public static bool Dataserver(string Dir) {
      return Directory.Exists(ServerPath + @"\dataserver\" + Dir);
    }
    public static bool Dataserver(string Dir, int Count) {
      return Directory.Exists(ServerPath + @"\dataserver\" + Dir + @"\" + Count.ToString());
    }
    // List the files for the inventories according to the number of characters.
    public static string[] Characters(int Count) {
      // Only files directly in the numbered folder match; subfolders are not searched.
      return Directory.GetFiles(ServerPath + @"\dataserver\userdata\" + Count.ToString(), "*.dat");
    }
    // List the files for the warehouses according to the number of characters.
    public static string[] Warehouses(int Count) {
      return Directory.GetFiles(ServerPath + @"\dataserver\warehouse\" + Count.ToString(), "*.war");
    }
    // Calculate the folder from the given name, the account path at least.
    public static int Number(string Input) {
      // Sums the upper-cased character codes and keeps the low byte, giving a folder number from 0
      // to 255. Example: "AB" gives 65 + 66 = 131.
      int Total = 0;
      Input = Input.ToUpper();
      for (int Index = 0; Index < Input.Length; Index++) {
        Total += Input[Index];
      }
      return Total % 0x100;
    }
    // Detect if the name matches to {com[0-9]} or {lpt[0-9]} or {prn} or {con}
    // because Windows use them as keyword.
    public static bool Pound(string Input) {
      // Inputs shorter than three characters can never be reserved names.
      int Count = Input.Length;
      string Test;
      if (Count < 3) {
        return false;
      }
      // A four-character name ending in a digit is checked against COM and LPT,
      // case-insensitively.
      if (Count == 4) {
        Test = Input[3].ToString();
        if ("0123456789".Contains(Test)) {
          Test = Input[0].ToString();
          if ((Test == "c") || (Test == "C")) {
            Test = Input[1].ToString();
            if ((Test == "o") || (Test == "O")) {
              Test = Input[2].ToString();
              if ((Test == "m") || (Test == "M")) {
                return true;
              }
            }
          }
          // Test still holds the first character here, because the COM branch only reassigns it
          // once the first letter matches.
          if ((Test == "l") || (Test == "L")) {
            Test = Input[1].ToString();
            if ((Test == "p") || (Test == "P")) {
              Test = Input[2].ToString();
              if ((Test == "t") || (Test == "T")) {
                return true;
              }
            }
          }
        }
      }
      if (Count == 3) {
        Test = Input[0].ToString();
        if ((Test == "p") || (Test == "P")) {
          Test = Input[1].ToString();
          if ((Test == "r") || (Test == "R")) {
            Test = Input[2].ToString();
            if ((Test == "n") || (Test == "N")) {
              return true;
            }
          }
        }
      }
      // Like PRN, CON is only a three-character name.
      Test = Input[0].ToString();
      if ((Count == 3) && ((Test == "c") || (Test == "C"))) {
        Test = Input[1].ToString();
        if ((Test == "o") || (Test == "O")) {
          Test = Input[2].ToString();
          if ((Test == "n") || (Test == "N")) {
            return true;
          }
        }
      }
      return false;
    }
    // Server path from the registry.
    public static string ServerPath = "";
  }
}
