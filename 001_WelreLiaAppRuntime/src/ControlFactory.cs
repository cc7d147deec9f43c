/*
 * Builds WPF elements from an app schema's component definitions: Create reads the theme and the
 * screen's table, then picks one builder per component type. When a ScreenController is passed,
 * input builders register a callback that copies the controller's current record into the control,
 * and they push user edits back through SetValue. Grids, lookup dropdowns and stat cards instead
 * register refresh callbacks that query the controller's Store. Without a controller, the same
 * builders return a preview filled with sample values. A thread-static flag lets a dropdown
 * refresh repopulate its items without its selection handler writing back to the record.
 */
using System.Data;
using System.Windows;
using System.Windows.Controls;
using WelreLia.AppData;
using WelreLia.AppModel;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCheckBoxColumn = System.Windows.Controls.DataGridCheckBoxColumn;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using DataGridLength = System.Windows.Controls.DataGridLength;
using DataGridLengthUnitType = System.Windows.Controls.DataGridLengthUnitType;
using DataGridTextColumn = System.Windows.Controls.DataGridTextColumn;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;

namespace WelreLia.AppRuntime;

/// <summary>Membuat FrameworkElement dari definisi komponen dan, saat Live, mengisi serta mengikatnya.</summary>
public static class ControlFactory
{
    /// <summary>Set saat kode mengisi nilai — cegah pemicu aksi balik dan penyimpanan tak sengaja.</summary>
    [ThreadStatic]
    private static bool suppress;

    /// <summary>
    /// Passing a null controller gives the design-time preview; passing a controller gives the
    /// live, data-bound control. The screen is still needed in both modes because its table is the
    /// default data source.
    /// </summary>
    public static FrameworkElement Create(AppSchema app, ScreenDef screen, ControlDef c, ScreenController? live)
    {
        // Theme colors are turned into brushes here, with the "Ink" and "Brand" resource brushes
        // passed as the second argument, so every builder below shares the same text and accent
        // brushes.
        var theme = app.Theme;
        var ink = Ui.Brush(theme.TextColor, Ui.Res("Ink"));
        var primary = Ui.Brush(theme.PrimaryColor, Ui.Res("Brand"));
        var table = app.Table(screen.Table);

        // An unknown type does not throw: it yields a pale red box that names the type, so the
        // rest of the screen still builds. A "panel" is only an empty styled border with no child.
        return c.Type switch
        {
            "heading" => TextEl(c, Ui.Num(c.P("fontSize"), 24), bold: true, ink),
            "label" => TextEl(c, Ui.Num(c.P("fontSize"), theme.FontSize),
                bold: c.P("bold") == "yes", ink),
            "textbox" => TextInput(c, table, live),
            "number" => NumberInput(c, table, live),
            "date" => DateInput(c, live),
            "dropdown" => Dropdown(app, c, table, live),
            "checkbox" => Check(c, live, ink),
            "button" => ButtonEl(c, primary, live),
            "grid" => Grid(app, screen, c, live),
            "stat" => Stat(app, screen, c, live, primary),
            "image" => ImageEl(c, live),
            "panel" => new Border
            {
                Background = Ui.Brush(c.P("background"), System.Windows.Media.Brushes.White),
                BorderBrush = Ui.Brush(c.P("border"), Ui.Res("Line")),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(Ui.Num(c.P("radius"), 10)),
            },
            _ => new Border
            {
                Background = System.Windows.Media.Brushes.MistyRose,
                Child = Ui.Text("Komponen tidak dikenal: " + c.Type, 13)
            },
        };
    }

    /// <summary>
    /// The font size is clamped to 8..96, so a fontSize of 200 renders at 96. Any align value other
    /// than "center" or "right" falls back to left.
    /// </summary>
    private static FrameworkElement TextEl(ControlDef c, double size, bool bold, System.Windows.Media.Brush ink) =>
        new TextBlock
        {
            Text = c.P("text"),
            FontSize = Math.Clamp(size, 8, 96),
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
            Foreground = Ui.Brush(c.P("color"), ink),
            TextWrapping = TextWrapping.Wrap,
            TextAlignment = c.P("align") switch
            {
                "center" => TextAlignment.Center,
                "right" => TextAlignment.Right,
                _ => TextAlignment.Left,
            },
            VerticalAlignment = VerticalAlignment.Center,
        };

