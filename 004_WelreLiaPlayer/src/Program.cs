/*
 * Starts the Player: it builds a WPF application with explicit shutdown and, on startup, runs
 * StartAsync. StartAsync picks a .welrelia schema, loads and validates it, and resolves database
 * settings. It restores any saved cloud login, then retries opening the data store until it
 * succeeds or the user cancels. Only after the main window is shown does closing that window end
 * the process. A false result from StartAsync tells the Startup handler to shut down.
 */
using WelreLia.AppData;
using WelreLia.AppModel;
using WelreLia.AppRuntime;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace WelreLia.Player;

/// <summary>
/// WelreLia.Player — runtime aplikasi yang dihasilkan Studio.
/// Membaca file .welrelia (+ db.json) lalu menampilkan formnya.
/// </summary>
public static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Explicit shutdown keeps the process alive while the file picker, login and settings
        // dialogs open and close before any main window exists.
        var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
        Ui.ApplyTheme(app);
        void ShowError(Exception ex) => Ui.Error(null, $"Terjadi galat tak terduga:\n{ex.Message}", "WelreLia Player");
        app.DispatcherUnhandledException += (_, e) =>
        {
            ShowError(e.Exception);
            // Marking the exception handled keeps the application running after the message is
            // shown.
            e.Handled = true;
        };
        app.Startup += async (_, _) =>
        {
            try
            {
                // False means the user cancelled or an error was already shown, so the process
                // ends quietly.
                if (!await StartAsync(app, args)) app.Shutdown();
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

    private static async Task<bool> StartAsync(Application wpf, string[] args)
    {
        // 1) pilih aplikasi yang akan dijalankan
        var baseDir = AppContext.BaseDirectory;
        // A command-line path wins only if the file exists; otherwise the alphabetically first
        // .welrelia file next to the executable is used, and the picker appears only when neither
        // is found.
        var schemaPath = args.FirstOrDefault(File.Exists)
            ?? Directory.GetFiles(baseDir, "*.welrelia").OrderBy(f => f).FirstOrDefault();
        if (schemaPath == null)
        {
            var dlg = new OpenFileDialog
            {
                Title = "Pilih aplikasi WelreLia",
                Filter = "Aplikasi WelreLia (*.welrelia)|*.welrelia"
            };
            // Cancelling the picker returns false, which shuts the Player down.
            if (dlg.ShowDialog() != true) return false;
            schemaPath = dlg.FileName;
        }
        var appFolder = Path.GetDirectoryName(Path.GetFullPath(schemaPath))!;

        AppSchema schema;
        // Only I/O, format, JSON and access errors are reported here; any other exception reaches
        // the catch in the Startup handler.
        try { schema = AppJson.Deserialize(File.ReadAllText(schemaPath)); }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException or UnauthorizedAccessException)
        {
            Ui.Error(null, $"File aplikasi tidak bisa dibuka: {ex.Message}", "WelreLia Player");
            return false;
        }
        var problems = AppValidator.Validate(schema);
        if (problems.Count > 0)
        {
            // At most the first ten problems are listed, under the schema's name as the title.
            Ui.Error(null, "Aplikasi belum lengkap:\n" + string.Join("\n", problems.Take(10)), schema.Name);
            return false;
        }

        // 2) pengaturan database: lokal → db.json dari Studio → sqlite
        var db = LocalStore.LoadDb(schema.Id) ?? LocalStore.LoadDbFile(Path.Combine(appFolder, "db.json")) ?? new DbSettings { Kind = DbKinds.Sqlite };

        // 3) koneksi cloud (kalau aplikasinya cloud)
        var config = LocalStore.LoadConfig();
        var api = new WelreLiaApi(config.ApiBaseUrl);
        // RestoreLogin may leave the API logged in, so the cloud branch below prompts only when no
        // saved session exists.
        LocalStore.RestoreLogin(config, api);

        // Used by the retry loop and handed to the settings dialog; it saves the login with the
        // user's Remember choice.
        async Task<bool> EnsureLoginAsync()
        {
            var login = new LoginWindow(api, config.Email, $"Masuk untuk membuka {schema.Name} (data di WelreLia Cloud).");
            if (login.ShowDialog() != true) return false;
            LocalStore.SaveLogin(config, api, login.Email, login.Remember);
            await Task.CompletedTask;
            return true;
        }

        // 4) buka database; bila gagal, minta pengaturan ulang / login
        for (var attempt = 0; ; attempt++)
        {
            string? problem = null;
            // A Postgres or MySQL setup without a password skips the connection attempt and goes
            // straight to the settings dialog with this prompt.
            if ((db.Kind is DbKinds.Postgres or DbKinds.MySql) && string.IsNullOrEmpty(db.Password))
                problem = "Masukkan password database untuk aplikasi ini.";
            else if (db.Kind == DbKinds.Cloud && !api.IsLoggedIn && !await EnsureLoginAsync())
                return false;

            if (problem == null)
            {
                try
                {
                    var store = DataStoreFactory.Create(schema, db, appFolder, api);
                    // TestAsync and EnsureSchemaAsync run before the window is built, so a
                    // DataStoreException from either lands in the catch below.
                    await store.TestAsync();
                    await store.EnsureSchemaAsync(schema);
                    var window = new AppWindow(schema, store, appFolder);
                    wpf.MainWindow = window;
                    // From here on, closing the main window ends the application.
                    wpf.ShutdownMode = ShutdownMode.OnMainWindowClose;
                    window.Show();
                    return true;
                }
                catch (DataStoreException dse)
                {
                    // For an expired cloud session, logging out clears the login, and continue
                    // skips the dialog so the next round asks for login again.
                    if (db.Kind == DbKinds.Cloud && dse.InnerException is ApiException apiError && apiError.SessionExpired)
                    {
                        api.Logout();
                        continue;
                    }
                    else
                    {
                        problem = dse.Message;
                    }
                }
            }

            // The problem is either the missing-password prompt or the store's error message.
            var dlg = new DbSettingsWindow(schema, db, appFolder, api, EnsureLoginAsync,
                problem + "\n\nPeriksa pengaturan di bawah lalu klik Simpan.")
            { WindowStartupLocation = WindowStartupLocation.CenterScreen, Title = $"{schema.Name} — Database" };
            if (dlg.ShowDialog() != true) return false;
            db = dlg.Settings;
            // Saved under the schema Id so LoadDb finds these settings on the next launch.
            LocalStore.SaveDb(schema.Id, db);
            // attempt also counts rounds ended by continue; once it passes 20 after a saved
            // dialog, for example at 21, the loop gives up.
            if (attempt > 20) return false;                  // pengaman loop
        }
    }
}
