using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using WelreLia.AppData;
using WelreLia.AppModel;
using WelreLia.AppRuntime;

namespace WelreLia.Studio;

/// <summary>
/// Jendela awal Studio: aplikasi baru dari templat, buka file .welrelia, file terakhir, dan
/// aplikasi di WelreLia Cloud (buka, hapus, akun dan paket, masuk/keluar).
/// </summary>
public sealed class StartWindow : Window
{
    private readonly WelreLiaApi api;
    private readonly Func<Task<bool>> login;
    private readonly TextBlock account = new() { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
    private readonly StackPanel accountButtons = new() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
    private readonly StackPanel cloudApps = new();

    public StartWindow(WelreLiaApi api, Func<Task<bool>> login)
    {
        this.api = api;
        this.login = login;
        Title = "WelreLia Studio";
        Width = 980;
        Height = 660;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = Ui.Res("Bg");

        var left = new StackPanel { Margin = new Thickness(28, 24, 14, 24) };
        var head = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 18) };
        head.Children.Add(Ui.Logo(36));
        var title = Ui.Text("WelreLia Studio", 20, true);
        title.Margin = new Thickness(10, 0, 0, 0);
        title.VerticalAlignment = VerticalAlignment.Center;
        head.Children.Add(title);
        left.Children.Add(head);
        left.Children.Add(Ui.Text("Buat aplikasi baru", 15, true, null, 8));
        var templates = new WrapPanel();
        foreach (var info in AppTemplates.All) templates.Children.Add(TemplateTile(info));
        left.Children.Add(templates);

