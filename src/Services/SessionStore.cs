using System.IO;
using System.Text.Json;
using CalmeLio.Models;

namespace CalmeLio.Services;

/// <summary>
/// Keeps the signed-in session on disk, in the same application-data folder as the appearance
/// cache, so the next start signs in by itself until the user logs out.
/// </summary>
public static class SessionStore
{
    private static readonly string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CalroVia", "session.json");

    /// <summary>A missing or unreadable file means there is no stored session.</summary>
    public static Session? Load()
    {
        try { return File.Exists(FilePath) ? JsonSerializer.Deserialize<Session>(File.ReadAllText(FilePath)) : null; }
        catch { return null; }
    }

    /// <summary>A failed write only costs the automatic sign-in at the next start.</summary>
    public static void Save(Session session)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(session));
        }
        catch { }
    }

    public static void Clear()
    {
        if (File.Exists(FilePath)) File.Delete(FilePath);
    }
}
