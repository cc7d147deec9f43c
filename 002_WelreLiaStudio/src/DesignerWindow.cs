/*
 * Runs the WPF designer for one app: a top toolbar, a status and problem bar, a left panel listing
 * screens and a control toolbox, a property panel on the right, and the design surface in the
 * middle. Every edit changes the schema held by the StudioDocument. The edit first calls Snapshot
 * so the change can be undone, then mutates the schema, then calls AfterChange to mark the
 * document dirty, revalidate it and refresh the undo and redo buttons. Surface and property panel
 * events feed into these same steps. Save, cloud save, run and export then read the document.
 */
using System.ComponentModel;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelreLia.AppData;
using WelreLia.AppModel;
using WelreLia.AppRuntime;
using Microsoft.Win32;
using Key = System.Windows.Input.Key;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;

namespace WelreLia.Studio;

/// <summary>Jendela desain: komponen di kiri, kanvas di tengah, properti di kanan.</summary>
public sealed class DesignerWindow : Window
{
    /// <summary>
    /// The shared document: schema, database settings, folder, file path, dirty flag and undo
    /// history. Every method here reads or changes the app through it.
    /// </summary>
    private readonly StudioDocument doc;
    private readonly WelreLiaApi api;
    /// <summary>
    /// Awaited when a cloud step needs a signed-in account; a false result makes the calling
    /// command stop. It is also passed to the database dialog.
    /// </summary>
    private readonly Func<Task<bool>> login;
    private readonly DesignSurface surface = new();
    private readonly PropertyPanel props;
    private readonly ListBox screens = new() { BorderThickness = new Thickness(0), Background = Brushes.Transparent };
    private readonly TextBlock status = new() { Margin = new Thickness(12, 6, 12, 6), TextTrimming = TextTrimming.CharacterEllipsis };
    private readonly TextBlock problems = new() { Margin = new Thickness(12, 6, 12, 6), Cursor = Cursors.Hand };
    private readonly TextBlock appTitle = new() { FontSize = 15, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(10, 0, 18, 0) };
    private readonly Button undoBtn;
    private readonly Button redoBtn;
    /// <summary>
    /// Id of the screen shown on the canvas; it is empty when none is open, and the Screen property
    /// then yields null.
    /// </summary>
    private string currentScreen = "";
    /// <summary>
    /// Static, so a control copied as JSON stays available to every designer window in the process;
    /// null means nothing has been copied.
    /// </summary>
    private static string? clipboard;

    public DesignerWindow(StudioDocument doc, WelreLiaApi api, Func<Task<bool>> login)
    {
        this.doc = doc;
        this.api = api;
        this.login = login;
        // The window is capped at 1500×920 but stays 40 pixels smaller than the work area on small
        // displays.
        Width = Math.Min(1500, SystemParameters.WorkArea.Width - 40);
        Height = Math.Min(920, SystemParameters.WorkArea.Height - 40);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        // The panel is handed Snapshot as a callback, the same undo hook the surface reaches
        // through BeforeChange.
        props = new PropertyPanel(Snapshot);

        // ── bilah atas ─────────────────────────────────────────────
        var top = new DockPanel { Background = Brushes.White, LastChildFill = false };
        var bar = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(12, 8, 12, 8) };
        bar.Children.Add(Ui.Logo(28));
        bar.Children.Add(appTitle);
        bar.Children.Add(Ui.Btn("Simpan", async (_, _) => await SaveAsync(), hint: "Ctrl+S; simpan sebagai file lain: Ctrl+Shift+S"));
        bar.Children.Add(Ui.Btn("Simpan ke Cloud", async (_, _) => await SaveCloudAsync(), hint: "Simpan ke akun WelreLia agar bisa dibuka di komputer lain"));
        // The undo and redo buttons are kept in fields so UpdateUndo can enable or disable them as
        // the history changes.
        undoBtn = Ui.Btn("↶", (_, _) => Undo(), hint: "Urungkan (Ctrl+Z)");
        redoBtn = Ui.Btn("↷", (_, _) => Redo(), hint: "Ulangi (Ctrl+Y)");
        bar.Children.Add(undoBtn);
        bar.Children.Add(redoBtn);
        bar.Children.Add(Ui.Btn("Tabel Data", (_, _) => EditTables()));
        bar.Children.Add(Ui.Btn("Database", async (_, _) => await EditDatabaseAsync()));
        bar.Children.Add(Ui.Btn("Ekspor", async (_, _) => await ExportAsync(), hint: "Buat folder aplikasi siap pakai (Player + file aplikasi)"));
        DockPanel.SetDock(bar, Dock.Left);
        top.Children.Add(bar);

