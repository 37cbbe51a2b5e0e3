/// <summary>
/// Start-up state that the hot update reads and replaces.
/// </summary>
public class GameInit
{
    /// <summary>
    /// Put between the CDN's base URL and res.list.
    /// </summary>
    public string SvnVersion { get; set; }

    public GameVersion CurrentVersion { get; set; }
}
