/*
 * Writes a distributable folder for one app: the serialized schema, a db.json with the password
 * blanked, optionally the SQLite file, the player copied from the Studio's install, and a readme.
 * End-user notes collect in a StringBuilder as each step decides its outcome. The run instruction
 * is inserted at the front last, and the same notes go into the readme and back to the caller
 * along with the target path.
 */
using System.Text;
using WelreLia.AppModel;
using WelreLia.AppRuntime;

namespace WelreLia.Studio;

public static class ExportService
{
    /// <summary>Builds a share-out folder: schema, data strategy, runtime, launcher, and end-user note.</summary>
    public static string Export(AppSchema app, WelreLia.AppData.DbSettings db, string appFolder, string target, bool includeSqliteData)
    {
        Directory.CreateDirectory(target);
        var note = new StringBuilder();

        File.WriteAllText(Path.Combine(target, "app.welrelia"), AppJson.Serialize(app));

        // Works on a clone so the caller's settings keep their password.
        var dbOut = db.Clone();
        dbOut.Password = "";
        if (db.Kind == DbKinds.Sqlite)
        {
            var src = db.SqliteFile(appFolder);
            // A relative path makes the exported app look for data.db next to itself.
            dbOut.SqlitePath = "data.db";
            // An opt-out or a missing source file both lead to an empty start.
            if (includeSqliteData && File.Exists(src))
            {
                File.Copy(src, Path.Combine(target, "data.db"), true);
                note.AppendLine("• Data SQLite ikut disalin (data.db).");
            }
            else
            {
                note.AppendLine("• Data dimulai kosong (data.db dibuat saat aplikasi pertama dibuka).");
            }
        }
        else if (db.Kind == DbKinds.Cloud)
        {
            note.AppendLine("• Data di WelreLia Cloud: pengguna perlu masuk dengan akun WelreLia.");
        }
        else
        {
            note.AppendLine($"• Data di server {db.Describe()}. Password diminta saat pertama dibuka.");
        }
        LocalStore.SaveDbFile(Path.Combine(target, "db.json"), dbOut, includePassword: false);

        var playerDir = Path.Combine(AppContext.BaseDirectory, "player");
        var launcher = SafeName(app.Name) + ".exe";
        if (Directory.Exists(playerDir) && File.Exists(Path.Combine(playerDir, "WelreLiaPlayer.exe")))
        {
            var files = Directory.GetFiles(playerDir, "*", SearchOption.AllDirectories);
            // A player made of one file, ignoring .pdb symbol files, is renamed after the app. A
            // player made of several files keeps WelreLiaPlayer.exe so its sibling files still
            // line up.
            bool single = files.Count(f => !f.EndsWith(".pdb", StringComparison.OrdinalIgnoreCase)) == 1;
            foreach (var f in files)
            {
                var rel = Path.GetRelativePath(playerDir, f);
                if (single && rel.Equals("WelreLiaPlayer.exe", StringComparison.OrdinalIgnoreCase)) rel = launcher;
                var dest = Path.Combine(target, rel);
                Directory.CreateDirectory(Path.GetDirectoryName(dest)!);
                File.Copy(f, dest, true);
            }
            // Inserting at index 0 puts the launch instruction ahead of the data notes.
            note.Insert(0, "Jalankan " + (single ? launcher : "WelreLiaPlayer.exe") + " di folder ini.\n");
        }
        else
        {
            note.Insert(0, "WelreLia Player tidak ditemukan di instalasi Studio ini. Salin WelreLiaPlayer.exe ke folder ini, lalu jalankan.\n");
        }

        File.WriteAllText(Path.Combine(target, "BACA SAYA.txt"),
            app.Name + "\r\n" +
            "Dibuat dengan WelreLia Studio.\r\n\r\n" + note.ToString().ReplaceLineEndings("\r\n") +
            "\r\nSalin seluruh folder ini ke komputer kasir/karyawan (Windows 10/11).\r\n" +
            "Bila memakai SQLite, cadangkan file data.db secara berkala.\r\n");

        // The returned text keeps its original line endings.
        return note + "\nFolder: " + target;
    }

    /// <summary>
    /// Strips invalid file-name characters by splitting on them and joining the pieces, trims the
    /// result, caps it at 60 characters, and falls back to "Aplikasi" when nothing remains.
    /// </summary>
    private static string SafeName(string name)
    {
        var cleaned = string.Concat(name.Split(Path.GetInvalidFileNameChars())).Trim();
        return cleaned.Length == 0 ? "Aplikasi" : cleaned[..Math.Min(60, cleaned.Length)];
    }
}