        var run = Ui.Btn("▶  Jalankan", async (_, _) => await RunAsync(), "BtnPrimary", "Coba aplikasi dengan data sungguhan (F5)");
        run.Margin = new Thickness(0, 8, 12, 8);
        DockPanel.SetDock(run, Dock.Right);
        top.Children.Add(run);

        var topBorder = new Border { Child = top, BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(0, 0, 0, 1) };

        // ── bilah bawah (status/masalah) ───────────────────────────
        var bottom = new DockPanel { Background = Brushes.White };
        DockPanel.SetDock(problems, Dock.Right);
        problems.MouseLeftButtonUp += (_, _) => ShowProblems();
        bottom.Children.Add(problems);
        bottom.Children.Add(status);
        var bottomBorder = new Border { Child = bottom, BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(0, 1, 0, 0) };

        // ── panel kiri: daftar layar + daftar komponen ─────────────
        var left = new StackPanel { Margin = new Thickness(12) };
        var screenHead = new DockPanel { Margin = new Thickness(0, 0, 0, 6) };
        var addBtn = Ui.Btn("+", (_, _) => AddScreen(), hint: "Tambah layar");
        addBtn.Padding = new Thickness(10, 2, 10, 2);
        addBtn.Margin = new Thickness(0);
        DockPanel.SetDock(addBtn, Dock.Right);
        screenHead.Children.Add(addBtn);
        screenHead.Children.Add(Ui.Text("Layar", 14, bold: true));
        left.Children.Add(screenHead);
        // The id != currentScreen test matters because OpenScreen itself sets SelectedItem.
        // Without the test, that programmatic selection would open the same screen again.
        screens.SelectionChanged += (_, _) =>
        {
            if (screens.SelectedItem is ListBoxItem li && li.Tag is string id && id != currentScreen)
            {
                OpenScreen(id);
            }
        };
        screens.ContextMenu = ScreenMenu();
        left.Children.Add(screens);

        left.Children.Add(new Separator { Margin = new Thickness(0, 12, 0, 12) });
        left.Children.Add(Ui.Text("Komponen", 14, true, null, 2));
        left.Children.Add(Ui.Text("Tarik ke kanvas, atau klik dua kali.", 11, false, Ui.Res("Muted"), 8));
        // Only specs whose Group matches an entry in ControlCatalog.Groups get a tile, listed
        // under that group's upper-case heading.
        foreach (var group in ControlCatalog.Groups)
        {
            left.Children.Add(Ui.Text(group.ToUpperInvariant(), 10, true, Ui.Res("Muted"), 4));
            var wrap = new WrapPanel { Margin = new Thickness(0, 0, 0, 8) };
            foreach (var spec in ControlCatalog.All.Where(s => s.Group == group))
            {
                wrap.Children.Add(ToolboxTile(spec));
            }

            left.Children.Add(wrap);
        }

        var leftScroll = new ScrollViewer { Content = left, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Width = 250, Background = Brushes.White };
        var leftBorder = new Border { Child = leftScroll, BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(0, 0, 1, 0) };

        // ── panel kanan: properti ──────────────────────────────────
        var rightBorder = new Border { Width = 320, Background = Brushes.White, BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(1, 0, 0, 0) };
        rightBorder.Child = new ScrollViewer { Content = props, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };

