/*
 * Edits one screen's control definitions on a WPF canvas. Load builds one DesignItem per
 * ControlDef, keyed by Id; each item shows a live preview under a transparent overlay and resize
 * grips. Drags on an item write X, Y, W and H straight back to its ControlDef and re-place it, and
 * palette drops create, auto-bind and add a new definition. Add, Nudge and drags raise
 * BeforeChange before mutating and Changed afterwards, so listeners can take undo checkpoints. The
 * selection is held in Selected and announced through SelectionChanged.
 */
using WelreLia.AppModel;
using WelreLia.AppRuntime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WelreLia.Studio;

/// <summary>Canvas forms: drag from the palette, resize via handles, select, nudge.</summary>
public sealed class DesignSurface : Canvas
{
    public const string DragFormat = "WelreLia.ControlType";
    public ControlDef? Selected { get; private set; }

    public event Action? SelectionChanged;
    public event Action? BeforeChange;   // undo checkpoint requested
    public event Action? Changed;        // model mutated

    public const double GridSize = 8;

    public DesignSurface()
    {
        AllowDrop = true;
        ClipToBounds = true;
        SnapsToDevicePixels = true;
        // Only data carrying a control-type string under DragFormat is accepted; anything else
        // shows the no-drop cursor.
        DragOver += (_, e) => { e.Effects = e.Data.GetDataPresent(DragFormat) ? DragDropEffects.Copy : DragDropEffects.None; e.Handled = true; };
        Drop += OnDrop;
        // OriginalSource is the canvas itself only when the click lands on empty background, so
        // clicks on items never clear the selection here.
        MouseLeftButtonDown += (_, e) => { if (ReferenceEquals(e.OriginalSource, this)) { Select(null); Focus(); } };
        Focusable = true;
    }

    /// <summary>
    /// Maps ControlDef.Id to its visual; Refresh and Nudge look items up by Id, and Select marks
    /// items by Id, so Ids must be unique within a screen.
    /// </summary>
    private readonly Dictionary<string, DesignItem> items = new();
    private AppSchema app = new();
    private ScreenDef screen = new();
    public ScreenDef Screen => screen;

    private void RaiseBeforeChange() => BeforeChange?.Invoke();
    private void RaiseChanged() => Changed?.Invoke();
    private void RaiseSelectionChanged() => SelectionChanged?.Invoke();

    public void Load(AppSchema app, ScreenDef screen, string? keepSelection = null)
    {
        this.app = app;
        this.screen = screen;
        Width = screen.Width;
        Height = screen.Height;
        // The colour falls back from the screen's background to the theme's, then to the "Bg"
        // resource, and is then tiled with the dot grid.
        Background = GridBrush(Ui.Brush(screen.Background, Ui.Brush(app.Theme.Background, Ui.Res("Bg"))));
        // Previews inherit this size; a theme font size of 30 is shown at 24, and 6 at 10.
        TextElement.SetFontSize(this, Math.Clamp(app.Theme.FontSize, 10, 24));
        Children.Clear();
        items.Clear();
        foreach (var c in screen.Controls) AddItem(c);
        Selected = null;
        // After a reload replaces the definition objects, the control with the same Id is selected
        // again; otherwise listeners still learn that the selection was cleared.
        if (keepSelection is not null && screen.Controls.FirstOrDefault(c => c.Id == keepSelection) is { } same) Select(same);
        else SelectionChanged?.Invoke();
    }

    public void Refresh(ControlDef c)
    {
        // Definitions with no item on this surface are ignored.
        if (!items.TryGetValue(c.Id, out var item)) return;
        item.Rebuild(app, screen);
        Place(item);
    }

    public void Select(ControlDef? c)
    {
        Selected = c;
        // Matching by Id rather than by reference lets a different instance with the same Id still
        // mark its item.
        foreach (var it in items.Values) it.IsSelected = c is not null && it.Def.Id == c.Id;
        SelectionChanged?.Invoke();
    }

