namespace Misadex.Web.Components.Fields;

/// <summary>
/// The record a form edits: the input as it was read, and the copy of it that the fields edit.
/// Every member a field can change is listed, compared with <see cref="Member"/> or passed over
/// with <see cref="Ignore"/>, with the values derived from them and the lists of lines, so that
/// <see cref="Changed"/> says whether the copy differs from what was read.
/// </summary>
/// <typeparam name="TInput">The record's type.</typeparam>
public sealed class EditedRecord<TInput>
    where TInput : class
{
    /// <summary>The record's own members, listed as a line's are, at no path.</summary>
    private readonly LinesListed<TInput> record = new(string.Empty, (_) => null);
    private readonly List<string> derived = [];

    /// <param name="read">The input as read.</param>
    /// <param name="current">The caller's deep copy of <paramref name="read"/>, which the fields edit.</param>
    public EditedRecord(TInput read, TInput current)
    {
        ArgumentNullException.ThrowIfNull(read);
        ArgumentNullException.ThrowIfNull(current);
        Read = read;
        Current = current;
    }

    /// <summary>The input as read.</summary>
    public TInput Read { get; }

    /// <summary>The copy the fields edit.</summary>
    public TInput Current { get; }

    /// <summary>The names of every compared member, derived ones included.</summary>
    public IReadOnlyList<string> Members => record.Members;

    /// <summary>The names of the derived values compared, which no field binds.</summary>
    public IReadOnlyList<string> DerivedMembers => derived;

    /// <summary>The names no comparison covers.</summary>
    public IReadOnlyList<string> Ignored => record.Ignored;

    /// <summary>The compared members listed with no setter, derived ones aside.</summary>
    public IReadOnlyList<string> WithoutSetter => record.WithoutSetter;

    /// <summary>Every list of lines listed, at every depth.</summary>
    public IReadOnlyList<LinesListed> ListedLines => record.Nested;

    /// <summary>Whether <see cref="Current"/> differs from <see cref="Read"/> in a compared member, or in a listed list: its number of lines, or a compared member of a line at the same position.</summary>
    public bool Changed => record.LineChanged(Read, Current);

    /// <summary>Compares a member, which a field can change through <paramref name="set"/>.</summary>
    /// <param name="name">The member's name, or a dotted path such as «Address.Street», which makes «Address» a section.</param>
    /// <param name="value">The member, read from the input.</param>
    /// <param name="set">Sets the member on the input; none where it has no setter.</param>
    public EditedRecord<TInput> Member<TValue>(string name, Func<TInput, TValue> value, Action<TInput, TValue>? set = null)
    {
        record.Member(name, value, set);
        return this;
    }

    /// <summary>Compares a value derived from the input, such as a total, though no field binds it.</summary>
    public EditedRecord<TInput> Derived<TValue>(string name, Func<TInput, TValue> value)
    {
        record.Compare(name, value);
        derived.Add(name);
        return this;
    }

    /// <summary>Names members that no comparison covers.</summary>
    public EditedRecord<TInput> Ignore(params string[] names)
    {
        record.Ignore(names);
        return this;
    }

    /// <summary>Compares a list of lines, line by line, with what <paramref name="listing"/> lists of a line.</summary>
    /// <param name="name">The list's name.</param>
    /// <param name="lines">The list, read from the input.</param>
    /// <param name="listing">Lists the compared and ignored members of a line, and its own lists.</param>
    public EditedRecord<TInput> Lines<TLine>(string name, Func<TInput, IReadOnlyList<TLine>?> lines, Action<LinesListed<TLine>> listing)
    {
        record.Lines(name, lines, listing);
        return this;
    }
}
