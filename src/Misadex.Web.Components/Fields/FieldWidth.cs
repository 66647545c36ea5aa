namespace Misadex.Web.Components.Fields;

/// <summary>How much of a field area's row a <see cref="Field"/> takes.</summary>
public enum FieldWidth
{
    /// <summary>A place in the area's columns, which is where a field goes unless it says otherwise.</summary>
    Column,

    /// <summary>A row of its own.</summary>
    Full,
}
