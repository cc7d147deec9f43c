/*
 * Holds one app under edit: its schema, its local database settings and an undo/redo history kept
 * as serialized JSON copies of the schema. Callers must call Snapshot before changing App so the
 * prior state becomes an undo point. Undo and Redo each push the current schema onto the opposite
 * stack and replace App with the popped copy.
 */
using System.Text.Json;
using WelreLia.AppData;
using WelreLia.AppModel;
using WelreLia.AppRuntime;

namespace WelreLia.Studio;

/// <summary>Satu aplikasi yang sedang dikerjakan: schema, data database,
/// dan riwayat undo/redo.</summary>
public sealed class StudioDocument
{
    public const string Extension = ".welrelia";
    /// <summary>
    /// Snapshot trims the undo stack to this size, so the 61st push drops the oldest entry.
    /// </summary>
    private const int MaxHistory = 60;

    private readonly Stack<string> _undo = new();
    private readonly Stack<string> _redo = new();

    public StudioDocument(AppSchema app, string? filePath, bool syncCloud = false)
    {
        App = app;
        FilePath = filePath;
        SyncCloud = syncCloud;
        // Falls back to SQLite settings when the local store has none for this app id.
        Db = LocalStore.LoadDb(app.Id) ?? new DbSettings { Kind = DbKinds.Sqlite };
    }

    public AppSchema App { get; private set; }
    /// <summary>Null jika belum disimpan.</summary>
    public string? FilePath { get; set; }
    /// <summary>Aplikasi ini menyinkron data ke cloud (Mode Online).</summary>
    public bool SyncCloud { get; set; }

    public bool Dirty { get; set; }
    public DbSettings Db { get; set; }

    /// <summary>
    /// Folder tempat file aplikasi ini berada. Untuk aplikasi yang belum
    /// disimpan, pakai folder Documents\WelreLia Apps\&lt;nama aplikasi&gt;
    /// sebagai tempat awal.
    /// </summary>
    public string Folder
    {
        get
        {
            if (FilePath is not null)
            {
                string? dir = Path.GetDirectoryName(FilePath);
                if (!string.IsNullOrEmpty(dir)) return dir;
            }
            // Removes characters not allowed in file names, so "A/B" becomes "AB"; an empty result
            // uses "Aplikasi".
            string name = string.Concat(App.Name.Split(Path.GetInvalidFileNameChars())).Trim();
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "WelreLia Apps",
                name.Length == 0 ? "Aplikasi" : name);
            // Creates the folder on every read that reaches this point, since no saved path gave a
            // directory.
            Directory.CreateDirectory(folder);
            return folder;
        }
    }

    public string DisplayName =>
        FilePath is not null ? Path.GetFileName(FilePath) : App.Name;

    public static StudioDocument Open(string path) =>
        new(AppJson.Deserialize(File.ReadAllText(path)), path);

    public void Save(string path)
    {
        // Writing to a temp file and then moving it over the target leaves any existing file
        // intact if the write fails.
        string tmp = path + ".tmp";
        File.WriteAllText(tmp, AppJson.Serialize(App));
        File.Move(tmp, path, overwrite: true);
        FilePath = path;
        Dirty = false;
    }

    public void SaveDb(DbSettings s)
    {
        Db = s;
        LocalStore.SaveDb(App.Id, s);
    }

    /// <summary>Catat keadaan saat ini sebagai titik undo.</summary>
    public void Snapshot()
    {
        _undo.Push(AppJson.Serialize(App));
        if (_undo.Count > MaxHistory)
        {
            // Stack enumeration runs newest first, so Take keeps the 60 newest. Reverse re-pushes
            // them oldest first, which leaves the newest on top.
            var kept = _undo.Take(MaxHistory).Reverse().ToList();
            _undo.Clear();
            foreach (var k in kept) _undo.Push(k);
        }
        // A new edit makes the old redo states unreachable.
        _redo.Clear();
        Dirty = true;
    }

    public bool CanUndo => _undo.Count > 0;
    public bool CanRedo => _redo.Count > 0;

    public bool Undo()
    {
        if (_undo.Count == 0) return false;
        // Saves the current state so Redo can return to it; Dirty is set even if the restored
        // state matches the file.
        _redo.Push(AppJson.Serialize(App));
        App = AppJson.Deserialize(_undo.Pop());
        Dirty = true;
        return true;
    }

    public bool Redo()
    {
        if (_redo.Count == 0) return false;
        _undo.Push(AppJson.Serialize(App));
        App = AppJson.Deserialize(_redo.Pop());
        Dirty = true;
        return true;
    }
}