    /// <summary>
    /// The caption is added first and docked to the top, so the input added last fills the
    /// remaining space through LastChildFill. Without a caption, the panel holds only the input.
    /// </summary>
    private static DockPanel Captioned(ControlDef c, FrameworkElement input)
    {
        var panel = new DockPanel { LastChildFill = true };
        if (c.Has("caption"))
        {
            var label = Ui.Text(c.P("caption"), 12, bold: true, Ui.Res("Muted"), bottom: 4);
            DockPanel.SetDock(label, Dock.Top);
            panel.Children.Add(label);
        }
        panel.Children.Add(input);
        return panel;
    }

    /// <summary>
    /// In preview the placeholder is shown as the box's text. In live mode it is only a tooltip,
    /// and the box binds to its column only when both the table and the column resolve.
    /// </summary>
    private static FrameworkElement TextInput(ControlDef c, DataTableDef? table, ScreenController? live)
    {
        var multiline = c.P("multiline") == "yes";
        var tb = new TextBox
        {
            AcceptsReturn = multiline,
            TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap,
            VerticalContentAlignment = multiline ? VerticalAlignment.Top : VerticalAlignment.Center,
            VerticalScrollBarVisibility =
                multiline ? ScrollBarVisibility.Auto : ScrollBarVisibility.Hidden,
            IsReadOnly = c.P("readOnly") == "yes",
            ToolTip = c.Has("placeholder") ? c.P("placeholder") : null,
        };
        // A null table, or a column name it does not contain, leaves col null, so the live box is
        // never registered and edits go nowhere.
        var col = table?.Column(c.P("column"));
        if (live is null)
            tb.Text = c.Has("placeholder") ? c.P("placeholder") : "";
        else if (col is not null)
        {
            // The registered callback formats the stored value through Values.Display. TextChanged
            // then sends the raw text to SetValue on every keystroke.
            live.RegisterInput(col.Name, () => tb.Text = Values.Display(col, live.Current.GetValueOrDefault(col.Name)));
            tb.TextChanged += (_, _) => live.SetValue(col.Name, tb.Text);
        }
        // Read-only boxes get the "Bg" resource background so they look different from editable
        // ones.
        if (tb.IsReadOnly) tb.Background = Ui.Res("Bg");
        return Captioned(c, tb);
    }

    private static FrameworkElement NumberInput(ControlDef c, DataTableDef? table, ScreenController? live)
    {
        var tb = new TextBox { HorizontalContentAlignment = HorizontalAlignment.Right, IsReadOnly = c.P("readOnly") == "yes" };
        if (tb.IsReadOnly) tb.Background = Ui.Res("Bg");
        var col = table?.Column(c.P("column"));
        // Money format only changes the preview text; the live display below formats by the stored
        // value's type.
        var money = c.P("format") == "money";
        if (live is null)
            tb.Text = money ? "Rp 0" : "0";
        else if (col is not null)
        {
            live.RegisterInput(col.Name, () =>
            {
                // The display depends on the runtime type. A decimal such as 1234.5 gets group
                // separators and at most two decimals, with separators taken from Ui.Id. A long
                // gets no decimals, null shows an empty box, and anything else uses ToString.
                tb.Text = live.Current.GetValueOrDefault(col.Name) switch
                {
                    decimal d => d.ToString("#,0.##", Ui.Id),
                    long l => l.ToString("#,0", Ui.Id),
                    null => "",
                    var o => o.ToString() ?? "",
                };
            });
            // The unparsed text is passed on, so turning it into a number is left to the
            // controller.
            tb.TextChanged += (_, _) => live.SetValue(col.Name, tb.Text);
            // Selecting all on focus lets a typed number replace the old one instead of being
            // appended to it.
            tb.GotKeyboardFocus += (_, _) => tb.SelectAll();
        }
        return Captioned(c, tb);
    }

