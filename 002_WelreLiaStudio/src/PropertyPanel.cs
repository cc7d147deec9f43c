/*
 * Builds the editor side panel of the designer, rebuilding its children for either one selected
 * control (ShowControl) or the current screen plus app-wide theme settings (ShowScreen). Each
 * editor writes straight into the shared model objects (ControlDef, ScreenDef, AppSchema, Theme)
 * and then raises ControlChanged or ScreenChanged so the host can redraw. The toolbar buttons only
 * raise Command with a string key, leaving the action to the host. The beforeChange callback runs
 * before a mutation so the host can record an undo step; text boxes use the armed flag to make
 * that one call per focus session instead of one per keystroke.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using WelreLia.AppData;
using WelreLia.AppModel;
using WelreLia.AppRuntime;

namespace WelreLia.Studio;

public sealed class PropertyPanel : StackPanel
{
    /// <summary>
    /// Raised after any edit to the shown control, with that control, after its model has already
    /// been updated.
    /// </summary>
    public event Action<ControlDef>? ControlChanged;
    /// <summary>
    /// Raised after edits to screen or app settings that should cause a redraw.
    /// </summary>
    public event Action? ScreenChanged;
    /// <summary>
    /// Carries the toolbar keys "duplicate", "front", "back" or "delete".
    /// </summary>
    public event Action<string>? Command;
    /// <summary>
    /// Supplied by the owner and invoked before the model is changed, never after.
    /// </summary>
    private readonly Action beforeChange;
    /// <summary>
    /// Set when a text box gains focus and cleared by the first edit after that, so a whole typing
    /// session counts as one change.
    /// </summary>
    private bool armed;

    public PropertyPanel(Action beforeChange)
    {
        this.beforeChange = beforeChange;
        Margin = new Thickness(16);
    }

    private void Arm() => armed = true;
    /// <summary>
    /// Typing "123" into a freshly focused box calls beforeChange once, on the "1"; the "2" and "3"
    /// find armed already false.
    /// </summary>
    private void BeforeEdit()
    {
        if (!armed) return;
        armed = false;
        beforeChange();
    }

    /// <summary>
    /// Clears the panel first; if the catalog has no spec for the control's type, the panel is left
    /// empty.
    /// </summary>
    public void ShowControl(AppSchema app, ScreenDef screen, ControlDef c)
    {
        Children.Clear();
        var spec = ControlCatalog.Get(c.Type);
        if (spec is null) return;
        var head = new DockPanel { Margin = new Thickness(0, 0, 0, 4) };
        var icon = Ui.Icon(ToolboxIcon(c.Type), Ui.Res("Brand"), 18);
        icon.Margin = new Thickness(0, 0, 8, 0);
        DockPanel.SetDock(icon, Dock.Left);
        head.Children.Add(icon);
        head.Children.Add(Ui.Text(spec.Label, 16, true));
        Children.Add(head);
        Children.Add(Ui.Text(spec.Description, 12, false, Ui.Res("Muted"), 10));

        var toolbar = new WrapPanel { Margin = new Thickness(0, 0, 0, 12) };
        void Act(string text, string cmd, bool danger = false)
        {
            var b = SmallButton(text, () => Command?.Invoke(cmd));
            if (danger) b.Foreground = Ui.Res("Danger");
            toolbar.Children.Add(b);
        }
        Act("Duplikat", "duplicate");
        Act("Ke depan", "front");
        Act("Ke belakang", "back");
        Act("Hapus", "delete", danger: true);
        Children.Add(toolbar);

        // Seven columns: four equal field columns separated by three 6px spacers, so field i is
        // placed in column i*2 (0, 2, 4, 6).
        var geo = new Grid { Margin = new Thickness(0, 0, 0, 12) };
        for (int i = 0; i < 4; i++)
        {
            geo.ColumnDefinitions.Add(new ColumnDefinition());
            if (i < 3) geo.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6) });
        }
        // Each setter clamps: X and Y cannot go negative, width and height cannot drop below 16.
        var fields = new (string Label, Func<double> Get, Action<double> Set)[]
        {
            ("X", () => c.X, v => c.X = Math.Max(0, v)),
            ("Y", () => c.Y, v => c.Y = Math.Max(0, v)),
            ("Lebar", () => c.W, v => c.W = Math.Max(16, v)),
            ("Tinggi", () => c.H, v => c.H = Math.Max(16, v))
        };
        for (int i = 0; i < fields.Length; i++)
        {
            var f = fields[i];
            // Shown as a whole number in invariant culture, so a stored 12.6 displays as "13".
            var tb = new TextBox { Text = f.Get().ToString("0", CultureInfo.InvariantCulture), HorizontalContentAlignment = HorizontalAlignment.Right };
            Live(tb, t =>
            {
                if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v))
                {
                    // The parsed value is rounded before the clamp, so typing "7.6" as width gives
                    // Math.Round 8, then Math.Max(16, 8) stores 16; unparsable text such as "-" or
                    // "" leaves the model as it was.
                    f.Set(Math.Round(v));
                    ControlChanged?.Invoke(c);
                }
            }, rebuildOnBlur: true);
            var fld = Ui.Field(f.Label, tb);
            Grid.SetColumn(fld, i * 2);
            geo.Children.Add(fld);
        }
        Children.Add(geo);

        // May be null when the screen has no table assigned or the name is not found.
        var screenTable = app.Table(screen.Table);
        foreach (var p in spec.Props)
        {
            // A property with a TableKey reads its table name from another property of the same
            // control; if that name is unset or unknown, the screen's table is used instead.
            var table = (p.TableKey is not null ? app.Table(c.P(p.TableKey)) : null) ?? screenTable;
            // The rebuild action re-enters ShowControl with the same arguments, recreating every
            // editor so they reflect the new model values.
            Children.Add(Editor(app, c, p, table, () => ControlChanged?.Invoke(c), () => ShowControl(app, screen, c)));
        }

        // Shown only for input-type controls, because their column pickers have nothing to list
        // without a screen table.
        if (ControlCatalog.IsInput(c.Type) && screenTable is null)
            Children.Add(Note("Pilih tabel untuk layar ini (klik area kosong kanvas → Tabel data) agar isian bisa terhubung ke kolom."));
    }

    public void ShowScreen(AppSchema app, ScreenDef screen)
    {
        Children.Clear();
        Children.Add(Ui.Text("Layar: " + screen.Title, 16, true, null, 2));
        Children.Add(Ui.Text("Klik komponen di kanvas untuk mengubahnya, atau tarik komponen baru dari kiri.", 12, false, Ui.Res("Muted"), 12));

        var title = new TextBox { Text = screen.Title };
        Live(title, v => { screen.Title = v; ScreenChanged?.Invoke(); });
        Children.Add(Ui.Field("Judul layar (di menu)", title));

        // ikon menu
        var icon = new ComboBox();
        // One item per key in AppIcons.Paths, each tagged with its key so the selection maps back
        // to a string.
        foreach (var key in AppIcons.Paths.Keys)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(Ui.Icon(key, Ui.Res("Ink"), 16));
            row.Children.Add(new TextBlock { Text = "  " + key });
            icon.Items.Add(new ComboBoxItem { Content = row, Tag = key });
        }
        // An icon that matches no key leaves the combo with nothing selected.
        icon.SelectedItem = icon.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == screen.Icon);
        // The handler is attached after the initial selection is set, so opening the panel records
        // no undo step and raises no event.
        icon.SelectionChanged += (_, _) =>
        {
            beforeChange();
            // Clearing the selection falls back to "form".
            screen.Icon = (icon.SelectedItem as ComboBoxItem)?.Tag as string ?? "form";
            ScreenChanged?.Invoke();
        };
        Children.Add(Ui.Field("Ikon menu", icon));

        var table = new ComboBox();
        // The empty tag stands for "no table" and is stored as null on the screen.
        table.Items.Add(new ComboBoxItem { Content = "(tanpa tabel)", Tag = "" });
        foreach (var t in app.Tables)
            table.Items.Add(new ComboBoxItem { Content = t.Label + " (" + t.Name + ")", Tag = t.Name });
        table.SelectedItem = table.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == (screen.Table ?? "")) ?? table.Items[0];
        table.SelectionChanged += (_, _) =>
        {
            beforeChange();
            var name = (table.SelectedItem as ComboBoxItem)?.Tag as string;
            screen.Table = string.IsNullOrEmpty(name) ? null : name;
            ScreenChanged?.Invoke();
        };
        Children.Add(Ui.Field("Tabel data", table, "Isian di layar ini menyimpan ke tabel ini (tombol Simpan/Hapus)."));

        var size = new Grid();
        size.ColumnDefinitions.Add(new ColumnDefinition());
        size.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8) });
        size.ColumnDefinitions.Add(new ColumnDefinition());
        var wBox = new TextBox { Text = screen.Width.ToString(CultureInfo.InvariantCulture) };
        var hBox = new TextBox { Text = screen.Height.ToString(CultureInfo.InvariantCulture) };
        // Values outside 320..MaxCanvas are ignored rather than clamped: typing "1024" rejects
        // "1", "10" and "102" and stores only the final 1024, and the model keeps its last valid
        // width meanwhile.
        Live(wBox, v => { if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var w) && w >= 320 && w <= AppValidator.MaxCanvas) { screen.Width = w; ScreenChanged?.Invoke(); } });
        Live(hBox, v => { if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var h) && h >= 240 && h <= AppValidator.MaxCanvas) { screen.Height = h; ScreenChanged?.Invoke(); } });
        var a = Ui.Field("Lebar layar", wBox);
        var b = Ui.Field("Tinggi layar", hBox);
        Grid.SetColumn(b, 2);
        size.Children.Add(a);
        size.Children.Add(b);
        Children.Add(size);

        Children.Add(ColorEditor("Warna latar layar", screen.Background, v => { screen.Background = string.IsNullOrWhiteSpace(v) ? null : v; ScreenChanged?.Invoke(); }));

        // When StartScreen names no existing screen, the first screen counts as the start screen
        // for the checkbox.
        var start = app.Screen(app.StartScreen) ?? app.Screens[0];
        var isStart = new CheckBox { Content = "Layar pertama saat aplikasi dibuka", IsChecked = start == screen, Margin = new Thickness(0, 0, 0, 16) };
        // Only Checked is handled; unchecking leaves StartScreen as it was.
        isStart.Checked += (_, _) => { beforeChange(); app.StartScreen = screen.Id; };
        Children.Add(isStart);

        Children.Add(new Separator { Margin = new Thickness(0, 4, 0, 14) });
        Children.Add(Ui.Text("Aplikasi", 16, true, null, 8));
        var appName = new TextBox { Text = app.Name };
        // Blank names are ignored, and stored names are trimmed.
        Live(appName, v => { if (v.Trim().Length > 0) { app.Name = v.Trim(); ScreenChanged?.Invoke(); } });
        Children.Add(Ui.Field("Nama aplikasi", appName));
        var company = new TextBox { Text = app.Theme.Company ?? "" };
        Live(company, v => app.Theme.Company = string.IsNullOrWhiteSpace(v) ? null : v);
        Children.Add(Ui.Field("Nama usaha (judul jendela)", company));
        // Clearing a theme color resets it to the fixed hex default instead of storing null.
        Children.Add(ColorEditor("Warna utama", app.Theme.PrimaryColor, v => { app.Theme.PrimaryColor = string.IsNullOrWhiteSpace(v) ? "#E14A0D" : v; ScreenChanged?.Invoke(); }));
        Children.Add(ColorEditor("Warna latar aplikasi", app.Theme.Background, v => { app.Theme.Background = string.IsNullOrWhiteSpace(v) ? "#F4F6F8" : v; ScreenChanged?.Invoke(); }));
        Children.Add(ColorEditor("Warna teks", app.Theme.TextColor, v => { app.Theme.TextColor = string.IsNullOrWhiteSpace(v) ? "#1E293B" : v; ScreenChanged?.Invoke(); }));
        var font = new TextBox { Text = app.Theme.FontSize.ToString(CultureInfo.InvariantCulture) };
        // Font sizes outside 10..24 are ignored, keeping the previous value.
        Live(font, v => { if (double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) && f >= 10 && f <= 24) { app.Theme.FontSize = f; ScreenChanged?.Invoke(); } });
        Children.Add(Ui.Field("Ukuran huruf dasar (10–24)", font));
    }

    // --- editor per satu properti ---

    private FrameworkElement Editor(AppSchema app, ControlDef c, PropSpec p, DataTableDef? table, Action changed, Action rebuild)
    {
        // Chooses the editor by the property's kind; every branch writes through the local Set,
        // which also raises the changed callback.
        switch (p.Kind)
        {
            case PropKind.Select:
            {
                var combo = new ComboBox();
                foreach (var o in p.Options ?? [])
                    combo.Items.Add(new ComboBoxItem { Content = o.Label, Tag = o.Value });
                combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == c.P(p.Key));
                combo.SelectionChanged += (_, _) =>
                {
                    beforeChange();
                    // A Select value can change which other properties apply, so the panel is
                    // rebuilt after each pick.
                    Set((combo.SelectedItem as ComboBoxItem)?.Tag as string ?? "");
                    rebuild();
                };
                return Ui.Field(p.Label, combo, p.Hint);
            }
            case PropKind.Bool:
            {
                // Booleans are stored as the strings "yes" and "no".
                var chk = new CheckBox { Content = p.Label, IsChecked = c.P(p.Key) == "yes", Margin = new Thickness(0, 0, 0, 10) };
                chk.Click += (_, _) => { beforeChange(); Set(chk.IsChecked == true ? "yes" : "no"); };
                return chk;
            }
            case PropKind.Screen:
            {
                var combo = new ComboBox();
                combo.Items.Add(new ComboBoxItem { Content = "(pilih layar)", Tag = "" });
                foreach (var s in app.Screens)
                    combo.Items.Add(new ComboBoxItem { Content = s.Title, Tag = s.Id });
                // The "(pilih layar)" entry has an empty tag, so picking it removes the property;
                // an unknown stored id also selects that entry.
                combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == c.P(p.Key)) ?? combo.Items[0];
                combo.SelectionChanged += (_, _) => { beforeChange(); Set((combo.SelectedItem as ComboBoxItem)?.Tag as string ?? ""); };
                return Ui.Field(p.Label, combo, p.Hint);
            }
            case PropKind.Table:
            case PropKind.Column:
            case PropKind.Columns:
            {
                if (p.Kind == PropKind.Table)
                {
                    var combo = new ComboBox();
                    combo.Items.Add(new ComboBoxItem { Content = "(tabel layar)", Tag = "" });
                    foreach (var t in app.Tables)
                        combo.Items.Add(new ComboBoxItem { Content = t.Label + " (" + t.Name + ")", Tag = t.Name });
                    combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == c.P(p.Key)) ?? combo.Items[0];
                    // After a table change the panel is rebuilt, because column editors of the
                    // same control resolve their table through this property.
                    combo.SelectionChanged += (_, _) => { beforeChange(); Set((combo.SelectedItem as ComboBoxItem)?.Tag as string ?? ""); rebuild(); };
                    return Ui.Field(p.Label, combo, p.Hint);
                }
                if (p.Kind == PropKind.Column)
                {
                    var combo = new ComboBox();
                    combo.Items.Add(new ComboBoxItem { Content = table is null ? "(layar belum punya tabel)" : "(tidak ada)", Tag = "" });
                    foreach (var col in table?.Columns ?? [])
                        combo.Items.Add(new ComboBoxItem { Content = col.Label + " (" + ColumnTypes.Labels.GetValueOrDefault(col.Type, col.Type) + ")", Tag = col.Name });
                    combo.SelectedItem = combo.Items.OfType<ComboBoxItem>().FirstOrDefault(i => (string?)i.Tag == c.P(p.Key)) ?? combo.Items[0];
                    combo.SelectionChanged += (_, _) =>
                    {
                        beforeChange();
                        var name = (combo.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
                        Set(name);
                        // Only for the "column" property: the caption is copied from the picked
                        // column's label, but only when the control has a caption key and that
                        // caption is still the catalog default or blank, so a caption the user
                        // typed is kept.
                        if (p.Key == "column")
                        {
                            var col = table?.Column(name);
                            if (col is not null && c.Props.ContainsKey("caption") &&
                                (c.P("caption") == ControlCatalog.Get(c.Type)?.Prop("caption")?.Default || string.IsNullOrWhiteSpace(c.P("caption"))))
                            {
                                c.Props["caption"] = col.Label;
                                // Set has already raised changed once; this second call reports
                                // the caption edit, and rebuild makes the caption text box show
                                // it.
                                changed();
                                rebuild();
                            }
                        }
                    };
                    return Ui.Field(p.Label, combo, p.Hint);
                }
                // Columns: beberapa kolom bisa dipilih
                var wrap = new WrapPanel();
                // Stored as a comma-separated list and matched case-insensitively against column
                // names.
                var selected = Names.SplitList(c.P(p.Key)).ToHashSet(StringComparer.OrdinalIgnoreCase);
                foreach (var col in table?.Columns ?? [])
                {
                    var chk = new CheckBox { Content = col.Label, Tag = col.Name, IsChecked = selected.Contains(col.Name), Margin = new Thickness(0, 0, 12, 6) };
                    chk.Click += (_, _) =>
                    {
                        beforeChange();
                        // The value is rebuilt from all checkboxes in table column order, not
                        // click order: with columns A, B, checking B then A stores "A, B".
                        // Unchecking everything gives an empty string, which removes the property.
                        var names = wrap.Children.OfType<CheckBox>().Where(x => x.IsChecked == true).Select(x => (string)x.Tag);
                        Set(string.Join(", ", names));
                    };
                    wrap.Children.Add(chk);
                }
                // No checkboxes means no resolvable table or a table without columns.
                if (wrap.Children.Count == 0) wrap.Children.Add(Ui.Text("Pilih tabel dulu.", 12, false, Ui.Res("Muted"), 0));
                return Ui.Field(p.Label, wrap, p.Hint);
            }
            case PropKind.Color:
                return ColorEditor(p.Label, c.P(p.Key), Set);
            case PropKind.Image:
            {
                var stack = new StackPanel();
                var preview = new System.Windows.Controls.Image
                {
                    Height = 64, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Left,
                    Source = Ui.LoadImage(c.P(p.Key)), Margin = new Thickness(0, 0, 0, 6)
                };
                stack.Children.Add(preview);
                var row = new WrapPanel();
                // The image is embedded as a data URI in the property value.
                row.Children.Add(SmallButton("Pilih gambar…", () =>
                {
                    var dlg = new OpenFileDialog { Filter = "Gambar|*.png;*.jpg;*.jpeg;*.gif;*.bmp" };
                    if (dlg.ShowDialog() != true) return;
                    var uri = Ui.ImageToDataUri(dlg.FileName, out var err);
                    // A cancelled dialog or an unreadable file returns before beforeChange, so no
                    // undo step is recorded for it.
                    if (uri is null) { Ui.Error(Window.GetWindow(this), err ?? "Gambar tidak bisa dibaca.", "WelreLia"); return; }
                    beforeChange();
                    Set(uri);
                    preview.Source = Ui.LoadImage(uri);
                }));
                // Setting an empty string removes the property and the preview is cleared.
                row.Children.Add(SmallButton("Hapus", () => { beforeChange(); Set(""); preview.Source = null; }));
                stack.Children.Add(row);
                return Ui.Field(p.Label, stack, "PNG/JPG maks 600 KB, disimpan di dalam file aplikasi.");
            }
            default:
            {
                // Every other kind is edited as text; LongText only differs in allowing line
                // breaks and wrapping.
                var multi = p.Kind == PropKind.LongText;
                var tb = new TextBox { Text = c.P(p.Key) };
                if (multi)
                {
                    tb.AcceptsReturn = true;
                    tb.TextWrapping = TextWrapping.Wrap;
                    tb.MinHeight = 64;
                    tb.VerticalContentAlignment = VerticalAlignment.Top;
                }
                Live(tb, Set, rebuildOnBlur: true);
                return Ui.Field(p.Label, tb, p.Hint);
            }
        }

        void Set(string v)
        {
            // Empty values are removed from Props rather than stored as empty strings.
            if (string.IsNullOrEmpty(v)) c.Props.Remove(p.Key); else c.Props[p.Key] = v;
            changed();
        }
    }

    // apply terus saat mengetik, catat undo sekali per fokus
    private void Live(TextBox tb, Action<string> apply, bool rebuildOnBlur = true)
    {
        // Each new focus re-arms, so the first change after refocusing records a new undo step.
        tb.GotKeyboardFocus += (_, _) => Arm();
        tb.TextChanged += (_, _) =>
        {
            // Programmatic text changes, such as a preset swatch setting tb.Text, happen without
            // keyboard focus and are skipped here; the preset handler applies the value itself.
            if (!tb.IsKeyboardFocusWithin) return; // perubahan dari luar (undo/ganti pilihan)
            BeforeEdit();
            apply(tb.Text);
        };
        tb.KeyDown += (_, e) =>
        {
            // Enter ends editing in single-line boxes by dropping focus; multi-line boxes keep
            // Enter for new lines.
            if (e.Key == System.Windows.Input.Key.Enter && !tb.AcceptsReturn)
                System.Windows.Input.Keyboard.ClearFocus();
        };
    }

    private FrameworkElement ColorEditor(string label, string? value, Action<string> apply)
    {
        var tb = new TextBox { Text = value ?? "" };
        var swatch = new Border
        {
            Width = 30, Height = 30, CornerRadius = new CornerRadius(6),
            BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(1), Margin = new Thickness(0, 0, 8, 0),
            Background = Ui.Brush(value, Brushes.Transparent)
        };
        // The model receives the trimmed text, while the swatch previews the raw text, falling
        // back to transparent when it does not parse as a color.
        Live(tb, v => { apply(v.Trim()); swatch.Background = Ui.Brush(v, Brushes.Transparent); });

        var row = new DockPanel();
        DockPanel.SetDock(swatch, Dock.Left);
        row.Children.Add(swatch);
        row.Children.Add(tb);

        var presets = new WrapPanel { Margin = new Thickness(0, 6, 0, 0) };
        foreach (var hex in Presets)
        {
            var sw = new Border
            {
                Width = 18, Height = 18, CornerRadius = new CornerRadius(4), Margin = new Thickness(0, 0, 5, 5),
                Background = Ui.Brush(hex, Brushes.Gray),
                BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(1),
                Cursor = System.Windows.Input.Cursors.Hand, ToolTip = hex
            };
            // A preset click is a discrete edit, so it calls beforeChange directly instead of
            // going through the armed flag.
            sw.MouseLeftButtonUp += (_, _) =>
            {
                beforeChange();
                // Setting the text while the box lacks focus does not re-apply via Live, so the
                // model is written once, by the next line.
                tb.Text = hex;
                apply(hex);
                swatch.Background = Ui.Brush(hex, Brushes.Transparent);
            };
            presets.Children.Add(sw);
        }

        var stack = new StackPanel();
        stack.Children.Add(row);
        stack.Children.Add(presets);
        return Ui.Field(label, stack);
    }

    private static Button SmallButton(string text, Action click)
    {
        var b = new Button { Content = text, Padding = new Thickness(10, 4, 10, 4), Margin = new Thickness(0, 0, 6, 6), FontWeight = FontWeights.Normal };
        b.Click += (_, _) => click();
        return b;
    }

    /// <summary>
    /// Tinted hint box used under the control editors.
    /// </summary>
    private static Border Note(string text) => new()
    {
        Background = Ui.Res("BrandSoft"),
        CornerRadius = new CornerRadius(8),
        Padding = new Thickness(10),
        Margin = new Thickness(0, 6, 0, 0),
        Child = Ui.Text(text, 12)
    };

    // ikon di toolbox mengikuti kategori komponen
    public static string ToolboxIcon(string type) => ControlCatalog.Get(type)?.Icon switch
    {
        "heading" or "text" => "list",
        "input" or "number" => "form",
        "calendar" => "calendar",
        "list" => "list",
        "check" => "settings",
        "button" => "home",
        "table" => "list",
        "chart" => "chart",
        "image" or "panel" => "box",
        _ => "form"
    };

    // palet warna cepat
    private static readonly string[] Presets = ["#E14A0D", "#DC2626", "#D97706", "#16A34A", "#0D9488", "#2563EB", "#7C3AED", "#DB2777", "#1E293B", "#64748B", "#FFFFFF", "#F4F6F8"];
}
