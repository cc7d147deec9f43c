/*
 * Static helpers for a WPF app that load the theme, look up resources with fallbacks, parse colour
 * and number strings, build small controls and load or encode images. Res, StyleRes and the
 * controls built on them (Text, Field) resolve keys through Application.Current, so they fall back
 * to gray brushes or no style until ApplyTheme has merged the theme. Image values travel as data:
 * URIs made by ImageToDataUri and decoded by LoadImage, which also takes http(s) URLs and file
 * paths relative to a base folder. Brushes and images it creates are frozen.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelreLia.AppModel;

namespace WelreLia.AppRuntime;

/// <summary>Theme helpers and compact control factories shared across the app.</summary>
public static class Ui
{
    /// <summary>Indonesian culture for formatting.</summary>
    public static readonly CultureInfo Id = CultureInfo.GetCultureInfo("id-ID");

    /// <summary>Load Theme.xaml as a merged dictionary.</summary>
    public static void ApplyTheme(Application app)
    {
        // The dictionary is appended, so existing merged dictionaries stay, and calling this twice
        // adds the theme twice.
        app.Resources.MergedDictionaries.Add(new ResourceDictionary
        {
            Source = new Uri("pack://application:,,,/WelreLia.AppRuntime;component/Theme.xaml", UriKind.Absolute),
        });
    }

    /// <summary>
    /// Returns gray when there is no running Application, the key is missing, or the resource is
    /// not a Brush.
    /// </summary>
    public static Brush Res(string key)
        => Application.Current?.TryFindResource(key) as Brush ?? Brushes.Gray;

    /// <summary>
    /// Returns null when the key is missing, which lets Btn keep the default style.
    /// </summary>
    public static Style? StyleRes(string key) => Application.Current?.TryFindResource(key) as Style;

    public static Brush Brush(string? hex, Brush fallback)
    {
        if (string.IsNullOrWhiteSpace(hex)) return fallback;
        try
        {
            // ColorConverter accepts named colours and #RGB, #ARGB, #RRGGBB or #AARRGGBB; trimming
            // lets padded values parse.
            var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex.Trim()));
            // Freezing makes the brush immutable, so it can be shared across elements and threads.
            brush.Freeze();
            return brush;
        }
        catch (Exception ex) when (ex is FormatException or NotSupportedException)
        {
            return fallback;
        }
    }

    public static Color Color(string? hex, Color fallback)
        => Brush(hex, new SolidColorBrush(fallback)) is SolidColorBrush b ? b.Color : fallback;

    /// <summary>A light tint of the given colour.</summary>
    public static Brush Soft(string? hex, double amount = 0.88)
    {
        // Moves each channel toward 255 by amount, e.g. with 0.88 a channel of 0 becomes 224 and
        // 200 becomes 248 (248.4 truncated).
        byte Mix(byte v) => (byte)(v + (255 - v) * amount);
        var c = Color(hex, System.Windows.Media.Colors.Gray);
        // FromRgb drops any alpha from the parsed colour, so the tint is always opaque; an invalid
        // hex gives a tint of gray.
        var brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(Mix(c.R), Mix(c.G), Mix(c.B)));
        brush.Freeze();
        return brush;
    }

    public static double Num(string? s, double fallback)
        => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : fallback;

    /// <summary>A line icon from the shared AppIcons path set, tinted by <paramref name="stroke"/>.</summary>
    public static System.Windows.Shapes.Path Icon(string name, Brush stroke, double size = 18)
        => new()
        {
            Data = Geometry.Parse(AppIcons.Get(name)),
            Stroke = stroke,
            StrokeThickness = 1.8,
            StrokeLineJoin = PenLineJoin.Round,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            Width = size,
            Height = size,
            Stretch = Stretch.Uniform,
            SnapsToDevicePixels = true,
        };

    /// <summary>The WelreLia mark: the bundled logo.png inside a white rounded tile.</summary>
    public static FrameworkElement Logo(double size = 30)
    {
        UIElement inner;
        try
        {
            var img = new BitmapImage(new Uri("pack://application:,,,/WelreLia.AppRuntime;component/Assets/logo.png", UriKind.Absolute));
            inner = new System.Windows.Controls.Image { Source = img, Margin = new Thickness(size * 0.08) };
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException)
        {
            // Shown when the bundled logo cannot be loaded; the font scales with the tile size.
            inner = new TextBlock
            {
                Text = "GO",
                Foreground = Res("Brand"),
                FontWeight = FontWeights.Black,
                FontSize = size * 0.42,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
        }

        // The corner radius is 24% of the size, e.g. 7.2 for the default 30.
        return new Border
        {
            Width = size,
            Height = size,
            CornerRadius = new CornerRadius(size * 0.24),
            Background = Brushes.White,
            Child = inner,
        };
    }

    /// <summary>Decode an app image value into a frozen ImageSource, or null if it cannot be used.</summary>
    public static ImageSource? LoadImage(string? source, string? baseFolder = null)
    {
        if (string.IsNullOrWhiteSpace(source)) return null;
        try
        {
            var img = new BitmapImage();
            img.BeginInit();
            // OnLoad reads all data during EndInit, so the stream or file is not held afterwards
            // and the image can be frozen.
            img.CacheOption = BitmapCacheOption.OnLoad;
            if (source.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                // Everything after the first comma is decoded as base64 and the media type is
                // ignored; invalid base64 throws FormatException, which returns null.
                var comma = source.IndexOf(',');
                if (comma < 0) return null;
                img.StreamSource = new MemoryStream(Convert.FromBase64String(source[(comma + 1)..]));
            }
            else if (source.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
                     source.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                img.UriSource = new Uri(source);
            }
            else
            {
                // Relative paths resolve against baseFolder when given, otherwise GetFullPath
                // resolves them against the current directory.
                var path = System.IO.Path.IsPathRooted(source) || baseFolder is null ? source : System.IO.Path.Combine(baseFolder, source);
                // A missing file returns null instead of letting BitmapImage throw.
                if (!File.Exists(path)) return null;
                img.UriSource = new Uri(System.IO.Path.GetFullPath(path));
            }

            img.EndInit();
            if (img.CanFreeze) img.Freeze();
            return img;
        }
        catch (Exception ex) when (ex is FormatException or IOException or NotSupportedException or InvalidOperationException)
        {
            return null;
        }
    }

    /// <summary>A picked image file as a storable data: URI (small files only).</summary>
    public static string? ImageToDataUri(string path, out string? error)
    {
        error = null;
        var info = new FileInfo(path);
        // The 614,400-byte limit is checked before reading; base64 grows data by about 4/3, so
        // stored strings stay near 820 KB at most. A missing file makes Length throw to the
        // caller.
        if (info.Length > 600 * 1024)
        {
            error = "Gambar terlalu besar (maks 600 KB). Kecilkan dulu ukurannya.";
            return null;
        }

        // The MIME type comes from the lower-cased extension only; the file's contents are not
        // checked.
        var mime = System.IO.Path.GetExtension(path).ToLowerInvariant() switch
        {
            ".png" => "image/png",
            ".jpg" or ".jpeg" => "image/jpeg",
            ".gif" => "image/gif",
            ".bmp" => "image/bmp",
            _ => null,
        };
        if (mime is null)
        {
            error = "Format gambar harus PNG, JPG, GIF, atau BMP.";
            return null;
        }

        // This is the form LoadImage's data: branch splits at the comma.
        return "data:" + mime + ";base64," + Convert.ToBase64String(File.ReadAllBytes(path));
    }

    public static TextBlock Text(string text, double size = 13, bool bold = false, Brush? color = null, double bottom = 0)
        => new()
        {
            Text = text,
            FontSize = size,
            FontWeight = bold ? FontWeights.SemiBold : FontWeights.Normal,
            Foreground = color ?? Res("Ink"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, bottom),
        };

    public static Button Btn(string text, RoutedEventHandler click, string? style = null, string? hint = null)
    {
        // The right margin spaces buttons placed side by side.
        var button = new Button { Content = text, ToolTip = hint, Margin = new Thickness(0, 0, 8, 0) };
        if (style is not null && StyleRes(style) is { } s) button.Style = s;
        button.Click += click;
        return button;
    }

    /// <summary>A labelled row: caption above the control, optional hint under it.</summary>
    public static StackPanel Field(string label, UIElement input, string? hint = null)
    {
        var panel = new StackPanel { Margin = new Thickness(0, 0, 0, 10) };
        // The caption is 12pt semibold in the muted brush with 4 units below it.
        panel.Children.Add(Text(label, 12, true, Res("Muted"), 4));
        panel.Children.Add(input);
        if (hint is not null) panel.Children.Add(Text(hint, 11, false, Res("Muted")));
        return panel;
    }

    public static void Error(Window? owner, string message, string title = "WelreLia")
        => System.Windows.MessageBox.Show(owner ?? Application.Current?.MainWindow, message, title,
            MessageBoxButton.OK, MessageBoxImage.Warning);

    public static bool Confirm(Window? owner, string message, string title = "WelreLia")
        => System.Windows.MessageBox.Show(owner ?? Application.Current?.MainWindow, message, title,
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
}
