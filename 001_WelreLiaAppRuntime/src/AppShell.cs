/*
 * Builds the runtime window for an app schema. The window holds a bottom status bar, a sidebar
 * menu when there is more than one screen, and a scrollable content area. Navigating to a screen
 * highlights its menu button and places each of its controls on a fixed-size canvas. It then wires
 * a new ScreenController to the shell's status, navigation, exit and print actions before awaiting
 * the controller's initialization. AppWindow hosts the shell, starts it once loaded and disposes
 * the data store on close.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WelreLia.AppData;
using WelreLia.AppModel;

namespace WelreLia.AppRuntime;

public sealed class AppShell : DockPanel
{
    private readonly AppSchema app;
    private readonly IDataStore store;
    private readonly string baseFolder;
    private readonly Brush primary;
    private readonly StackPanel menu = new();
    private readonly ScrollViewer content = new() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    private readonly TextBlock status = new() { Margin = new Thickness(12, 6, 12, 6), TextTrimming = TextTrimming.CharacterEllipsis };
    /// <summary>
    /// Id of the screen last navigated to; it is compared case-insensitively with each menu
    /// button's Tag.
    /// </summary>
    private string current = "";

    public AppShell(AppSchema app, IDataStore store, string baseFolder)
    {
        this.app = app;
        this.store = store;
        this.baseFolder = baseFolder;
        primary = Ui.Brush(app.Theme.PrimaryColor, Ui.Res("Brand"));
        Background = Ui.Brush(app.Theme.Background, Ui.Res("Bg"));

        var statusBar = new Border { Background = Brushes.White, BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(0, 1, 0, 0), Child = status };
        // The status bar is added before the sidebar so it spans the full width. Content is added
        // last and fills the remaining space.
        DockPanel.SetDock(statusBar, Dock.Bottom);
        Children.Add(statusBar);

        // With a single screen no sidebar is built, so the menu stays empty and the highlight loop
        // in NavigateAsync has nothing to update.
        if (app.Screens.Count > 1)
        {
            var sidebar = new DockPanel { Width = 210, Background = Brushes.White };
            var header = new StackPanel { Margin = new Thickness(16, 18, 16, 14) };
            header.Children.Add(Ui.Text(app.Theme.Company ?? app.Name, 16, true, Ui.Res("Ink")));
            header.Children.Add(Ui.Text(store.Description, 11, false, Ui.Res("Muted")));
            DockPanel.SetDock(header, Dock.Top);
            sidebar.Children.Add(header);
            sidebar.Children.Add(new ScrollViewer { Content = menu, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            var border = new Border { BorderBrush = Ui.Res("Line"), BorderThickness = new Thickness(0, 0, 1, 0), Child = sidebar };
            DockPanel.SetDock(border, Dock.Left);
            Children.Add(border);
            foreach (var s in app.Screens) menu.Children.Add(MenuButton(s));
        }

        Children.Add(content);
    }

    /// <summary>
    /// Falls back to the first screen when StartScreen does not resolve, so at least one screen is
    /// expected.
    /// </summary>
    public Task StartAsync() => NavigateAsync(app.Screen(app.StartScreen)?.Id ?? app.Screens[0].Id);

    private Button MenuButton(ScreenDef s)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal };
        row.Children.Add(Ui.Icon(s.Icon, primary, 18));
        row.Children.Add(new TextBlock { Text = s.Title, Margin = new Thickness(10, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center });
        var b = new Button
        {
            Content = row,
            Tag = s.Id,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(10, 2, 10, 2),
            Padding = new Thickness(12, 9, 12, 9),
            BorderThickness = new Thickness(0),
            Background = Brushes.Transparent
        };
        // The lambda captures this screen's id, so each button always navigates to its own screen.
        b.Click += async (_, _) => await NavigateAsync(s.Id);
        return b;
    }

    public async Task NavigateAsync(string screenId)
    {
        var screen = app.Screen(screenId);
        if (screen is null)
        {
            // An unknown id only reports an error; the current canvas and highlighted button are
            // left as they were.
            SetStatus($"Layar '{screenId}' tidak ditemukan.", true);
            return;
        }

        current = screen.Id;
        foreach (var b in menu.Children.OfType<Button>())
        {
            // Tag holds the screen id set in MenuButton.
            var active = string.Equals(b.Tag as string, current, StringComparison.OrdinalIgnoreCase);
            b.Background = active ? Ui.Soft(app.Theme.PrimaryColor, .88) : Brushes.Transparent;
            b.FontWeight = active ? FontWeights.SemiBold : FontWeights.Normal;
        }

        // Every navigation creates a fresh controller and canvas; the previous ones are simply
        // replaced in the content area.
        var controller = new ScreenController(app, screen, store, baseFolder);
        var canvas = new Canvas
        {
            Width = screen.Width,
            Height = screen.Height,
            Background = Ui.Brush(screen.Background, Ui.Brush(app.Theme.Background, Ui.Res("Bg"))),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        // The font size is inherited by the controls. For example, a theme size of 30 becomes 24
        // and a size of 8 becomes 10.
        TextElement.SetFontSize(canvas, Math.Clamp(app.Theme.FontSize, 10, 24));
        foreach (var c in screen.Controls)
        {
            var element = ControlFactory.Create(app, screen, c, controller);
            // Each control is absolutely positioned using the size and coordinates from its
            // definition.
            element.Width = c.W;
            element.Height = c.H;
            Canvas.SetLeft(element, c.X);
            Canvas.SetTop(element, c.Y);
            canvas.Children.Add(element);
        }
        // Callbacks are wired before InitAsync runs, so status messages and navigation requested
        // during initialization reach the shell.
        controller.Status += SetStatus;
        controller.Navigate = NavigateAsync;
        controller.Exit = () => Window.GetWindow(this)?.Close();
        controller.Print = () =>
        {
            var dlg = new PrintDialog();
            // Only the screen canvas is printed, not the sidebar or status bar.
            if (dlg.ShowDialog() == true) dlg.PrintVisual(canvas, $"{app.Name} - {screen.Title}");
        };
        content.Content = canvas;
        // Set before initialization so that a store error shown by the catch replaces this
        // message.
        SetStatus($"{screen.Title} · {store.Description}", false);
        // Only DataStoreException is turned into a status message; other exceptions propagate.
        try { await controller.InitAsync(); }
        catch (DataStoreException ex) { SetStatus(ex.Message, true); }
    }

    private void SetStatus(string message, bool error)
    {
        status.Text = message;
        status.Foreground = error ? Ui.Res("Danger") : Ui.Res("Muted");
    }
}

public sealed class AppWindow : Window
{
    public AppWindow(AppSchema app, IDataStore store, string baseFolder, string? titleSuffix = null)
    {
        Title = $"{app.Theme.Company ?? app.Name}{titleSuffix}";
        // The window is capped at 1360×860 and leaves a 40-pixel margin on smaller work areas. For
        // example, a work area 1280 wide gives a width of 1240.
        Width = Math.Min(1360, SystemParameters.WorkArea.Width - 40);
        Height = Math.Min(860, SystemParameters.WorkArea.Height - 40);
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        var shell = new AppShell(app, store, baseFolder);
        Content = shell;
        Loaded += async (_, _) => await shell.StartAsync();
        // The store is disposed whenever the window closes, including through the controller's
        // Exit action.
        Closed += async (_, _) => await store.DisposeAsync();
    }
}
