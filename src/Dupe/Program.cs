/*
 * Enables visual styles, then runs a Dupe form as the main window.
 */
using System;
using System.Windows.Forms;

namespace Dupe {
  static class Program {
    [STAThread]
    static void Main() {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run(new Dupe());
    }
  }
}
