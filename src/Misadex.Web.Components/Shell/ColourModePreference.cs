namespace Misadex.Web.Components.Shell;

/// <summary>The colour mode a visitor chose for the application.</summary>
public enum ColourModePreference
{
    /// <summary>Whatever the browser prefers, which is how a visitor starts.</summary>
    System,

    /// <summary>Light, whatever the browser prefers.</summary>
    Light,

    /// <summary>Dark, whatever the browser prefers.</summary>
    Dark,
}