    public void Add(ControlDef c)
    {
        BeforeChange?.Invoke();
        // The limit keeps the control inside the screen. On a 400-wide screen, W 100 and X 350
        // give a limit of 300, so X becomes 300; W 500 is capped to 400, giving a limit of 0.
        c.X = Math.Clamp(c.X, 0, Math.Max(0, screen.Width - Math.Min(c.W, screen.Width)));
        c.Y = Math.Clamp(c.Y, 0, Math.Max(0, screen.Height - Math.Min(c.H, screen.Height)));
        screen.Controls.Add(c);
        AddItem(c);
        Select(c);
        Changed?.Invoke();
    }

    /// <summary>A free spot for keyboard/menu additions: below the lowest control, or top-left.</summary>
    public Point NextFreeSpot()
        => new(24, screen.Controls.Count == 0 ? 24 : Snap(Math.Min(screen.Height - 40, screen.Controls.Max(c => c.Y + c.H) + 12)));

    public void Nudge(double dx, double dy)
    {
        if (Selected is null) return;
        BeforeChange?.Invoke();
        // Only negative positions are corrected; unlike Add, there is no cap against the screen's
        // width or height.
        Selected.X = Math.Max(0, Selected.X + dx);
        Selected.Y = Math.Max(0, Selected.Y + dy);
        Place(items[Selected.Id]);
        Changed?.Invoke();
    }

    private void OnDrop(object sender, DragEventArgs e)
    {
        // Types unknown to the catalog are dropped silently.
        if (e.Data.GetData(DragFormat) is not string type || ControlCatalog.Get(type) is null) return;
        var p = e.GetPosition(this);
        // The snapped drop point becomes the control's top-left corner; Add then clamps it inside
        // the screen.
        var def = ControlCatalog.Create(type, Snap(p.X), Snap(p.Y));
        AutoBind(def);
        Add(def);
        e.Handled = true;
    }

    /// <summary>Dropping an input control pre-binds the first unused, type-compatible column of the screen's table.</summary>
    private void AutoBind(ControlDef c)
    {
        // A screen without a table gets no binding at all.
        var tbl = app.Table(screen.Table);
        if (tbl is null) return;
        // A grid is bound to the whole table rather than to a column.
        if (c.Type == "grid") { c.Props["table"] = tbl.Name; return; }
        if (!ControlCatalog.IsInput(c.Type)) return;
        // Collects the columns already bound by any input control, compared case-insensitively, so
        // two inputs are not bound to the same column.
        var used = screen.Controls.Where(x => ControlCatalog.IsInput(x.Type)).Select(x => x.P("column")).ToHashSet(StringComparer.OrdinalIgnoreCase);
        static bool Compatible(string cType, ColumnDef col) => cType switch
        {
            "number" => ColumnTypes.IsNumeric(col.Type),
            "date" => ColumnTypes.IsDate(col.Type),
            "checkbox" => col.Type == "bool",
            "dropdown" => col.Type == "text" && !string.IsNullOrWhiteSpace(col.Options),
            _ => col.Type is "text" or "longtext",
        };
        // Takes the first match in table column order; unlisted control types fall back to text or
        // longtext columns.
        var col = tbl.Columns.FirstOrDefault(col => !used.Contains(col.Name) && Compatible(c.Type, col));
        if (col is null) return;
        c.Props["column"] = col.Name;
        // A checkbox carries its label in "text", while other inputs use "caption".
        if (c.Type == "checkbox") c.Props["text"] = col.Label; else c.Props["caption"] = col.Label;
        if (c.Type == "number") c.Props["format"] = col.Type == "money" ? "money" : "number";
        // Columns computed by a formula are made read-only.
        if (!string.IsNullOrWhiteSpace(col.Formula)) c.Props["readOnly"] = "yes";
    }

    private void AddItem(ControlDef c)
    {
        // The preview must exist before the item is added and placed, so Rebuild runs first.
        var item = new DesignItem(c, this);
        item.Rebuild(app, screen);
        items[c.Id] = item;
        Children.Add(item);
        Place(item);
    }