    private static FrameworkElement DateInput(ControlDef c, ScreenController? live)
    {
        var dp = new DatePicker { SelectedDateFormat = DatePickerFormat.Short };
        // Unlike the text and number inputs, the column is looked up in the controller's table, so
        // in preview col is always null.
        var col = live?.Table?.Column(c.P("column"));
        if (live is null)
            dp.SelectedDate = DateTime.Today;          // pratinjau: tampilkan tanggal hari ini
        else if (col is not null)
        {
            // Only a stored DateTime selects a date. Any other value, or a missing one, becomes
            // null and clears the picker.
            live.RegisterInput(col.Name, () => dp.SelectedDate = live.Current.GetValueOrDefault(col.Name) as DateTime?);
            dp.SelectedDateChanged += (_, _) => live.SetValue(col.Name, dp.SelectedDate);
        }
        return Captioned(c, dp);
    }

    private static FrameworkElement Dropdown(AppSchema app, ControlDef c, DataTableDef? table, ScreenController? live)
    {
        var cb = new ComboBox { IsEditable = false };
        var col = table?.Column(c.P("column"));
        // The component's own "options" list wins over the column's Options. Both are split by
        // Names.SplitList.
        foreach (var option in Names.SplitList(c.Has("options") ? c.P("options") : col?.Options)) cb.Items.Add(option);

        if (live is null)
        {
            // An empty preview still shows one item: either a note naming the lookup table or a
            // generic "Pilihan". The first item is then selected so the box is not blank.
            if (cb.Items.Count == 0)
                cb.Items.Add(c.Has("lookupTable") ? "(dari tabel " + c.P("lookupTable") + ")" : "Pilihan");
            cb.SelectedIndex = 0;
            return Captioned(c, cb);
        }

        var lookupTable = app.Table(c.P("lookupTable"));
        // If lookupColumn is not set or unknown, the first column of the lookup table is used.
        var lookupCol = lookupTable?.Column(c.P("lookupColumn")) ?? lookupTable?.Columns.FirstOrDefault();
        var lookupRows = new List<Record>();
        // Each "target=source" entry, for example "price=unitPrice", becomes (price, unitPrice).
        // An entry is kept only when the target exists in the screen's table and the source exists
        // in the lookup table. If a target repeats, its first entry wins.
        var fills = Names.SplitList(c.P("lookupFill"))
            .Select(p => p.Split('=', 2, StringSplitOptions.TrimEntries))
            .Where(p => p.Length == 2 && table?.Column(p[0]) is not null && lookupTable?.Column(p[1]) is not null)
            .Select(p => (target: p[0], source: p[1]))
            .DistinctBy(f => f.target)
            .ToList();

        // Daftar opsi diambil dari tabel lain — muat ulang setiap kali layar dimuat ulang.
        if (lookupTable is not null && lookupCol is not null)
            live.RegisterRefresh(async () =>
            {
                // Loads at most 2000 lookup rows from offset 0, with no search text, date column
                // or period.
                var (rows, _) = await live.Store.QueryAsync(
                    lookupTable, new QueryOptions(null, null, null, 2000, 0));
                // Rows are sorted by their displayed text, case-insensitively in the current
                // culture. Because of this order, the first match in the selection handler below
                // is also the first in sort order.
                lookupRows = rows.OrderBy(r => Values.Display(lookupCol, r.GetValueOrDefault(lookupCol.Name)),
                    StringComparer.CurrentCultureIgnoreCase).ToList();
                // The selected text is saved before Clear drops it, so it can be restored
                // afterwards.
                var current = cb.SelectedItem as string;     // pertahankan pilihan sekarang
                // While suppress is set, the SelectionChanged handler returns at once, so clearing
                // and reselecting items neither writes the record nor triggers lookup fills.
                suppress = true;
                try
                {
                    cb.Items.Clear();
                    foreach (var r in lookupRows)
                    {
                        var text = Values.Display(lookupCol, r.GetValueOrDefault(lookupCol.Name));
                        // Empty texts and duplicates are skipped, so rows sharing a display value
                        // appear once in the list.
                        if (text.Length > 0 && !cb.Items.Contains(text)) cb.Items.Add(text);
                    }
                    if (current is not null)
                    {
                        // A value that is no longer among the lookup rows is added back, so the
                        // stored choice stays visible instead of vanishing.
                        if (!cb.Items.Contains(current)) cb.Items.Add(current);
                        cb.SelectedItem = current;
                    }
                }
                finally { suppress = false; }
            });

        if (col is not null)
        {
            // When a record is shown, a value missing from the items is added so it can be
            // selected. An empty value clears the selection.
            live.RegisterInput(col.Name, () =>
            {
                var text = Values.Display(col, live.Current.GetValueOrDefault(col.Name));
                if (text.Length > 0 && !cb.Items.Contains(text)) cb.Items.Add(text);
                cb.SelectedItem = text.Length > 0 ? text : null;
            });

            cb.SelectionChanged += (_, _) =>
            {
                // Changes made during a refresh, or while the controller is loading a record, are
                // ignored so filling the form does not write back.
                if (suppress || live.Loading) return;
                var text = cb.SelectedItem as string;
                live.SetValue(col.Name, text);
                // lookupRows stays empty until the first refresh finishes, so no fill can happen
                // before then.
                if (text is null || fills.Count == 0 || lookupCol is null) return;

                var match = lookupRows.FirstOrDefault(r =>
                    Values.Display(lookupCol, r.GetValueOrDefault(lookupCol.Name)) == text);
                // Each target column receives its source value from the matched row, or null where
                // the row lacks that field.
                if (match is not null)
                    live.Fill(fills.ToDictionary(f => f.target, f => match.GetValueOrDefault(f.source)));
            };
        }
        return Captioned(c, cb);
    }
    /// <summary>
    /// The checkbox has no caption panel; its "text" property becomes its own label.
    /// </summary>
    private static FrameworkElement Check(ControlDef c, ScreenController? live, System.Windows.Media.Brush ink)
    {
        var chk = new CheckBox { Content = c.P("text"), Foreground = ink, VerticalAlignment = VerticalAlignment.Center,
            VerticalContentAlignment = VerticalAlignment.Center };
        var col = live?.Table?.Column(c.P("column"));
        if (live is not null && col is not null)
        {
            // Only a stored true checks the box. Null, false or any non-bool value leaves it
            // unchecked.
            live.RegisterInput(col.Name, () => chk.IsChecked = live.Current.GetValueOrDefault(col.Name) is bool b && b);
            // Checked and Unchecked each write a definite bool, so the column never receives the
            // indeterminate state.
            chk.Checked += (_, _) => live.SetValue(col.Name, true);
            chk.Unchecked += (_, _) => live.SetValue(col.Name, false);
        }
        return chk;
    }

