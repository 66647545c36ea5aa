namespace Misadex.Web.Components.Shell;

/// <summary>The colour mode the visitor chose, which <see cref="ApplicationShell"/> shows.</summary>
public interface IChosenColourMode
{
    /// <summary>The visitor's choice.</summary>
    ColourModePreference Preference { get; }
}