    /// <summary>
    /// Copies the model's geometry onto the canvas attached properties and the item's size.
    /// </summary>
    private static void Place(DesignItem item)
    {
        SetLeft(item, item.Def.X);
        SetTop(item, item.Def.Y);
        item.Width = item.Def.W;
        item.Height = item.Def.H;
    }

    /// <summary>
    /// Snaps to the 8-pixel grid unless Alt is held, in which case it rounds to whole pixels.
    /// Math.Round rounds halves to even: 13 becomes 16, 11 becomes 8, 12 becomes 16, and 20 also
    /// becomes 16.
    /// </summary>
    public static double Snap(double v) => (Keyboard.Modifiers & ModifierKeys.Alt) != 0 ? Math.Round(v) : Math.Round(v / GridSize) * GridSize;

    /// <summary>
    /// Builds a 16×16 tile with the background and a translucent 1×1 dot, so dots repeat every 16
    /// pixels, twice the snap grid; freezing the brush makes it immutable.
    /// </summary>
    private static Brush GridBrush(Brush background)
    {
        var tile = new DrawingGroup();
        tile.Children.Add(new GeometryDrawing(background, null, new RectangleGeometry(new Rect(0, 0, 16, 16))));
        tile.Children.Add(new GeometryDrawing(new SolidColorBrush(Color.FromArgb(70, 100, 116, 139)), null, new RectangleGeometry(new Rect(0, 0, 1, 1))));
        var b = new DrawingBrush(tile) { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, 16, 16), ViewportUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, 16, 16), ViewboxUnits = BrushMappingMode.Absolute };
        b.Freeze();
        return b;
    }

    /// <summary>One control on the surface: live preview + selection frame + resize handles.</summary>
    private sealed class DesignItem : Grid
    {
        private readonly DesignSurface surface;
        /// <summary>
        /// A transparent background, unlike a null one, makes the overlay receive mouse hits across
        /// the whole item.
        /// </summary>
        private readonly Border overlay = new() { Background = Brushes.Transparent, Cursor = Cursors.SizeAll };
        /// <summary>
        /// The negative margin draws the frame 3 pixels outside the control, and it never takes
        /// mouse input.
        /// </summary>
        private readonly Border frame = new() { BorderThickness = new Thickness(1.5), Margin = new Thickness(-3), IsHitTestVisible = false };
        private readonly Border[] handles;
        private FrameworkElement? visual;
        private Point start;
        private double startX, startY, startW, startH;
        private string? drag;   // "move" | "e" | "s" | "se"
        /// <summary>
        /// Set once the current drag passes the 3-pixel threshold.
        /// </summary>
        private bool changed;

        public DesignItem(ControlDef def, DesignSurface surface)
        {
            Def = def;
            this.surface = surface;
            overlay.MouseLeftButtonDown += (s, e) => Begin("move", s, e);
            overlay.MouseMove += OnMove;
            overlay.MouseLeftButtonUp += End;
            overlay.ToolTip = ControlCatalog.Get(def.Type)?.Label;

            handles =
            [
                Handle("e", HorizontalAlignment.Right, VerticalAlignment.Center, Cursors.SizeWE),
                Handle("s", HorizontalAlignment.Center, VerticalAlignment.Bottom, Cursors.SizeNS),
                Handle("se", HorizontalAlignment.Right, VerticalAlignment.Bottom, Cursors.SizeNWSE),
            ];
            IsSelected = false;
        }

        public ControlDef Def { get; }

        public bool IsSelected
        {
            set
            {
                frame.BorderBrush = value ? Ui.Res("Brand") : new SolidColorBrush(Color.FromArgb(40, 100, 116, 139));
                frame.BorderThickness = new Thickness(value ? 1.5 : 1);
                foreach (var h in handles) h.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                // The selected item rises to z-index 1000; the others stack by list position, so
                // later controls sit above earlier ones.
                SetZIndex(this, value ? 1000 : surface.screen.Controls.IndexOf(Def));
            }
        }

        public void Rebuild(AppSchema app, ScreenDef screen)
        {
            // Later children draw on top: preview, frame, overlay, then grips, so the overlay
            // catches clicks over the preview and the grips stay above the overlay.
            Children.Clear();
            visual = ControlFactory.Create(app, screen, Def, null);
            // The preview ignores the mouse, so the real control never reacts during design.
            visual.IsHitTestVisible = false;
            Children.Add(visual);
            Children.Add(frame);
            Children.Add(overlay);
            foreach (var h in handles) Children.Add(h);
        }

        private Border Handle(string kind, HorizontalAlignment h, VerticalAlignment v, Cursor cursor)
        {
            // The −5 margin pushes the 9-pixel grip outward so it straddles the item's edge.
            var grip = new Border
            {
                Width = 9,
                Height = 9,
                Background = Brushes.White,
                BorderBrush = Ui.Res("Brand"),
                BorderThickness = new Thickness(1.5),
                HorizontalAlignment = h,
                VerticalAlignment = v,
                Margin = new Thickness(-5),
                Cursor = cursor,
                CornerRadius = new CornerRadius(2),
            };
            grip.MouseLeftButtonDown += (s, e) => Begin(kind, s, e);
            grip.MouseMove += OnMove;
            grip.MouseLeftButtonUp += End;
            return grip;
        }

        private void Begin(string kind, object sender, MouseButtonEventArgs e)
        {
            // Focusing the surface lets keyboard nudges follow; the start point and geometry are
            // recorded because OnMove computes every step from them.
            surface.Select(Def);
            surface.Focus();
            drag = kind;
            changed = false;
            start = e.GetPosition(surface);
            (startX, startY, startW, startH) = (Def.X, Def.Y, Def.W, Def.H);
            ((UIElement)sender).CaptureMouse();
            e.Handled = true;
        }

        private void OnMove(object sender, MouseEventArgs e)
        {
            if (drag is null || e.LeftButton != MouseButtonState.Pressed) return;
            var p = e.GetPosition(surface);
            double dx = p.X - start.X, dy = p.Y - start.Y;
            if (!changed)
            {
                // A click without real movement raises neither BeforeChange nor Changed, so it
                // creates no undo step.
                if (Math.Abs(dx) < 3 && Math.Abs(dy) < 3) return;
                changed = true;
                surface.RaiseBeforeChange();
            }
            double maxW = surface.screen.Width, maxH = surface.screen.Height;
            switch (drag)
            {
                case "move":
                    // Offsets are applied to the start geometry rather than added step by step, so
                    // snapping never accumulates. At least 8 pixels stay on screen: with a width
                    // of 400, X stays at or below 392.
                    Def.X = Math.Clamp(Snap(startX + dx), 0, Math.Max(0, maxW - 8));
                    Def.Y = Math.Clamp(Snap(startY + dy), 0, Math.Max(0, maxH - 8));
                    break;
                case "e":
                    // Width stays between 16 and the right edge: with a screen width of 400 and X
                    // at 300, W cannot exceed 100.
                    Def.W = Math.Clamp(Snap(startW + dx), 16, Math.Max(16, maxW - Def.X));
                    break;
                case "s":
                    Def.H = Math.Clamp(Snap(startH + dy), 16, Math.Max(16, maxH - Def.Y));
                    break;
                case "se":
                    Def.W = Math.Clamp(Snap(startW + dx), 16, Math.Max(16, maxW - Def.X));
                    Def.H = Math.Clamp(Snap(startH + dy), 16, Math.Max(16, maxH - Def.Y));
                    break;
            }
            Place(this);
        }

        private void End(object sender, MouseButtonEventArgs e)
        {
            // A release without a matching Begin does nothing.
            if (drag is null) return;
            ((UIElement)sender).ReleaseMouseCapture();
            drag = null;
            // Changed fires only if the drag moved the control, and SelectionChanged fires either
            // way.
            if (changed) surface.RaiseChanged();
            surface.RaiseSelectionChanged();
        }
    }
}
