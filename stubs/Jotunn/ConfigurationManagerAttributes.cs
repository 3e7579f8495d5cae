// Stand-in for the ConfigurationManagerAttributes class that Jotunn ships (global namespace): the
// tags on a setting that the in-game settings window and Jotunn's config sync read.
public partial class ConfigurationManagerAttributes
{
    /// <summary>Only an admin may change it; Jotunn syncs it from the server.</summary>
    public bool IsAdminOnly { get; set; }

    public string Category { get; set; }

    public string DispName { get; set; }

    public string Description { get; set; }
}
