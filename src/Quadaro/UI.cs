/*
 * Lets worker threads change WinForms controls. Each public method packs its arguments and calls
 * Control.Invoke with a delegate to a matching Invoke method, which makes the change on the thread
 * that owns the control. Invoke blocks, so the caller continues only after the change is done.
 */
namespace Quadaro {
using System;
using System.Windows.Forms;

internal static class UI {

    /// <summary>
    /// Each delegate's signature, including its ref parameter, must match the Invoke method it
    /// wraps.
    /// </summary>
    public delegate void InvokeTextCallBack(ref TextBox Box, string Text);
    public static void UpdateText(ref TextBox Box, String Text) {
        object[] args = { Box, Text };     
        // Invoke waits for the owning thread, so the box holds the new text when this returns.
        Box.Invoke(new InvokeTextCallBack(InvokeText), args); 
    }
    public static void UpdateText(ref TextBox Box, String Text, Boolean Line) {
        // With Line set, the text is appended to the current contents followed by a newline
        // instead of replacing them; the contents are read on the box's thread, so lines that
        // threads append at once are all kept.
        if (Line) { Box.Invoke(new InvokeTextCallBack(InvokeAppend), new object[] { Box, Text + Environment.NewLine }); return; }
        UpdateText(ref Box, Text);
    }
    public static void InvokeAppend(ref TextBox Box, String Text) {
        Box.Text += Text;
    }
    public static void UpdateText(ref TextBox Box, String Text, Boolean Line, Boolean Date) {
        // The stamp uses DateTime.Now in the current culture's default format.
        if (Date) { Text = "[" + DateTime.Now.ToString() + "] " + Text; }
        UpdateText(ref Box, Text, Line);
    }
    public static void InvokeText(ref TextBox Box, String Text) {
        Box.Text = Text;
    }

    public delegate void InvokeScrollCallBack(ref TextBox Box);
    public static void ScrollText(ref TextBox Box) {
        Box.Invoke(new InvokeScrollCallBack(InvokeScroll), new object[] { Box });
    }
    public static void InvokeScroll(ref TextBox Box) {
        // Moving the caret to the end before ScrollToCaret keeps the latest text in view.
        Box.SelectionStart = Box.Text.Length;
        Box.ScrollToCaret();
        Box.Refresh();
    }

    public delegate string InvokeGetTextCallBack(ref TextBox Box);
    public static string GetText(ref TextBox Box) {
        object[] args = { Box };
        // Invoke returns the delegate's result as an object, and ToString gives the string back.
        return Box.Invoke(new InvokeGetTextCallBack(InvokeGetText), args).ToString();
    }
    public static string InvokeGetText(ref TextBox Box) {
        return Box.Text;
    }

    public delegate void InvokeROTextCallBack(ref TextBox Box, bool RO);
    /// <summary>
    /// The same pattern sets ReadOnly on the owning thread.
    /// </summary>
    public static void ROText(ref TextBox Box, bool RO) {
        object[] args = { Box, RO };
        Box.Invoke(new InvokeROTextCallBack(InvokeROText), args);
    }
    public static void InvokeROText(ref TextBox Box, bool RO) {
        Box.ReadOnly = RO;
    }

    public delegate void InvokeButtonCallBack(ref Button Button, bool Enable);
    /// <summary>
    /// Called from both the UI thread and Worker, and Invoke works from either.
    /// </summary>
    public static void EnableButton(ref Button Button, bool Enable) {
        object[] args = { Button, Enable };
        Button.Invoke(new InvokeButtonCallBack(InvokeButton), args);
    }
    public static void InvokeButton(ref Button Button, bool Enable) {
        Button.Enabled = Enable;
    }

    public delegate void InvokePickerCallBack(ref DateTimePicker Picker, bool Enable);
    public static void EnablePicker(ref DateTimePicker Picker, bool Enable) {
        object[] args = { Picker, Enable };
        Picker.Invoke(new InvokePickerCallBack(InvokePicker), args);
    }
    public static void InvokePicker(ref DateTimePicker Picker, bool Enable) {
        Picker.Enabled = Enable;
    }

}

}
