/*
 * Shows a modal dialog for editing an app's data tables and their columns. Each table definition
 * is turned into a TableRow with ColumnRow children, and the dialog edits only these rows, never
 * the schema it was given. Picking a table in the left list makes ShowTable point the label box
 * and the column grid at that row. New tables and columns get a technical name built from their
 * label with Names.From, kept unique among their siblings, while loaded ones keep the name they
 * came with. Save commits any grid edit, maps the rows back to definitions, validates them, and
 * only then fills Result and closes with a true DialogResult.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using WelreLia.AppModel;
using WelreLia.AppRuntime;

namespace WelreLia.Studio;

/// <summary>Dialog tabel data: daftar tabel + kolom-kolomnya.</summary>
public sealed class TablesWindow : Window
{
    /// <summary>
    /// Rows in display order. This is the list's ItemsSource, and Save emits tables in this same
    /// order.
    /// </summary>
    private readonly ObservableCollection<TableRow> tables = new();
    private readonly ListBox list = new() { DisplayMemberPath = "Display", Margin = new Thickness(0, 0, 0, 8) };
    private readonly TextBox tableLabel = new();
    private readonly TextBlock tableName;
    private readonly DataGrid grid;
    /// <summary>
    /// Set while ShowTable fills the label box, so the TextChanged handler ignores that
    /// programmatic text and does not write it back or regenerate a name.
    /// </summary>
    private bool loading;
    /// <summary>
    /// Stays empty unless Save succeeds, so a cancelled dialog leaves the caller with no tables.
    /// </summary>
    public List<DataTableDef> Result { get; } = new();

    public TablesWindow(AppSchema app)
    {
        Title = "Tabel data";
        Width = 1040;
        Height = 620;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        tableName = Ui.Text("", size: 12, color: Ui.Res("Muted"));
        // Users cannot add or delete grid rows directly. Columns come only from AddColumn, which
        // sets their owner and IsNew flag, and are removed only through RemoveColumn.
        grid = new DataGrid
        {
            IsReadOnly = false,
            CanUserAddRows = false,
            CanUserDeleteRows = false,
            SelectionMode = DataGridSelectionMode.Single,
            AutoGenerateColumns = false,
            RowHeight = 32,
        };
        // Loaded tables keep IsNew false, so renaming them later never changes their technical
        // name.
        foreach (var t in app.Tables)
        {
            tables.Add(TableRow.From(t));
        }

        var root = new DockPanel { Margin = new Thickness(20) };
        var footer = new DockPanel { LastChildFill = false, Margin = new Thickness(0, 14, 0, 0) };
        var save = Ui.Btn("Simpan", (_, _) => Save(), "BtnPrimary");
        save.IsDefault = true;
        // Closing with false leaves Result empty.
        var cancel = Ui.Btn("Batal", (_, _) => { DialogResult = false; });
        cancel.IsCancel = true;
        // Both buttons dock right in the order added, so Save ends up at the far right and Cancel
        // just left of it.
        DockPanel.SetDock(save, Dock.Right);
        DockPanel.SetDock(cancel, Dock.Right);
        save.Margin = new Thickness(8, 0, 0, 0);
        footer.Children.Add(save);
        footer.Children.Add(cancel);
        footer.Children.Add(Ui.Text("Kolom \"id\" (nomor otomatis) selalu ada. Menghapus kolom/tabel di sini tidak menghapus data yang sudah ada di database.", size: 12, color: Ui.Res("Muted")));
        DockPanel.SetDock(footer, Dock.Bottom);
        root.Children.Add(footer);

        var left = new DockPanel { Width = 230, Margin = new Thickness(0, 0, 16, 0) };
        var tableBar = new WrapPanel();
        tableBar.Children.Add(Ui.Btn("+ Tabel", (_, _) => AddTable()));
        tableBar.Children.Add(Ui.Btn("Hapus", (_, _) => RemoveTable(), "BtnDanger"));
        DockPanel.SetDock(tableBar, Dock.Bottom);
        left.Children.Add(tableBar);
        var lbl = Ui.Text("Tabel", size: 15, bold: true, bottom: 8);
        DockPanel.SetDock(lbl, Dock.Top);
        left.Children.Add(lbl);
        list.ItemsSource = tables;
        // Each selection change rebinds the editors to the newly selected table.
        list.SelectionChanged += (_, _) => ShowTable();
        left.Children.Add(list);
        DockPanel.SetDock(left, Dock.Left);
        root.Children.Add(left);

        var right = new StackPanel();
        // For a new table the name is rebuilt on every keystroke. The table itself is left out of
        // the taken names so it does not clash with its own previous name.
        tableLabel.TextChanged += (_, _) =>
        {
            if (loading || list.SelectedItem is not TableRow t) { return; }
            t.Label = tableLabel.Text;
            if (t.IsNew)
            {
                t.Name = Names.From(t.Label, tables.Where(x => x != t).Select(x => x.Name), "tabel");
            }
            tableName.Text = "Nama teknis: " + t.Name;
            list.Items.Refresh();
        };
        right.Children.Add(Ui.Field("Nama tabel", tableLabel));
        tableName.Margin = new Thickness(0, -6, 0, 10);
        right.Children.Add(tableName);

        var cols = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
        cols.Children.Add(Ui.Btn("+ Kolom", (_, _) => AddColumn()));
        cols.Children.Add(Ui.Btn("↑", (_, _) => MoveColumn(-1), hint: "Naikkan"));
        cols.Children.Add(Ui.Btn("↓", (_, _) => MoveColumn(1), hint: "Turunkan"));
        cols.Children.Add(Ui.Btn("Hapus kolom", (_, _) => RemoveColumn(), "BtnDanger"));
        right.Children.Add(cols);
        // The grid columns are built once and only the ItemsSource changes per table.
        BuildColumns();

        var bottom = new DockPanel();
        DockPanel.SetDock(right, Dock.Top);
        bottom.Children.Add(right);
        var hint = Ui.Text("Rumus: pakai nama teknis kolom angka, mis. qty * harga. Bawaan: today (tanggal hari ini), now, atau nilai tetap.",
            size: 12, color: Ui.Res("Muted"));
        hint.Margin = new Thickness(0, 8, 0, 0);
        DockPanel.SetDock(hint, Dock.Bottom);
        bottom.Children.Add(hint);
        bottom.Children.Add(grid);
        root.Children.Add(bottom);

        Content = root;
        // Setting index 0 reaches ShowTable through SelectionChanged. With no tables, ShowTable is
        // called directly to disable the editors and show the empty-state text.
        if (tables.Count > 0)
        {
            list.SelectedIndex = 0;
        }
        else
        {
            ShowTable();
        }
    }

    private sealed class TableRow : System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; } = "";
        private string label = "";
        /// <summary>
        /// Also raises Display so the list text follows label edits.
        /// </summary>
        public string Label { get => label; set { label = value; On(); On(nameof(Display)); } }
        public bool IsNew { get; set; }
        public ObservableCollection<ColumnRow> Columns { get; } = new();
        /// <summary>
        /// A blank label falls back to the technical name, both in the list and in ToString.
        /// </summary>
        public string Display => string.IsNullOrWhiteSpace(Label) ? Name : Label;

        /// <summary>
        /// Copies one definition into an editing row. IsNew stays false, and Name is assigned
        /// explicitly, so the Label setters do not rename anything.
        /// </summary>
        public static TableRow From(DataTableDef t)
        {
            var r = new TableRow { Name = t.Name, Label = t.Label };
            foreach (var c in t.Columns)
            {
                r.Columns.Add(new ColumnRow(r) { Name = c.Name, Label = c.Label, Type = c.Type, Required = c.Required, Options = c.Options, Formula = c.Formula, Default = c.Default });
            }
            return r;
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void On([System.Runtime.CompilerServices.CallerMemberName] string? p = null) =>
            PropertyChanged?.Invoke(this, new(p));
        public override string ToString() => Display;
    }

    /// <summary>
    /// The owner gives the Label setter access to sibling column names when it generates a unique
    /// name.
    /// </summary>
    private sealed class ColumnRow(TableRow owner) : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly TableRow owner = owner;
        private string label = "", name = "", type = "text";
        /// <summary>
        /// Only new columns derive Name from the label. Object initializers run in order, so IsNew
        /// must be set before Label, as AddTable and AddColumn do, or no name is generated.
        /// </summary>
        public string Label { get => label; set { label = value; if (IsNew) { Name = Names.From(value, owner.Columns.Where(c => c != this).Select(c => c.Name), "kolom"); } On(); } }
        public string Name { get => name; set { name = value; On(); } }
        public bool IsNew { get; set; }
        public string Type { get => type; set { type = value; On(); } }
        /// <summary>
        /// These properties raise no change notifications. The grid writes them, and Save only
        /// reads them.
        /// </summary>
        public bool Required { get; set; }
        public string? Options { get; set; }
        public string? Formula { get; set; }
        public string? Default { get; set; }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
        private void On([System.Runtime.CompilerServices.CallerMemberName] string? p = null) =>
            PropertyChanged?.Invoke(this, new(p));
    }

    /// <summary>
    /// The Label and Required bindings update on every change, so the read-only technical-name cell
    /// follows typing. The option, formula and default cells update only when a cell edit is
    /// committed, which is why Remove, Move and Save call CommitEdit first.
    /// </summary>
    private void BuildColumns()
    {
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Label",
            Binding = new System.Windows.Data.Binding(nameof(ColumnRow.Label)) { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
            Width = new DataGridLength(1.3, DataGridLengthUnitType.Star),
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Nama teknis",
            Binding = new System.Windows.Data.Binding(nameof(ColumnRow.Name)) { Mode = System.Windows.Data.BindingMode.OneWay },
            IsReadOnly = true,
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        // The combo lists ColumnTypes.Labels pairs: the Value is shown and the Key is stored in
        // ColumnRow.Type.
        var typeCol = new DataGridComboBoxColumn
        {
            Header = "Tipe",
            ItemsSource = ColumnTypes.Labels.Select(kv => new KeyValuePair<string, string>(kv.Key, kv.Value)).ToList(),
            SelectedValuePath = "Key",
            DisplayMemberPath = "Value",
            SelectedValueBinding = new System.Windows.Data.Binding(nameof(ColumnRow.Type)) { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
            Width = 130,
        };
        grid.Columns.Add(typeCol);
        grid.Columns.Add(new DataGridCheckBoxColumn
        {
            Header = "Wajib",
            Binding = new System.Windows.Data.Binding(nameof(ColumnRow.Required)) { UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged },
            Width = 60,
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Pilihan (koma)",
            Binding = new System.Windows.Data.Binding(nameof(ColumnRow.Options)),
            Width = new DataGridLength(1.2, DataGridLengthUnitType.Star),
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Rumus",
            Binding = new System.Windows.Data.Binding(nameof(ColumnRow.Formula)),
            Width = new DataGridLength(1, DataGridLengthUnitType.Star),
        });
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Nilai bawaan",
            Binding = new System.Windows.Data.Binding(nameof(ColumnRow.Default)),
            Width = new DataGridLength(0.8, DataGridLengthUnitType.Star),
        });
    }

    private void ShowTable()
    {
        loading = true;
        var t = list.SelectedItem as TableRow;
        // With nothing selected, the label box and grid are disabled, so edits cannot reach a
        // missing row.
        tableLabel.IsEnabled = grid.IsEnabled = t != null;
        tableLabel.Text = t?.Label ?? "";
        tableName.Text = t == null ? "Belum ada tabel. Klik + Tabel." : "Nama teknis: " + t.Name;
        // The grid binds to the row's own collection, so adds, removes and moves change that table
        // directly.
        grid.ItemsSource = t?.Columns;
        loading = false;
    }

    /// <summary>
    /// TableRow's Label setter does not generate a name, so the name is set here, unique among all
    /// current tables. The selection triggers ShowTable, and focusing plus SelectAll lets the
    /// default label be typed over at once.
    /// </summary>
    private void AddTable()
    {
        var t = new TableRow { IsNew = true, Label = "Tabel baru" };
        t.Name = Names.From(t.Label, tables.Select(x => x.Name), "tabel");
        // The new table's column list is still empty here, so the starter column takes its name
        // from its label with nothing to avoid.
        t.Columns.Add(new ColumnRow(t) { IsNew = true, Label = "Nama", Type = "text" });
        tables.Add(t);
        list.SelectedItem = t;
        tableLabel.Focus();
        tableLabel.SelectAll();
    }

    /// <summary>
    /// Removes the table from the dialog only, after confirmation. Selection moves to the first
    /// table, or to -1 when none are left, which makes ShowTable disable the editors.
    /// </summary>
    private void RemoveTable()
    {
        if (list.SelectedItem is not TableRow t) { return; }
        if (!Ui.Confirm(this, "Hapus tabel '" + t.Label + "' dari aplikasi? Komponen yang memakai tabel ini perlu diatur ulang. Data di database tidak dihapus.", "WelreLia"))
        {
            return;
        }
        tables.Remove(t);
        list.SelectedIndex = tables.Count > 0 ? 0 : -1;
    }

    /// <summary>
    /// Selects the new column, scrolls to it, and opens its Label cell (grid column 0) for editing.
    /// </summary>
    private void AddColumn()
    {
        if (list.SelectedItem is not TableRow t) { return; }
        var c = new ColumnRow(t) { IsNew = true, Label = "Kolom baru", Type = "text" };
        t.Columns.Add(c);
        grid.SelectedItem = c;
        grid.ScrollIntoView(c);
        grid.CurrentCell = new DataGridCellInfo(c, grid.Columns[0]);
        grid.BeginEdit();
    }

    private void RemoveColumn()
    {
        if (list.SelectedItem is not TableRow t || grid.SelectedItem is not ColumnRow c) { return; }
        // Pending cell edits are committed first so the grid is not left editing a row that is no
        // longer in the collection.
        grid.CommitEdit(DataGridEditingUnit.Row, true);
        t.Columns.Remove(c);
    }

    /// <summary>
    /// Moves the selected column by delta places, with no wraparound. For example, with three
    /// columns and the last selected, delta +1 gives to = 3, which is at least Count, so nothing
    /// moves, while delta -1 moves it to index 1.
    /// </summary>
    private void MoveColumn(int delta)
    {
        if (list.SelectedItem is not TableRow t || grid.SelectedItem is not ColumnRow c) { return; }
        grid.CommitEdit(DataGridEditingUnit.Row, true);
        var from = t.Columns.IndexOf(c);
        var to = from + delta;
        if (to < 0 || to >= t.Columns.Count) { return; }
        t.Columns.Move(from, to);
        // The column is reselected after the move so repeated clicks keep moving the same column.
        grid.SelectedItem = c;
    }

    private void Save()
    {
        grid.CommitEdit(DataGridEditingUnit.Row, true);
        // Blank labels fall back to the technical name. Blank options, formulas and defaults
        // become null, and other text is trimmed.
        var result = tables.Select(t => new DataTableDef
        {
            Name = t.Name,
            Label = string.IsNullOrWhiteSpace(t.Label) ? t.Name : t.Label.Trim(),
            Columns = t.Columns.Select(c => new ColumnDef
            {
                Name = c.Name,
                Label = string.IsNullOrWhiteSpace(c.Label) ? c.Name : c.Label.Trim(),
                Type = c.Type,
                Required = c.Required,
                Options = string.IsNullOrWhiteSpace(c.Options) ? null : c.Options.Trim(),
                Formula = string.IsNullOrWhiteSpace(c.Formula) ? null : c.Formula.Trim(),
                Default = string.IsNullOrWhiteSpace(c.Default) ? null : c.Default.Trim(),
            }).ToList()
        }).ToList();
        // Validation runs on a throwaway schema holding only the edited tables plus a placeholder
        // name and screen, so app- and screen-related rules do not report an empty app; the real
        // schema is untouched until the dialog succeeds.
        var probe = new AppSchema { Name = "cek", Tables = result, Screens = { new ScreenDef { Id = "cek", Title = "cek" } } };
        // On problems, the first 12 are shown one per line and the dialog stays open with Result
        // untouched.
        var problems = AppValidator.Validate(probe);
        if (problems.Count > 0)
        {
            Ui.Error(this, string.Join("\n", problems.Take(12)), "Periksa tabel");
            return;
        }
        // Result is filled only after validation passes, and only once, because a successful Save
        // closes the dialog.
        Result.AddRange(result);
        DialogResult = true;
    }
}
