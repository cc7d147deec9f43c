/*
 * Shows a modal window with one labelled text box and Cancel/OK buttons, and returns the trimmed
 * text only when the user confirms with non-blank input.
 */
using System.Windows;
using System.Windows.Controls;
using WelreLia.AppRuntime;

namespace WelreLia.Studio;

public static class Prompt
{
    // Dialog kecil berjudul untuk satu isian teks.
    public static string? Ask(Window owner, string title, string label, string initial = "")
    {
        TextBox box = new() { Text = initial };
        Window win = new() { Title = title, Owner = owner, Width = 380, SizeToContent = SizeToContent.Height, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner };
        // Setting DialogResult to true closes the modal window, and IsDefault lets Enter trigger
        // OK.
        Button ok = Ui.Btn("OK", (_, _) => win.DialogResult = true, "BtnPrimary");
        ok.IsDefault = true;
        Button cancel = Ui.Btn("Batal", (_, _) => win.DialogResult = false); cancel.IsCancel = true;
        StackPanel footer = new() { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        footer.Children.Add(cancel); footer.Children.Add(ok);
        StackPanel panel = new() { Margin = new Thickness(20) };
        panel.Children.Add(Ui.Field(label, box));
        panel.Children.Add(footer);
        win.Content = panel;
        // Focus and select-all wait until the window has loaded, so typing replaces the initial
        // text at once.
        win.Loaded += (_, _) => { box.Focus(); box.SelectAll(); };
        // Returns null on cancel, on closing the window, or on whitespace-only text; for example "
        // abc " gives "abc".
        return win.ShowDialog() == true && box.Text.Trim().Length > 0 ? box.Text.Trim() : null;
    }
}