    private static FrameworkElement ButtonEl(ControlDef c, System.Windows.Media.Brush primary, ScreenController? live)
    {
        var btn = new Button { Content = c.P("text") };
        // Style values other than "primary" and "danger" keep the default button look.
        switch (c.P("style"))
        {
            case "primary":
                btn.Background = primary; btn.BorderBrush = primary;
                btn.Foreground = System.Windows.Media.Brushes.White; break;
            case "danger":
                btn.Foreground = Ui.Res("Danger");
                btn.BorderBrush = Ui.Brush("#FECACA", Ui.Res("Line")); break;
        }
        if (live is not null)
            btn.Click += async (_, _) =>
            {
                // The button is disabled while the action runs so repeated clicks cannot start it
                // twice. The finally block re-enables it even after an error. Only
                // DataStoreException is caught and reported to the user.
                btn.IsEnabled = false;
                try { await live.RunActionAsync(c); }
                catch (DataStoreException ex) { live.Report(ex.Message, true); }
                finally { btn.IsEnabled = true; }
            };
        return btn;
    }

    // --------------------------- Tabel data ----------------------------

    private static FrameworkElement Grid(AppSchema app, ScreenDef screen, ControlDef c, ScreenController? live)
    {
        // The component's own table setting wins, and the screen's table is the fallback.
        var table = app.Table(c.P("table")) ?? app.Table(screen.Table);
        // A "columns" list keeps only names the table knows, in the listed order, and drops
        // unknown names. An empty list shows every column, and no table means no columns.
        var cols = table is null
            ? []
            : Names.SplitList(c.P("columns")) is { Count: > 0 } picked
                ? picked.Select(table.Column).Where(x => x is not null).Select(x => x!).ToList()
                : table.Columns.ToList();

        // Only the chosen columns are shown, and rows are only listed: records change through the
        // screen's form, so the grid is read-only and generates no columns of its own.
        var dg = new DataGrid { AutoGenerateColumns = false, IsReadOnly = true, CanUserAddRows = false, CanUserSortColumns = true, CanUserResizeColumns = true };
        foreach (var col in cols) dg.Columns.Add(Column(col));

        // pencarian
        var panel = new DockPanel();
        // search stays null unless search is "yes"; the live code below tests it to decide whether
        // to pass search text and add a debounce timer.
        TextBox? search = null;
        if (c.P("search") == "yes")
        {
            search = new TextBox { Margin = new Thickness(0, 0, 0, 6), ToolTip = "Cari di semua kolom" };
            var hint = Ui.Text("Cari…", 12, false, Ui.Res("Muted"));
            // The hint sits over the text box in the same Grid cell. It is not hit-testable, so
            // clicks go through to the box, and it is hidden once any text is typed.
            hint.IsHitTestVisible = false; hint.Margin = new Thickness(10, 0, 0, 6); hint.VerticalAlignment = VerticalAlignment.Center;
            var wrap = new System.Windows.Controls.Grid();
            wrap.Children.Add(search);
            wrap.Children.Add(hint);
            search.TextChanged += (_, _) => hint.Visibility = search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
            DockPanel.SetDock(wrap, Dock.Top);
            panel.Children.Add(wrap);
        }
        var footer = Ui.Text("", 11, false, Ui.Res("Muted"));
        footer.Margin = new Thickness(2, 4, 0, 0);
        DockPanel.SetDock(footer, Dock.Bottom);
        panel.Children.Add(footer);
        // The data grid is added last so it fills the space left between the search bar and the
        // footer.
        panel.Children.Add(dg);

        if (table is null)
        {
            footer.Text = "Pilih tabel untuk komponen ini.";
            return panel;
        }

        var data = new DataTable();
        // The hidden "id" column carries the record key for selection; it has no grid column
        // because AutoGenerateColumns is off.
        data.Columns.Add("id", typeof(long));
        // Typed DataTable columns from ClrType let sorting compare numbers and dates by value
        // instead of as text.
        foreach (var col in cols) data.Columns.Add(col.Name, ClrType(col.Type));
        dg.ItemsSource = data.DefaultView;

        if (live is null)                      // pratinjau: contoh beberapa baris kosong
        {
            // Three blank rows show the preview layout without touching the store.
            for (var i = 0; i < 3; i++) data.Rows.Add(data.NewRow());
            footer.Text = "Data dari tabel '" + table.Label + "'";
            return panel;
        }

        // pageSize defaults to 200 and is clamped to 10..5000, so "3" loads 10 rows and "9000"
        // loads 5000.
        var take = (int)Math.Clamp(Ui.Num(c.P("pageSize"), 200), 10, 5000);
        var period = c.P("period");
        var dateCol = c.Has("dateColumn") ? c.P("dateColumn") : null;
        // selecting marks selection changes made by code, so the SelectionChanged handler does not
        // reload the record for them.
        var selecting = false;

        async Task LoadAsync()
        {
            // The query uses the current search text, date column, period and page size. It
            // returns the rows together with the full matching count.
            var (rows, total) = await live.Store.QueryAsync(table,
                new QueryOptions(search?.Text, dateCol, period, take));
            // The selected record's id is read before the rows are rebuilt, so the same record can
            // be reselected afterwards.
            var keep = (dg.SelectedItem as DataRowView)?["id"] as long?;
            selecting = true;
            data.Rows.Clear();
            foreach (var r in rows)
            {
                var row = data.NewRow();
                // A record without an id is stored as 0, and missing values become DBNull so the
                // typed columns accept them.
                row["id"] = r.Id ?? 0;
                foreach (var col in cols)
                    row[col.Name] = r.GetValueOrDefault(col.Name) ?? DBNull.Value;
                data.Rows.Add(row);
            }
            if (keep is long k)
                foreach (DataRowView row in data.DefaultView)
                    if (row["id"] is long id && id == k) { dg.SelectedItem = row; break; }
            selecting = false;
            var periodLabel = ControlCatalog.Periods.FirstOrDefault(p => p.Value == period && p.Value != "all")?.Label;
            // The count line shows "200 of 540" style text when more rows match than were loaded,
            // for example "Menampilkan 200 dari 540 data". The lowercased period label is appended
            // unless the period is "all" or unknown.
            footer.Text = (total > rows.Count ? $"Menampilkan {rows.Count} dari {total} data" : $"{total} data")
                + (periodLabel is null ? "" : " · " + periodLabel.ToLowerInvariant());
        }

        live.RegisterRefresh(LoadAsync);
        // A null id clears the grid's selection, with the flag set so the handler does not react
        // to it.
        live.Changed += id =>
        {
            if (id is null)
            {
                selecting = true;
                dg.SelectedItem = null;
                selecting = false;
            }
        };
        dg.SelectionChanged += async (_, _) =>
        {
            if (selecting) return;
            // A user-selected row loads its record into the screen through SelectAsync. Rows whose
            // id is not a long are ignored.
            if (dg.SelectedItem is not DataRowView v || v["id"] is not long id) return;
            try { await live.SelectAsync(table, id); }
            catch (DataStoreException ex) { live.Report(ex.Message, true); }
        };
        if (search is not null)
        {
            // Each keystroke restarts the timer, so the query runs once, 350 ms after the last
            // keystroke. Tick stops the timer first so it does not fire again.
            var timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(350) };
            timer.Tick += async (_, _) => { timer.Stop(); try { await LoadAsync(); } catch (DataStoreException ex) { live.Report(ex.Message, true); } };
            search.TextChanged += (_, _) => { timer.Stop(); timer.Start(); };
        }
        return panel;
    }

    /// <summary>
    /// These CLR types must match the values the store returns for each column type, because
    /// LoadAsync writes them straight into the typed columns.
    /// </summary>
    private static Type ClrType(string type) => type switch
    {
        "number" or "money" => typeof(decimal),
        "integer" => typeof(long),
        "date" or "datetime" => typeof(DateTime),
        "bool" => typeof(bool),
        _ => typeof(string),
    };

    /// <summary>
    /// The header is the column's label, or its name when the label is blank. Bool columns become
    /// read-only checkbox columns.
    /// </summary>
    private static DataGridColumn Column(ColumnDef col)
    {
        var header = string.IsNullOrWhiteSpace(col.Label) ? col.Name : col.Label;
        if (col.Type == "bool")
            return new DataGridCheckBoxColumn
            {
                Header = header,
                Binding = new System.Windows.Data.Binding(col.Name) { Mode = System.Windows.Data.BindingMode.OneWay },
            };

        // Formats are applied with the Ui.Id culture. For example, a money value of 1500 shows as
        // "Rp 1,500" with that culture's group separator, while text and unknown types use no
        // format.
        var binding = new System.Windows.Data.Binding(col.Name)
        {
            Mode = System.Windows.Data.BindingMode.OneWay,
            ConverterCulture = Ui.Id,
            StringFormat = col.Type switch
            {
                "money" => "Rp {0:#,0.##}",
                "number" => "{0:#,0.####}",
                "integer" => "{0:#,0}",
                "date" => "{0:dd MMM yyyy}",
                "datetime" => "{0:dd MMM yyyy HH:mm}",
                _ => null,
            },
        };
        // Star width shares the grid's width equally among text columns, and no column shrinks
        // below 60.
        var textCol = new DataGridTextColumn
        {
            Header = header,
            Binding = binding,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
            MinWidth = 60,
        };
        // Numeric columns are right-aligned, with a small right margin that keeps the digits off
        // the cell edge.
        if (ColumnTypes.IsNumeric(col.Type))
        {
            var style = new Style(typeof(TextBlock));
            style.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            style.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, 6, 0)));
            textCol.ElementStyle = style;
        }
        return textCol;
    }

    // -------------------------- Kartu statistik -------------------------

    private static FrameworkElement Stat(AppSchema app, ScreenDef screen, ControlDef c, ScreenController? live, System.Windows.Media.Brush primary)
    {
        // The accent bar uses the component's color, falling back to the theme's primary brush.
        var accent = Ui.Brush(c.P("color"), primary);
        var money = c.P("format") == "money";
        var value = new TextBlock
        {
            Text = money ? "Rp 0" : "0",
            FontSize = 24,
            FontWeight = FontWeights.Bold,
            Foreground = Ui.Res("Ink"),
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        var stack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(14, 8, 12, 8),
        };
        stack.Children.Add(Ui.Text(c.P("caption"), 12, true, Ui.Res("Muted"), 2));
        stack.Children.Add(value);
        // The period label is shown under the value only for a known period other than "all".
        var period = ControlCatalog.Periods.FirstOrDefault(p => p.Value == c.P("period") && p.Value != "all")?.Label;
        if (period is not null) stack.Children.Add(Ui.Text(period, 11, false, Ui.Res("Muted")));

        // The accent bar is docked left, so the text stack added after it fills the rest of the
        // card.
        var card = new Border
        {
            Background = System.Windows.Media.Brushes.White,
            BorderBrush = Ui.Res("Line"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Child = new DockPanel
            {
                Children = { Accent(accent), stack }
            },
        };

        // As in the grid, the card's own table setting wins, and the screen's table is the fallback.
        var table = app.Table(c.P("table")) ?? app.Table(screen.Table);
        // The value stays at its placeholder text in preview, or when no table resolves.
        if (live is not null && table is not null)
            live.RegisterRefresh(async () =>
            {
                // The aggregate name, optional column, date column and period are all handed to
                // the store, which computes the single number.
                var v = await live.Store.AggregateAsync(table,
                    c.P("aggregate"), c.Has("column") ? c.P("column") : null,
                    c.Has("dateColumn") ? c.P("dateColumn") : null, c.P("period"));
                // Money is shown with no decimals, so 1234.567 becomes "Rp 1,235" in the Ui.Id
                // format. Other values keep up to two decimals.
                value.Text = money ? "Rp " + v.ToString("#,0", Ui.Id) : v.ToString("#,0.##", Ui.Id);
            });
        return card;
    }

    private static Border Accent(System.Windows.Media.Brush b)
    {
        // Only the bar's left corners are rounded, using the card's 12-unit radius so the bar
        // follows the card's edge.
        var bar = new Border { Width = 5, Background = b, CornerRadius = new CornerRadius(12, 0, 0, 12) };
        DockPanel.SetDock(bar, Dock.Left);
        return bar;
    }

    private static FrameworkElement ImageEl(ControlDef c, ScreenController? live)
    {
        // In live mode the image source is resolved against the controller's BaseFolder. In
        // preview no base folder is passed.
        var source = Ui.LoadImage(c.P("source"), live?.BaseFolder);
        // If the image cannot be loaded, a bordered placeholder with an icon is shown instead.
        if (source is null)
            return new Border
            {
                Background = Ui.Res("Bg"),
                BorderBrush = Ui.Res("Line"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Child = Ui.Icon("form", Ui.Res("Muted"), 28),
            };
        // "fill" maps to UniformToFill, which keeps the aspect ratio and crops. Any other stretch
        // value fits the whole image inside the element.
        return new Image
        {
            Source = source,
            Stretch = c.P("stretch") == "fill" ? System.Windows.Media.Stretch.UniformToFill : System.Windows.Media.Stretch.Uniform,
        };
    }
}