        var openRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 14, 0, 14) };
        openRow.Children.Add(Ui.Btn("Buka file…", (_, _) => OpenFile()));
        left.Children.Add(openRow);
        left.Children.Add(Ui.Text("File terakhir", 15, true, null, 6));
        var recent = LocalStore.LoadConfig().RecentFiles.Where(File.Exists).ToList();
        if (recent.Count == 0) left.Children.Add(Ui.Text("Belum ada.", 12, false, Ui.Res("Muted")));
        foreach (var path in recent)
        {
            var row = Ui.Btn(Path.GetFileName(path), (_, _) => Finish(Open(path)), hint: path);
            row.HorizontalContentAlignment = HorizontalAlignment.Left;
            row.Margin = new Thickness(0, 0, 0, 4);
            left.Children.Add(row);
        }

        var right = new StackPanel { Margin = new Thickness(14, 24, 28, 24) };
        right.Children.Add(Ui.Text("WelreLia Cloud", 15, true, null, 6));
        right.Children.Add(account);
        right.Children.Add(accountButtons);
        right.Children.Add(cloudApps);
        var rightCard = new Border
        {
            Background = System.Windows.Media.Brushes.White,
            BorderBrush = Ui.Res("Line"),
            BorderThickness = new Thickness(1, 0, 0, 0),
            Width = 380,
            Child = new ScrollViewer { Content = right, VerticalScrollBarVisibility = ScrollBarVisibility.Auto },
        };

        var root = new DockPanel();
        DockPanel.SetDock(rightCard, Dock.Right);
        root.Children.Add(rightCard);
        root.Children.Add(new ScrollViewer { Content = left, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
        Content = root;
        Loaded += async (_, _) => await LoadCloudAsync();
    }

    /// <summary>Aplikasi yang dipilih; null bila jendela ditutup tanpa memilih.</summary>
    public StudioDocument? Document { get; private set; }

    /// <summary>Buka file .welrelia (juga dari baris perintah); null, dengan pesan, bila gagal.</summary>
    public StudioDocument? Open(string path)
    {
        try
        {
            var doc = StudioDocument.Open(path);
            LocalStore.AddRecent(LocalStore.LoadConfig(), path);
            return doc;
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or JsonException or UnauthorizedAccessException)
        {
            Ui.Error(IsVisible ? this : null, $"File aplikasi tidak bisa dibuka: {ex.Message}", "WelreLia Studio");
            return null;
        }
    }

    private void Finish(StudioDocument? doc)
    {
        if (doc is null) return;
        Document = doc;
        DialogResult = true;
    }

    private FrameworkElement TemplateTile(AppTemplateInfo info)
    {
        var stack = new StackPanel();
        var icon = Ui.Icon(info.Icon, Ui.Res("Brand"), 26);
        icon.HorizontalAlignment = HorizontalAlignment.Left;
        icon.Margin = new Thickness(0, 0, 0, 8);
        stack.Children.Add(icon);
        stack.Children.Add(Ui.Text(info.Title, 14, true, null, 4));
        stack.Children.Add(Ui.Text(info.Description, 12, false, Ui.Res("Muted")));
        var tile = new Button
        {
            Content = stack,
            Width = 250,
            Height = 150,
            Padding = new Thickness(14),
            Margin = new Thickness(0, 0, 12, 12),
            HorizontalContentAlignment = HorizontalAlignment.Left,
            VerticalContentAlignment = VerticalAlignment.Top,
            Background = System.Windows.Media.Brushes.White,
            BorderBrush = Ui.Res("Line"),
        };
        tile.Click += (_, _) =>
        {
            var name = Prompt.Ask(this, "Aplikasi baru", "Nama aplikasi", info.Title);
            if (name is not null) Finish(new StudioDocument(AppTemplates.Create(info.Key, name), null));
        };
        return tile;
    }

    private void OpenFile()
    {
        var dlg = new OpenFileDialog { Title = "Buka aplikasi WelreLia", Filter = "Aplikasi WelreLia (*.welrelia)|*.welrelia" };
        if (dlg.ShowDialog(this) == true) Finish(Open(dlg.FileName));
    }

    private async Task LoadCloudAsync()
    {
        accountButtons.Children.Clear();
        cloudApps.Children.Clear();
        if (!api.IsLoggedIn)
        {
            account.Text = "Masuk untuk membuka aplikasi yang disimpan ke Cloud dari komputer lain.";
            accountButtons.Children.Add(Ui.Btn("Masuk…", async (_, _) =>
            {
                if (await login()) await LoadCloudAsync();
            }, "BtnPrimary"));
            return;
        }

        accountButtons.Children.Add(Ui.Btn("Keluar", async (_, _) => await LogoutAsync()));
        try
        {
            var me = await api.MeAsync();
            account.Text = $"{me.FullName} ({me.Email})\nPaket {me.PlanLabel}: {me.Apps}/{me.MaxApps} aplikasi, {me.Rows}/{me.MaxRows} baris data.";
            var apps = await api.ListAppsAsync();
            if (apps.Count == 0) cloudApps.Children.Add(Ui.Text("Belum ada aplikasi di Cloud. Di jendela desain, klik Simpan ke Cloud.", 12, false, Ui.Res("Muted")));
            foreach (var a in apps) cloudApps.Children.Add(CloudRow(a));
        }
        catch (ApiException ex)
        {
            if (ex.SessionExpired)
            {
                await LogoutAsync();
                return;
            }
            account.Text = ex.Message;
        }
    }

    private FrameworkElement CloudRow(CloudAppSummary a)
    {
        var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        text.Children.Add(Ui.Text(a.Name, 13, true));
        text.Children.Add(Ui.Text($"{a.Rows} baris · diubah {a.UpdatedAt.ToLocalTime().ToString("dd MMM yyyy HH:mm", Ui.Id)}", 11, false, Ui.Res("Muted")));
        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        buttons.Children.Add(Ui.Btn("Buka", async (_, _) => await OpenCloudAsync(a.Id), "BtnPrimary"));
        var delete = Ui.Btn("Hapus", async (_, _) => await DeleteCloudAsync(a), "BtnDanger");
        delete.Margin = new Thickness(0);
        buttons.Children.Add(delete);
        DockPanel.SetDock(buttons, Dock.Right);
        var row = new DockPanel { Margin = new Thickness(0, 0, 0, 10) };
        row.Children.Add(buttons);
        row.Children.Add(text);
        return row;
    }

    private async Task OpenCloudAsync(Guid id)
    {
        try
        {
            var cloud = await api.GetAppAsync(id);
            Finish(new StudioDocument(AppJson.Deserialize(cloud.SchemaJson), null, syncCloud: true));
        }
        catch (Exception ex) when (ex is ApiException or JsonException or InvalidDataException)
        {
            Ui.Error(this, "Aplikasi tidak bisa dibuka: " + ex.Message);
        }
    }

    private async Task DeleteCloudAsync(CloudAppSummary a)
    {
        if (!Ui.Confirm(this, $"Hapus '{a.Name}' beserta datanya ({a.Rows.ToString(CultureInfo.InvariantCulture)} baris) dari WelreLia Cloud?")) return;
        try
        {
            await api.DeleteAppAsync(a.Id);
        }
        catch (ApiException ex)
        {
            Ui.Error(this, ex.Message);
        }
        await LoadCloudAsync();
    }

    private async Task LogoutAsync()
    {
        api.Logout();
        var config = LocalStore.LoadConfig();
        config.ProtectedToken = null;
        LocalStore.SaveConfig(config);
        await LoadCloudAsync();
    }
}
