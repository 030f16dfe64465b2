using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Quadaro
{
	/// <summary>
	/// Both delegates take the bar by ref only to match the helper signatures; Invoke passes the
	/// args array through to them.
	/// </summary>
	internal static class Progress
	{
		public delegate void InvokeCallBack(ref ProgressBar Bar, int Value);
		public delegate void InvokeMaximumCallBack(ref ProgressBar Bar, int Max);

		/// <summary>
		/// Updates the specified progress bar.
		/// </summary>
		/// <param name="Bar">Bar.</param>
		/// <param name="Value">Value.</param>
		public static void Update(ref ProgressBar Bar, int Value)
		{
			Object[] args = {Bar, Value};
			// Invoke runs InvokeValue on the thread that owns the bar and blocks until it returns,
			// so worker threads can call this.
			Bar.Invoke(new InvokeCallBack(InvokeValue), args);
		}

		/// <summary>
		/// Arranges the progress bar update.
		/// </summary>
		/// <param name="Bar">Bar.</param>
		/// <param name="Value">Value.</param>
		public static void InvokeValue(ref ProgressBar Bar, int Value)
		{
			Bar.Value = Value;
		}

		/// <summary>
		/// Sets the progress bar maximum value.
		/// </summary>
		/// <param name="Bar">Bar.</param>
		/// <param name="Max">Max.</param>
		public static void Maximum(ref ProgressBar Bar, int Max)
		{
			Object[] args = {Bar, Max};
			// Same UI-thread marshalling as Update, applied to Maximum.
			Bar.Invoke(new InvokeMaximumCallBack(InvokeMaximum), args);
		}

		/// <summary>
		/// Arranges the progress bar maximum.
		/// </summary>
		/// <param name="Bar">Bar.</param>
		/// <param name="Max">Max.</param>
		public static void InvokeMaximum(ref ProgressBar Bar, int Max)
		{
			Bar.Maximum = Max;
		}
	}
	internal static class Dico
	{
		/// <summary>
		/// Adds an element to our Dictionary.
		/// </summary>
		/// <param name="Collector">Collector.</param>
		/// <param name="Character">Character.</param>
		/// <param name="Name">Name.</param>
		/// <param name="Head">Head.</param>
		/// <param name="Checksum">Checksum.</param>
		public static bool Add(ref Dictionary<string, ArrayList> Collector, string Character, string Name, uint Head, uint Checksum)
		{
			// Rejects a blank name or a zero Head or Checksum; unreadable fields come back as
			// zero, so half-parsed records are not stored.
			if (Name!="" && Head!=0u && Checksum!=0u) {
				// Decimal numbers are appended straight after the name, e.g. "Sword", 12, 345
				// gives "Sword12345" before encoding.
				string Key = Name+Head.ToString()+Checksum.ToString();
				Key = Hexadecimal.HexKey(Key);
				if (!Collector.ContainsKey(Key)) {
					ArrayList Item = new ArrayList();
					Item.Add(Name);
					Item.Add(Head.ToString());
					Item.Add(Checksum.ToString());
					Item.Add(Character);
					// List layout: [0] name, [1] Head, [2] Checksum, then each holder from index 3
					// on.
					Collector.Add(Key, Item);
					// True only when a new key is created; a repeat sighting returns false even
					// when it adds a holder.
					return true;
				} else {
					// Each holder is listed at most once per key.
					if (!Collector[Key].Contains(Character)) {
						Collector[Key].Add(Character);
					}
				}
			}
			return false;
		}
	}
	internal static class Hexadecimal
	{
		/// <summary>
		/// Return a substring of the HEX value
		/// </summary>
		/// <param name="Content">Content, packet in HEX value</param>
		/// <param name="Start">Start, start index</param>
		/// <param name="Length">Length, how much byte(s) ?</param>
		public static string HexSubstring(string Content, uint Start, uint Length)
		{
			int hstart = (int)Start;
			int hlength = (int)Length;
			// Start and Length count bytes, two hex characters each; Start 2, Length 3 covers
			// characters 4 to 9.
			int hmax = hstart*2+hlength*2;
			if (hstart<0 || hlength<=0 || hmax>Content.Length) {
				// Out-of-range or non-positive requests yield one zero byte, so callers read 0
				// instead of throwing.
				return "00";
			}
			return Content.Substring(hstart*2, hlength*2);
		}

		/// <summary>
		/// Reverses a Hex value
		/// </summary>
		/// <param name="Hex">Hex, a string value</param>
		public static string HexReverse(string Hex)
		{
			string ReverseHex = "";
			while (Hex.Length>=2) {
				// Swaps byte order, e.g. "A1B2C3" becomes "C3B2A1"; with an odd length the leading
				// character is dropped.
				ReverseHex += Hex.Substring(Hex.Length-2, 2);
				Hex = Hex.Substring(0, Hex.Length-2);
			}
			return ReverseHex;
		}

		/// <summary>
		/// Returns a special substring, reversed
		/// </summary>
		/// <param name="Content">Content, packet in HEX value</param>
		/// <param name="Start">Start, start index</param>
		/// <param name="Length">Length, how much byte(s) ?</param>
		public static string HexExtract(string Content, uint Start, uint Length)
		{
			return HexReverse(HexSubstring(Content, Start, Length));
		}

		/// <summary>
		/// Converts a (string) HEX value to uint type
		/// </summary>
		/// <param name="Content">Content, packet in HEX value</param>
		/// <param name="Start">Start, start index</param>
		/// <param name="Length">Length, how much byte(s) ?</param>
		public static uint HexExtract32(string Content, uint Start, uint Length)
		{
			// Little-endian read: "0100" becomes "0001", which is 1. More than four bytes
			// overflows a uint and throws.
			return Convert.ToUInt32(HexExtract(Content, Start, Length), 16);
		}

		/// <summary>
		/// Converts an HEX value to an ASCII chain
		/// </summary>
		/// <param name="Hex">Hex, a string value</param>
		public static string HexToASCII(string Hex)
		{
			string ASCII = "";
			while (Hex.Length>0) {
				uint Value = Convert.ToUInt32(Hex.Substring(0, 2), 16);
				if (Value == 0) {
					// A zero byte ends the text, as in a C string.
					break;
				}
				ASCII += Convert.ToChar(Value).ToString();
				int Reduce = Hex.Length-2;
				if (Reduce < 0) {
					break;
				}
				Hex = Hex.Substring(2, Reduce);
			}
			return ASCII;
		}

		/// <summary>
		/// Returns the key
		/// </summary>
		/// <param name="Text">Text, content you want to encode</param>
		public static string HexKey(string Text)
		{
			// ASCII encoding turns characters outside it into '?', and Base64 gives a key made
			// only of printable characters.
			return Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(Text));
		}
	}
	internal static class Exclude
	{
		public static string Exclusive = "";

		/// <summary>
		/// Check if we have to exclude this object
		/// </summary>
		/// <param name="Name">Name, Object item name</param>
		public static bool Item(string Name)
		{
			if (Exclusive != "") {
				// With a word set, every name not containing it is excluded, so only matching
				// items are kept; case is ignored.
				return (Name.ToLower().IndexOf(Exclusive.ToLower()) == -1);
			}
			// With no word set, names containing "potion" in any case are excluded.
			return !(Name.ToLower().IndexOf("potion")==-1);
		}
	}
	internal static class Error
	{
		/// <summary>
		/// Log errors
		/// </summary>
		/// <param name="Error">Error, error message content</param>
		public static void Log(string Error)
		{
			// Appends to error.log beside the executable, opening and closing the file on each
			// call.
			TextWriter LogFlux = new StreamWriter(Application.StartupPath + "\\error.log", true);
			LogFlux.WriteLine("["+DateTime.Now.ToString()+"] "+Error);
			LogFlux.Close();
		}
	}
}
