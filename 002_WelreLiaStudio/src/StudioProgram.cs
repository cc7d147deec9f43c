using System.Windows;
using WelreLia.AppData;
using WelreLia.AppRuntime;

namespace WelreLia.Studio;

/// <summary>
/// WelreLia Studio — pembuat aplikasi. Jendela awal memilih aplikasi (templat, file, atau
/// WelreLia Cloud), lalu jendela desain membukanya; menutup jendela desain menutup Studio.
/// </summary>
public static class StudioProgram
{
    [STAThread]
    public static void Main(string[] args)
    {
        var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Ui.ApplyTheme(app);
        void ShowError(Exception ex) => Ui.Error(null, $"Terjadi galat tak terduga:\n{ex.Message}", "WelreLia Studio");
        app.DispatcherUnhandledException += (_, e) =>
        {
            ShowError(e.Exception);
            e.Handled = true;
        };

        var config = LocalStore.LoadConfig();
        var api = new WelreLiaApi(config.ApiBaseUrl);
        LocalStore.RestoreLogin(config, api);

        Task<bool> LoginAsync()
        {
            var login = new LoginWindow(api, LocalStore.LoadConfig().Email, "Masuk untuk menyimpan dan membuka aplikasi di WelreLia Cloud.");
            if (login.ShowDialog() != true) return Task.FromResult(false);
            // Read again: the designer adds recent files to the saved config meanwhile.
            LocalStore.SaveLogin(LocalStore.LoadConfig(), api, login.Email, login.Remember);
            return Task.FromResult(true);
        }

        app.Startup += (_, _) =>
        {
            try
            {
                var start = new StartWindow(api, LoginAsync);
                var doc = args.FirstOrDefault(File.Exists) is { } path ? start.Open(Path.GetFullPath(path)) : null;
                if (doc is null && start.ShowDialog() == true) doc = start.Document;
                if (doc is null)
                {
                    app.Shutdown();
                    return;
                }

                var designer = new DesignerWindow(doc, api, LoginAsync);
                app.MainWindow = designer;
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;
                designer.Show();
            }
            catch (Exception ex)
            {
                // A failed start leaves no window, and explicit shutdown would keep the process
                // running unseen, so the error is shown and the process ends.
                ShowError(ex);
                app.Shutdown();
            }
        };
        app.Run();
    }
}
