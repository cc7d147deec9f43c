/*
 * Checks a whole app definition and returns every problem found as a user-facing message; an empty
 * list means it passed. The checks run in three parts: app-level limits, then each table with its
 * columns and formulas, then each screen with its controls. Duplicate names are detected
 * case-insensitively with per-scope hash sets. Each control is checked against the props its
 * catalog spec declares. Column references are resolved against a table picked per prop, falling
 * back to the screen's table. A final group of rules per control type covers settings that must
 * appear together, such as a save button needing a table.
 */
using System.Collections.Generic;
using System.Linq;

namespace WelreLia.AppModel;

/// <summary>
/// Checks an app definition the way the designer and interpreter need it to:
/// valid technical names, no duplicates, columns that props/formulas actually
/// reference, screen and control sizes within bounds. Returns Indonesian,
/// non-technical messages because they're shown to the app's creator.
/// </summary>
public static class AppValidator
{
    /// <summary>
    /// Upper limits on tables, columns per table, screens, controls per screen, and any screen
    /// dimension or control coordinate, in pixels.
    /// </summary>
    public const int MaxTables = 30;
    public const int MaxColumns = 60;
    public const int MaxScreens = 40;
    public const int MaxControls = 300;
    public const double MaxCanvas = 4000;

    public static List<string> Validate(AppSchema app)
    {
        // Errors accumulate instead of stopping at the first, so one call reports everything at
        // once.
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(app.Name))
            errors.Add("Nama aplikasi wajib diisi.");
        if (app.Tables.Count > MaxTables) errors.Add($"Maksimal {MaxTables} tabel.");
        if (app.Screens.Count == 0) errors.Add("Aplikasi butuh minimal 1 layar.");
        if (app.Screens.Count > MaxScreens) errors.Add($"Maksimal {MaxScreens} layar.");