        // ── kanvas di tengah ───────────────────────────────────────
        var canvasShadow = new Border
        {
            Child = surface,
            Margin = new Thickness(32),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            BorderBrush = Ui.Res("Line"),
            BorderThickness = new Thickness(1),
            Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 18, ShadowDepth = 2, Opacity = 0.12 }
        };
        var scroller = new ScrollViewer
        {
            Content = canvasShadow,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Background = new SolidColorBrush(Color.FromRgb(233, 236, 241))
        };

        // ── susun jendela ──────────────────────────────────────────
        var root = new DockPanel();
        DockPanel.SetDock(topBorder, Dock.Top);
        DockPanel.SetDock(bottomBorder, Dock.Bottom);
        DockPanel.SetDock(leftBorder, Dock.Left);
        DockPanel.SetDock(rightBorder, Dock.Right);
        root.Children.Add(topBorder);
        root.Children.Add(bottomBorder);
        root.Children.Add(leftBorder);
        root.Children.Add(rightBorder);
        root.Children.Add(scroller);
        Content = root;

        // Surface edits follow the same order as the window's own edits: undo snapshot before the
        // change, AfterChange after it.
        surface.BeforeChange += Snapshot;
        surface.Changed += AfterChange;
        surface.SelectionChanged += ShowProperties;
        // A property edit on one control only refreshes that control on the canvas, not the whole
        // screen.
        props.ControlChanged += c =>
        {
            surface.Refresh(c);
            AfterChange();
        };
        // Screen-level edits can change the title and icon, so the list and canvas are redrawn
        // through ReloadScreen.
        props.ScreenChanged += () =>
        {
            ReloadScreen();
            AfterChange();
        };
        props.Command += OnCommand;
        PreviewKeyDown += OnKey;
        Closing += OnClosing;
        // Opens the configured start screen when it exists, otherwise the first screen, otherwise
        // nothing.
        ReloadAll(doc.App.Screen(doc.App.StartScreen)?.Id ?? doc.App.Screens.FirstOrDefault()?.Id);
        SetStatus("Database: " + doc.Db.Describe());
    }

    private AppSchema App => doc.App;

    /// <summary>
    /// Null when currentScreen names no screen, for example while it is empty or after undo removed
    /// that screen.
    /// </summary>
    private ScreenDef? Screen => App.Screen(currentScreen);

    private FrameworkElement ToolboxTile(ControlSpec spec)
    {
        var content = new StackPanel { Orientation = Orientation.Horizontal };
        content.Children.Add(Ui.Icon(PropertyPanel.ToolboxIcon(spec.Type), Ui.Res("Brand"), 15));
        content.Children.Add(new TextBlock { Text = spec.Label, Margin = new Thickness(6, 0, 0, 0), FontSize = 12, VerticalAlignment = VerticalAlignment.Center });
        var tile = new Border
        {
            Child = content,
            Padding = new Thickness(8, 6, 8, 6),
            Margin = new Thickness(0, 0, 6, 6),
            CornerRadius = new CornerRadius(8),
            BorderBrush = Ui.Res("Line"),
            BorderThickness = new Thickness(1),
            Background = Brushes.White,
            Cursor = Cursors.Hand,
            ToolTip = spec.Description,
            Width = 109
        };
        // Point where the left button went down on the tile; null means no drag is pending. The
        // three mouse handlers below share it.
        Point? downAt = null;
        tile.MouseLeftButtonDown += (_, e) =>
        {
            // A double click places the control at the surface's next free spot. Clearing downAt
            // stops the second press from also starting a drag.
            if (e.ClickCount == 2)
            {
                downAt = null;
                if (Screen == null)
                {
                    return;
                }

                var spot = surface.NextFreeSpot();
                surface.Add(ControlCatalog.Create(spec.Type, spot.X, spot.Y));
            }
            else
            {
                downAt = e.GetPosition(tile);
            }
        };
        tile.MouseMove += (_, e) =>
        {
            if (downAt is not { } start || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var pos = e.GetPosition(tile);
            // A 4-pixel threshold separates click from drag: pressing at (10,10) and moving to
            // (13,12) does nothing, while moving to (14,10) starts the drag.
            if (Math.Abs(pos.X - start.X) < 4 && Math.Abs(pos.Y - start.Y) < 4)
            {
                return;
            }

            // Cleared before the drag begins so one press starts only one drag.
            downAt = null;
            // The drop target reads the same format name, carrying the control type string.
            DragDrop.DoDragDrop(tile, new DataObject(DesignSurface.DragFormat, spec.Type), DragDropEffects.Copy);
        };
        tile.MouseLeftButtonUp += (_, _) => downAt = null;
        tile.MouseEnter += (_, _) => tile.BorderBrush = Ui.Res("Brand");
        tile.MouseLeave += (_, _) => tile.BorderBrush = Ui.Res("Line");
        return tile;
    }

    // ---------------------------------------------- tampilan & pindah

    private void ReloadAll(string? screenId)
    {
        // " •" in both titles marks unsaved changes.
        appTitle.Text = App.Name + (doc.Dirty ? " •" : "");
        Title = doc.DisplayName + (doc.Dirty ? " •" : "") + " — WelreLia Studio";

        // The list is rebuilt from App.Screens. Each item's Tag holds the screen Id, which the
        // selection handler and OpenScreen use to match items.
        screens.Items.Clear();
        foreach (var sc in App.Screens)
        {
            var content = new StackPanel { Orientation = Orientation.Horizontal };
            content.Children.Add(Ui.Icon(sc.Icon, Ui.Res("Muted"), 15));
            content.Children.Add(new TextBlock { Text = sc.Title, Margin = new Thickness(8, 0, 0, 0) });
            screens.Items.Add(new ListBoxItem { Content = content, Tag = sc.Id, Padding = new Thickness(6) });
        }

        // Cleared so no stale Id survives when the requested screen no longer exists, for example
        // after undo or deletion.
        currentScreen = "";
        // Falls back to the first screen when screenId is null or unknown.
        OpenScreen(App.Screen(screenId)?.Id ?? App.Screens.FirstOrDefault()?.Id);
        UpdateProblems();
    }

    private void OpenScreen(string? id, string? keepSelection = null)
    {
        // A null or unknown id leaves the canvas and currentScreen as they were.
        var screen = App.Screen(id);
        if (screen == null)
        {
            return;
        }

        // currentScreen must be set before SelectedItem below, because setting SelectedItem raises
        // SelectionChanged and the handler checks against currentScreen.
        currentScreen = screen.Id;
        screens.SelectedItem = screens.Items.OfType<ListBoxItem>().FirstOrDefault(i => (string?)i.Tag == screen.Id);
        // keepSelection is a control Id that the surface is asked to select again after loading.
        surface.Load(App, screen, keepSelection);
    }

    // Menggambar ulang daftar layar & kanvas, mempertahankan layar serta pilihan aktif.
    private void ReloadScreen()
    {
        // The selection and screen are captured before the list items are touched.
        var selectedId = surface.Selected?.Id;
        var screenId = currentScreen;
        foreach (var li in screens.Items.OfType<ListBoxItem>())
        {
            var sc = App.Screen((string?)li.Tag);
            // Only items shaped as ReloadAll builds them, an icon plus a TextBlock, are updated in
            // place; anything else is left alone.
            if (sc != null && li.Content is StackPanel sp && sp.Children.Count == 2)
            {
                sp.Children[0] = Ui.Icon(sc.Icon, Ui.Res("Muted"), 15);
                ((TextBlock)sp.Children[1]).Text = sc.Title;
            }
        }

        var screen = App.Screen(screenId);
        if (screen != null)
        {
            // ReloadScreen follows an edit typed into the property panel, so the panel is not
            // rebuilt by the reload: that would throw away the box under the user's cursor.
            surface.SelectionChanged -= ShowProperties;
            surface.Load(App, screen, selectedId);
            surface.SelectionChanged += ShowProperties;
        }

        // Only the in-window app title is refreshed here; the ScreenChanged handler calls
        // AfterChange right after, and that sets the window Title.
        appTitle.Text = App.Name + (doc.Dirty ? " •" : "");
    }

    private ContextMenu ScreenMenu()
    {
        var menu = new ContextMenu();
        // Local helper that turns each header and action pair into a menu item on this context
        // menu.
        void Add(string header, Action a)
        {
            var mi = new MenuItem { Header = header };
            mi.Click += (_, _) => a();
            menu.Items.Add(mi);
        }

        Add("Ganti nama…", RenameScreen);
        Add("Duplikat", DuplicateScreen);
        Add("Naikkan", () => MoveScreen(-1));
        Add("Turunkan", () => MoveScreen(1));
        Add("Hapus", DeleteScreen);
        return menu;
    }

    private void AddScreen()
    {
        // The suggested title counts existing screens, e.g. with 3 screens it offers "Layar 4"; a
        // null result means the prompt was cancelled.
        var title = Prompt.Ask(this, "Layar baru", "Judul layar", "Layar " + (App.Screens.Count + 1));
        if (title == null)
        {
            return;
        }

        // Snapshot comes before any change so undo returns to the list without the new screen.
        Snapshot();
        // A new screen gets its Id from Names.From, given the title, the existing screen Ids and
        // "layar", and starts with the "form" icon.
        var screen = new ScreenDef { Id = Names.From(title, App.Screens.Select(x => x.Id), "layar"), Title = title, Icon = "form" };
        // Each new screen starts with one heading control at (24,16), 520×44 in size, showing the
        // title.
        screen.Controls.Add(AppTemplates.Ctl("heading", 24, 16, 520, 44, ("text", title)));
        App.Screens.Add(screen);
        ReloadAll(screen.Id);
        AfterChange();
    }

    private void RenameScreen()
    {
        if (Screen == null)
        {
            return;
        }

        var title = Prompt.Ask(this, "Ganti nama layar", "Judul layar", Screen.Title);
        if (title == null)
        {
            return;
        }

        Snapshot();
        Screen.Title = title;
        ReloadAll(Screen.Id);
        AfterChange();
    }

    private void DuplicateScreen()
    {
        if (Screen == null)
        {
            return;
        }

        Snapshot();
        // A JSON round trip with the app's serializer options builds a separate ScreenDef from the
        // serialized data, so the copy's controls are new objects.
        var copy = JsonSerializer.Deserialize<ScreenDef>(JsonSerializer.Serialize(Screen, AppJson.Options), AppJson.Options)!;
        copy.Id = Names.From(Screen.Id + "_salinan", App.Screens.Select(x => x.Id), "layar");
        copy.Title = Screen.Title + " (salinan)";
        // Each copied control gets a fresh Id from ControlDef.NewId, so the copy holds none of the
        // original controls' Ids.
        foreach (var c in copy.Controls)
        {
            c.Id = ControlDef.NewId();
        }

        // The copy is placed directly after the screen it was made from.
        App.Screens.Insert(App.Screens.IndexOf(Screen) + 1, copy);
        ReloadAll(copy.Id);
        AfterChange();
    }

    private void MoveScreen(int delta)
    {
        var screen = Screen;
        if (screen == null)
        {
            return;
        }

        var at = App.Screens.IndexOf(screen);
        var to = at + delta;
        // With 3 screens, moving the first up gives -1 and moving the last down gives 3. Both
        // return before Snapshot, so no empty undo step is recorded.
        if (to < 0 || to >= App.Screens.Count)
        {
            return;
        }

        Snapshot();
        App.Screens.RemoveAt(at);
        App.Screens.Insert(to, screen);
        ReloadAll(screen.Id);
        AfterChange();
    }

    private void DeleteScreen()
    {
        var screen = Screen;
        if (screen == null)
        {
            return;
        }

        // The last screen cannot be deleted, and this is checked before the user is asked to
        // confirm.
        if (App.Screens.Count == 1)
        {
            Ui.Error(this, "Aplikasi butuh minimal satu layar.");
            return;
        }

        if (!Ui.Confirm(this, "Hapus layar '" + screen.Title + "' beserta semua komponennya?"))
        {
            return;
        }

        Snapshot();
        App.Screens.Remove(screen);
        // A start screen that no longer exists is cleared to null.
        if (App.StartScreen == screen.Id)
        {
            App.StartScreen = null;
        }

        // The count check above guarantees at least one screen remains, so index 0 exists.
        ReloadAll(App.Screens[0].Id);
        AfterChange();
    }

    private void ShowProperties()
    {
        // With no screen open the property panel is emptied.
        if (Screen == null)
        {
            props.Children.Clear();
            return;
        }

        var selected = surface.Selected;
        // A selected control shows its own properties; with nothing selected, the screen's
        // properties are shown.
        if (selected != null)
        {
            props.ShowControl(App, Screen, selected);
        }
        else
        {
            props.ShowScreen(App, Screen);
        }
    }

    // Perintah cepat lewat tombol pintas (Ctrl+D, Delete) atau panel properti.
    private void OnCommand(string cmd)
    {
        // Every command acts on the selected control of the open screen; without both it does
        // nothing.
        if (Screen == null || surface.Selected is not { } selected)
        {
            return;
        }

        switch (cmd)
        {
            case "delete":
                Snapshot();
                Screen.Controls.Remove(selected);
                // Reloaded without a selection because the selected control is gone.
                surface.Load(App, Screen);
                break;
            case "duplicate":
                // Duplicate goes through Paste with a 16-pixel offset and returns before
                // AfterChange here. The copy is added by surface.Add, the same call the toolbox
                // uses.
                Paste(JsonSerializer.Serialize(selected, AppJson.Options), 16);
                return;
            case "front":
                Snapshot();
                // "front" moves the control to the end of the screen's Controls list and "back" to
                // the start; both reload with the control still selected.
                Screen.Controls.Remove(selected);
                Screen.Controls.Add(selected);
                surface.Load(App, Screen, selected.Id);
                break;
            case "back":
                Snapshot();
                Screen.Controls.Remove(selected);
                Screen.Controls.Insert(0, selected);
                surface.Load(App, Screen, selected.Id);
                break;
        }

        AfterChange();
    }

    // Menempel salinan komponen (dengan Id baru) ke layar aktif.
    private void Paste(string json, double offset)
    {
        if (Screen == null)
        {
            return;
        }

        // The JSON may come from the static clipboard. A null result, or a type that
        // ControlCatalog does not know, is dropped without a message.
        var copy = JsonSerializer.Deserialize<ControlDef>(json, AppJson.Options);
        if (copy == null || ControlCatalog.Get(copy.Type) == null)
        {
            return;
        }

        // The copy gets a new Id and is shifted: a control at (100,40) pasted with offset 16 lands
        // at (116,56). Pasting the same clipboard again lands on the same spot, since the stored
        // JSON does not change.
        copy.Id = ControlDef.NewId();
        copy.X += offset;
        copy.Y += offset;
        surface.Add(copy);
    }

    // Menyimpan keadaan sebelum diubah, agar bisa diurungkan.
    private void Snapshot()
    {
        doc.Snapshot();
        UpdateUndo();
    }

    private void AfterChange()
    {
        // Any change marks the document dirty and puts the " •" marker in both titles.
        doc.Dirty = true;
        appTitle.Text = App.Name + " •";
        Title = doc.DisplayName + " • — WelreLia Studio";
        UpdateProblems();
        UpdateUndo();
    }

    private void UpdateUndo()
    {
        undoBtn.IsEnabled = doc.CanUndo;
        redoBtn.IsEnabled = doc.CanRedo;
    }
    /// <summary>
    /// The open screen is kept across undo; ReloadAll falls back to the first screen if the
    /// restored state lacks it.
    /// </summary>
    private void Undo()
    {
        var keep = currentScreen;
        // The screen is reloaded only when doc.Undo reports that a step was undone.
        if (doc.Undo())
        {
            ReloadAll(keep);
            UpdateUndo();
        }
    }
    private void Redo()
    {
        var keep = currentScreen;
        // Redo keeps the open screen the same way undo does.
        if (doc.Redo())
        {
            ReloadAll(keep);
            UpdateUndo();
        }
    }
    /// <summary>
    /// Returns the list so callers can reuse the validation just run instead of validating twice.
    /// </summary>
    private List<string> UpdateProblems()
    {
        var problemList = AppValidator.Validate(App);
        problems.Text = problemList.Count == 0 ? "✓ Tidak ada masalah" : $"⚠ {problemList.Count} hal perlu diperbaiki (klik)";
        // Green when nothing is wrong, the Danger brush otherwise.
        problems.Foreground = problemList.Count == 0 ? new SolidColorBrush(Color.FromRgb(22, 163, 74)) : Ui.Res("Danger");
        return problemList;
    }

    private void ShowProblems()
    {
        var problemList = UpdateProblems();
        if (problemList.Count == 0)
        {
            MessageBox.Show(this, "Aplikasi siap dijalankan.", "Periksa aplikasi");
            return;
        }

        // At most 20 problems are listed: with 23 the dialog shows 20 lines and then "…dan 3
        // lainnya".
        Ui.Error(this, string.Join("\n", problemList.Take(20).Select(e => "• " + e)) + (problemList.Count > 20 ? $"\n…dan {problemList.Count - 20} lainnya" : ""), "Perlu diperbaiki");
    }

    private void SetStatus(string text, bool error = false)
    {
        status.Text = text;
        status.Foreground = error ? Ui.Res("Danger") : Ui.Res("Muted");
    }

    // ---------------------------------------------- pintasan

    private async void OnKey(object sender, KeyEventArgs e)
    {
        var ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        // When a text box, password box or combo box has focus, only Ctrl+S and F5 act; every
        // other key is left to that field.
        var typing = Keyboard.FocusedElement is TextBox or PasswordBox or ComboBox;
        if (ctrl && e.Key == Key.S)
        {
            e.Handled = true;
            // Ctrl+Shift+S is Save As.
            await SaveAsync((Keyboard.Modifiers & ModifierKeys.Shift) != 0);
            return;
        }

        if (e.Key == Key.F5)
        {
            e.Handled = true;
            await RunAsync();
            return;
        }

        if (typing)
        {
            return;
        }

        if (ctrl && e.Key == Key.Z)
        {
            e.Handled = true;
            Undo();
            return;
        }

        if (ctrl && e.Key == Key.Y)
        {
            e.Handled = true;
            Redo();
            return;
        }

        // Pasting needs no selection, so a control copied on one screen can be pasted on another.
        if (ctrl && e.Key == Key.V && clipboard != null)
        {
            e.Handled = true;
            Paste(clipboard, 16);
            return;
        }

        // The keys from here on all need a selected control.
        if (surface.Selected is not { } selected)
        {
            return;
        }

        // Arrow keys move the control 1 pixel, or 8 with Shift held.
        var step = (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? 8.0 : 1.0;
        switch (e.Key)
        {
            case Key.Delete:
                e.Handled = true;
                OnCommand("delete");
                break;
            case Key.D:
                if (ctrl) { e.Handled = true; OnCommand("duplicate"); }
                break;
            case Key.C:
                // Copy stores the control's JSON at that moment, so later edits to the control do
                // not change what gets pasted.
                if (ctrl) { e.Handled = true; clipboard = JsonSerializer.Serialize(selected, AppJson.Options); SetStatus("Komponen disalin."); }
                break;
            case Key.Left:
                e.Handled = true;
                surface.Nudge(-step, 0);
                break;
            case Key.Right:
                e.Handled = true;
                surface.Nudge(step, 0);
                break;
            case Key.Up:
                e.Handled = true;
                surface.Nudge(0, -step);
                break;
            case Key.Down:
                e.Handled = true;
                surface.Nudge(0, step);
                break;
            case Key.Escape:
                e.Handled = true;
                // Escape clears the canvas selection, which makes the property panel show the
                // screen.
                surface.Select(null);
                break;
        }
    }

    private async Task<bool> EditDatabaseAsync(string? intro = null)
    {
        // The dialog receives the app, current database settings, project folder, API client,
        // login callback and an optional intro message.
        var dlg = new DbSettingsWindow(App, doc.Db, doc.Folder, api, login, intro) { Owner = this };
        if (!dlg.ShowDialog().GetValueOrDefault())
        {
            return false;
        }

        // The settings are stored only when the dialog returns true; cancelling leaves the
        // database unchanged and returns false.
        doc.SaveDb(dlg.Settings);
        SetStatus("Database: " + doc.Db.Describe());
        await Task.CompletedTask;
        return true;
    }

    private async Task<bool> SaveAsync(bool saveAs = false)
    {
        try
        {
            // The first save, or a save-as, asks for a path; the suggested file name is the
            // project folder name plus .welrelia.
            if (doc.FilePath == null || saveAs)
            {
                // The save dialog opens in the project folder and suggests the folder name plus
                // ".welrelia" as the file name.
                var dlg = new SaveFileDialog
                {
                    Filter = "Aplikasi WelreLia (*.welrelia)|*.welrelia",
                    FileName = Path.GetFileName(doc.Folder) + ".welrelia",
                    InitialDirectory = doc.Folder
                };
                if (dlg.ShowDialog(this) != true)
                {
                    return false;
                }

                doc.Save(dlg.FileName);
            }
            else
            {
                doc.Save(doc.FilePath!);
            }

            // The saved path is added to the recent-files list in the local config after the file
            // is written.
            var cfg = LocalStore.LoadConfig();
            LocalStore.AddRecent(cfg, doc.FilePath);
            // With cloud sync on and a signed-in account, the app is also uploaded. An
            // ApiException here reaches the catch after the local file has already been written.
            if (doc.SyncCloud && api.IsLoggedIn)
            {
                await api.SaveAppAsync(App.Id, App.Name, AppJson.Serialize(App));
            }
            Title = doc.DisplayName + " — WelreLia Studio";
            appTitle.Text = App.Name;
            SetStatus("Tersimpan: " + doc.FilePath + (doc.SyncCloud && api.IsLoggedIn ? " dan WelreLia Cloud" : ""));
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ApiException)
        {
            Ui.Error(this, "Gagal menyimpan: " + ex.Message);
            return false;
        }
    }

    private async Task SaveCloudAsync()
    {
        // The login prompt appears only when there is no session, and a failed or cancelled login
        // ends the command.
        if (!api.IsLoggedIn && !await login())
        {
            return;
        }

        try
        {
            await api.SaveAppAsync(App.Id, App.Name, AppJson.Serialize(App));
            // SyncCloud stays on, so later ordinary saves also upload through SaveAsync.
            doc.SyncCloud = true;
            if (doc.FilePath != null)
            {
                doc.Save(doc.FilePath);
            }
            else
            {
                // With no local file to write, the dirty flag is cleared directly after the
                // upload.
                doc.Dirty = false;
            }
            Title = doc.DisplayName + " — WelreLia Studio";
            appTitle.Text = App.Name;
            SetStatus("Tersimpan di WelreLia Cloud. Bisa dibuka dari Studio di komputer lain.");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ApiException)
        {
            // The cloud copy may be saved already when the local file cannot be written.
            Ui.Error(this, ex is ApiException ? ex.Message : "Gagal menyimpan: " + ex.Message);
        }
    }

    private async Task RunAsync()
    {
        // Running is refused while validation reports problems, and the list is shown instead.
        if (UpdateProblems().Count > 0)
        {
            ShowProblems();
            return;
        }

        // Postgres and MySQL need a password. When it is empty, the database dialog opens with an
        // explanation, and cancelling it stops the run.
        var needsPassword = doc.Db.Kind is DbKinds.Postgres or DbKinds.MySql;
        if ((needsPassword && string.IsNullOrEmpty(doc.Db.Password)) && !await EditDatabaseAsync("Isi password database untuk menjalankan aplikasi."))
        {
            return;
        }

        // A cloud database needs a signed-in account before the store is created.
        if ((doc.Db.Kind == DbKinds.Cloud && !api.IsLoggedIn) && !await login())
        {
            return;
        }

        SetStatus("Menyiapkan database…");
        // The window is disabled during setup; finally re-enables it whether setup succeeds or
        // throws.
        IsEnabled = false;
        try
        {
            // The test run works on a clone, so edits made in the designer afterwards do not reach
            // the running window.
            var snapshot = App.Clone();
            IDataStore store = DataStoreFactory.Create(snapshot, doc.Db, doc.Folder, api);
            var notes = await store.EnsureSchemaAsync(snapshot);
            // Notes from preparing the schema replace the normal "Berjalan" status when there are
            // any.
            SetStatus(notes.Count == 0 ? "Berjalan · " + store.Description : string.Join(" ", notes));
            var w = new AppWindow(snapshot, store, doc.Folder, " — Uji coba (WelreLia Studio)") { Owner = this };
            w.Show();
        }
        catch (DataStoreException ex)
        {
            SetStatus(ex.Message, error: true);
            if (Ui.Confirm(this, ex.Message + "\n\nBuka pengaturan database?"))
            {
                await EditDatabaseAsync();
            }
        }
        finally
        {
            IsEnabled = true;
        }
    }

    private async Task ExportAsync()
    {
        if (UpdateProblems().Count > 0)
        {
            ShowProblems();
            return;
        }

        var dlg = new OpenFolderDialog { Title = "Pilih folder tujuan ekspor (sebaiknya folder kosong)" };
        if (dlg.ShowDialog(this) != true)
        {
            return;
        }

        // The question about including current data is asked only for SQLite; for every other kind
        // seed is false.
        var seed = doc.Db.Kind == DbKinds.Sqlite && Ui.Confirm(this, "Sertakan data SQLite yang ada sekarang (produk, transaksi, dll.)?\n\nPilih \"No\" untuk aplikasi kosong (mis. dibagikan ke toko lain).", "Ekspor");
        try
        {
            // The text returned by the export is shown to the user in the dialog below.
            var report = ExportService.Export(App, doc.Db, doc.Folder, dlg.FolderName, seed);
            SetStatus("Ekspor selesai: " + dlg.FolderName);
            MessageBox.Show(this, report, "Ekspor selesai", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Ui.Error(this, "Ekspor gagal: " + ex.Message);
        }

        await Task.CompletedTask;
    }

    private void EditTables()
    {
        // The tables dialog works on the app and returns a replacement table list.
        var dlg = new TablesWindow(App) { Owner = this };
        if (dlg.ShowDialog() != true)
        {
            return;
        }

        Snapshot();
        // The table list is replaced as a whole, after the undo snapshot.
        App.Tables = dlg.Result;
        // The current screen is reloaded so the canvas reflects the changed tables.
        ReloadAll(currentScreen);
        AfterChange();
        SetStatus("Tabel diperbarui. Klik Jalankan atau Database → Siapkan tabel untuk membuat kolom baru di database.");
    }

    private async void OnClosing(object? sender, CancelEventArgs e)
    {
        // A document without unsaved changes closes without asking.
        if (!doc.Dirty)
        {
            return;
        }

        var result = MessageBox.Show(this, "Simpan perubahan di '" + App.Name + "'?", "WelreLia Studio", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        if (result == MessageBoxResult.Cancel)
        {
            // Cancel keeps the window open; No lets it close and discards the changes.
            e.Cancel = true;
        }
        else if (result == MessageBoxResult.Yes)
        {
            // Closing cannot wait for the async save, so the close is always cancelled first; a
            // second Close() runs only after a successful save, once this Closing event has
            // ended, and clearing Dirty lets that second pass return at once.
            e.Cancel = true;
            // If the save fails or its file dialog is cancelled, the window simply stays open with
            // the changes kept.
            if (await SaveAsync())
            {
                doc.Dirty = false;
                _ = Dispatcher.InvokeAsync(Close);
            }
        }
    }
}
