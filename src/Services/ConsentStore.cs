using System;

namespace SyveZa.Services;

/// <summary>
/// Whether the user accepted the data-collection consent, kept in the data folder so later starts
/// skip the dialog.
/// </summary>
public class ConsentStore
{
    private const string FileName = "consent";
    private static readonly Lazy<ConsentStore> _instance = new(() => new ConsentStore());
    public static ConsentStore Instance => _instance.Value;

    /// <summary>Reads the folder directly, so App can ask before anything else is set up.</summary>
    public static bool IsAcceptedSync() => DataFolder.Read(FileName) == "accepted";

    public bool Accepted { get; private set; } = IsAcceptedSync();

    public void Accept()
    {
        DataFolder.Write(FileName, "accepted");
        Accepted = true;
    }
}