        // Tables and their columns.
        var tableNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var t in app.Tables)
        {
            string tLabel = Label(t.Label, t.Name);
            if (!Names.IsValid(t.Name))
                errors.Add($"Nama teknis tabel '{tLabel}' tidak valid (huruf kecil, angka, garis bawah; diawali huruf).");
            // `HashSet.Add` returns false on a repeat, so the second of two names differing only
            // in case is reported.
            if (!tableNames.Add(t.Name))
                errors.Add($"Ada dua tabel bernama '{t.Name}'.");
            if (t.Columns.Count == 0) errors.Add($"Tabel '{tLabel}' belum punya kolom.");
            if (t.Columns.Count > MaxColumns) errors.Add($"Tabel '{tLabel}' maksimal {MaxColumns} kolom.");

            // Column names only need to be unique within their own table.
            var cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var c in t.Columns)
            {
                string cLabel = Label(c.Label, c.Name);
                if (!Names.IsValid(c.Name))
                    errors.Add($"Nama teknis kolom '{cLabel}' di tabel '{tLabel}' tidak valid.");
                if (!cols.Add(c.Name)) errors.Add($"Tabel '{tLabel}' punya dua kolom bernama '{c.Name}'.");
                if (!ColumnTypes.IsValid(c.Type)) errors.Add($"Tipe kolom '{cLabel}' tidak dikenal.");
            }

            // Formulas are checked after all columns are listed, so a formula may refer to a
            // column declared after it.
            foreach (var c in t.Columns.Where(c => !string.IsNullOrWhiteSpace(c.Formula)))
            {
                if (!ColumnTypes.IsNumeric(c.Type)) errors.Add($"Kolom berumus '{Label(c.Label, c.Name)}' harus bertipe angka/uang.");
                // `Formula.Check` returns null when the formula is acceptable, otherwise a message
                // that is appended as is.
                string? fe = Formula.Check(c.Formula);
                if (fe != null) errors.Add($"Rumus kolom '{Label(c.Label, c.Name)}': {fe}");
                // Each identifier must be a numeric column in the same table. For `stok *
                // harga_beli`, both `stok` and `harga_beli` must exist in `barang` and count as
                // numeric.
                foreach (var id in Formula.Identifiers(c.Formula))
                {
                    var other = t.Column(id);
                    if (other == null || !ColumnTypes.IsNumeric(other.Type))
                        errors.Add($"Rumus kolom '{Label(c.Label, c.Name)}' memakai '{id}' yang bukan kolom angka di tabel '{tLabel}'.");
                }
            }
        }

        // Screens and controls.
        var screenIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var s in app.Screens)
        {
            string sLabel = Label(s.Title, s.Id);
            if (!Names.IsValid(s.Id)) errors.Add($"Id layar '{sLabel}' tidak valid.");
            if (!screenIds.Add(s.Id)) errors.Add($"Ada dua layar dengan id '{s.Id}'.");
            if (s.Controls.Count > MaxControls) errors.Add($"Layar '{sLabel}' maksimal {MaxControls} komponen.");
            // Screen width must be 320–4000 and height 240–4000 pixels.
            if (s.Width < 320 || s.Width > MaxCanvas || s.Height < 240 || s.Height > MaxCanvas)
                errors.Add($"Ukuran layar '{sLabel}' harus 320–{MaxCanvas} piksel.");

            // A screen without a table gives null here. That null is only an error when a table
            // name was actually given, but later control checks rely on it.
            var screenTable = app.Table(s.Table);
            if (!string.IsNullOrEmpty(s.Table) && screenTable == null)
                errors.Add($"Layar '{sLabel}' memakai tabel '{s.Table}' yang tidak ada.");

            foreach (var c in s.Controls)
            {
                var spec = ControlCatalog.Get(c.Type);
                // An unknown control type skips every other check for that control, since there is
                // no spec to check against.
                if (spec == null) { errors.Add($"Komponen '{c.Type}' di layar '{sLabel}' tidak dikenal."); continue; }
                string where = spec.Label + " di layar '" + sLabel + "'";

                // A control needs at least 8×8 pixels and its top-left corner inside 0–4000 on
                // both axes.
                if (c.W < 8 || c.H < 8 || c.X < 0 || c.Y < 0 || c.X > MaxCanvas || c.Y > MaxCanvas)
                    errors.Add($"Posisi/ukuran {where} tidak valid.");

                foreach (var p in spec.Props)
                {
                    var v = c.P(p.Key);
                    // Empty props are not checked here, so a missing required value is caught only
                    // by the type-specific rules below.
                    if (string.IsNullOrWhiteSpace(v)) continue;
                    // When the spec ties this prop to another prop naming a table, columns resolve
                    // in that table. If that table is unnamed or not found, they fall back to the
                    // screen's table.
                    var refTable = p.TableKey != null ? app.Table(c.P(p.TableKey)) ?? screenTable : screenTable;
                    switch (p.Kind)
                    {
                        // The `when` guards mean a case only fires on a failed lookup; valid
                        // values fall through without adding anything.
                        case PropKind.Table when app.Table(v) == null:
                            errors.Add($"{where}: tabel '{v}' tidak ada."); break;
                        case PropKind.Screen when app.Screen(v) == null:
                            errors.Add($"{where}: layar tujuan '{v}' tidak ada."); break;
                        case PropKind.Column when refTable?.Column(v) == null:
                            errors.Add($"{where}: kolom '{v}' tidak ada di tabel {(refTable == null ? "(belum dipilih)" : "'" + refTable.Name + "'")}."); break;
                        // Every item of a comma list is checked separately, so one prop can add
                        // several errors.
                        case PropKind.Columns:
                            foreach (var id in Names.SplitList(v))
                                if (refTable?.Column(id) == null) errors.Add($"{where}: kolom '{id}' tidak ada.");
                            break;
                    }
                }

                // Input controls bound to a column need a table on the screen, whichever table
                // resolved their props above.
                if (ControlCatalog.IsInput(c.Type) && c.Has("column") && screenTable == null)
                    errors.Add($"{where} terhubung ke kolom, tapi layar belum memilih tabel.");
                if (c.Type == "button" && c.P("action") == "navigate" && !c.Has("target"))
                    errors.Add($"{where}: pilih layar tujuan.");
                // The `or` pattern belongs to the `is`, so this fires for a button whose action is
                // save or delete when the screen has no table.
                if (c.Type == "button" && c.P("action") is "save" or "delete" && screenTable == null)
                    errors.Add($"{where}: aksi Simpan/Hapus butuh tabel pada layar.");
                // Every aggregate except "count" needs a column to work on.
                if (c.Type == "stat" && c.P("aggregate") != "count" && !c.Has("column"))
                    errors.Add($"{where}: pilih kolom yang dihitung.");
                // Any period other than "all" filters by date, so stats and grids then need a date
                // column.
                if ((c.Type == "stat" || c.Type == "grid") && c.P("period") != "all" && !c.Has("dateColumn"))
                    errors.Add($"{where}: pilih kolom tanggal untuk periode.");
            }
        }

        // The start screen is optional and is checked only when set.
        if (!string.IsNullOrEmpty(app.StartScreen) && app.Screen(app.StartScreen) == null)
            errors.Add("Layar awal tidak ditemukan.");
        return errors;
    }

    /// <summary>
    /// Messages prefer the human label and fall back to the technical name when the label is blank.
    /// </summary>
    static string Label(string label, string name) => string.IsNullOrWhiteSpace(label) ? name : label;
}
