namespace Misadex.Web.Components.Fields;

/// <summary>
/// A list of lines an <see cref="EditedRecord{TInput}"/> compares line by line: where it is, what
/// a line is, and which of a line's members are compared, which ignored, and which are lists
/// of their own.
/// </summary>
public abstract class LinesListed
{
    /// <summary>The names of the compared members, in the order listed.</summary>
    private protected readonly List<string> members = [];

    /// <summary>The names no comparison covers.</summary>
    private protected readonly List<string> ignored = [];

    /// <summary>The compared members listed with no setter.</summary>
    private protected readonly List<string> withoutSetter = [];

    /// <summary>A line's own lists, each with its name.</summary>
    private protected readonly List<(string Name, LinesListed Lines)> lists = [];

    private protected LinesListed(string path, Type lineType)
    {
        Path = path;
        LineType = lineType;
    }

    /// <summary>Where the list is: its name on the record, as «Lines», or on its line, as «Lines[].Parts».</summary>
    public string Path { get; }

    /// <summary>The type of a line.</summary>
    public Type LineType { get; }

    /// <summary>The names of a line's compared members.</summary>
    public IReadOnlyList<string> Members => members;

    /// <summary>The names of a line's members no comparison covers.</summary>
    public IReadOnlyList<string> Ignored => ignored;

    /// <summary>The names of a line's own lists.</summary>
    public IReadOnlyList<string> Lists => [.. lists.Select((list) => list.Name)];

    /// <summary>A line's compared members listed with no setter.</summary>
    public IReadOnlyList<string> WithoutSetter => withoutSetter;

    /// <summary>The lists within a line, each followed by those within its own lines, at every depth.</summary>
    internal IReadOnlyList<LinesListed> Nested => [.. lists.SelectMany((list) => list.Lines.Nested.Prepend(list.Lines))];

    /// <summary>Whether the lines <paramref name="current"/> holds differ from those <paramref name="read"/> holds: in number, or in a compared member of a line at the same position.</summary>
    internal abstract bool Changed(object read, object current);
}

/// <summary>A list of lines of <typeparamref name="TLine"/>, with what of a line is compared.</summary>
public sealed class LinesListed<TLine> : LinesListed
{
    private readonly Func<object, IReadOnlyList<TLine>?> lines;
    private readonly List<Func<TLine, object?>> compared = [];

    /// <param name="path">Where the list is.</param>
    /// <param name="lines">The list, read from what holds it.</param>
    internal LinesListed(string path, Func<object, IReadOnlyList<TLine>?> lines)
        : base(path, typeof(TLine)) => this.lines = lines;

    /// <summary>Compares a line's member, which a field can change through <paramref name="set"/>.</summary>
    /// <param name="name">The member's name, or a dotted path to it.</param>
    /// <param name="value">The member, read from a line.</param>
    /// <param name="set">Sets the member on a line; none where it has no setter.</param>
    public LinesListed<TLine> Member<TValue>(string name, Func<TLine, TValue> value, Action<TLine, TValue>? set = null)
    {
        Compare(name, value);
        if (set is null)
            withoutSetter.Add(name);
        return this;
    }

    /// <summary>Names members of a line that no comparison covers.</summary>
    public LinesListed<TLine> Ignore(params string[] names)
    {
        ignored.AddRange(names);
        return this;
    }

    /// <summary>Compares a list each line holds, line by line, with what <paramref name="listing"/> lists of its lines.</summary>
    /// <param name="name">The list's name on a line.</param>
    /// <param name="inner">The list, read from a line.</param>
    /// <param name="listing">Lists the compared and ignored members of the list's lines, and their own lists.</param>
    public LinesListed<TLine> Lines<TInner>(string name, Func<TLine, IReadOnlyList<TInner>?> inner, Action<LinesListed<TInner>> listing)
    {
        // The record's own members are listed as a line's at no path, so its lists are named alone.
        LinesListed<TInner> listed = new(Path.Length is 0 ? name : Path + "[]." + name, (line) => inner((TLine)line));
        listing(listed);
        lists.Add((name, listed));
        return this;
    }

    /// <summary>Compares <paramref name="value"/> under <paramref name="name"/>.</summary>
    internal void Compare<TValue>(string name, Func<TLine, TValue> value)
    {
        members.Add(name);
        compared.Add((line) => value(line));
    }

    /// <summary>Whether <paramref name="current"/> differs from <paramref name="read"/> in a compared member or in a list.</summary>
    internal bool LineChanged(TLine read, TLine current) =>
        compared.Any((value) => !Equals(value(read), value(current)))
        || lists.Any((list) => list.Lines.Changed(read!, current!));

    /// <inheritdoc/>
    internal override bool Changed(object read, object current) => (lines(read), lines(current)) switch
    {
        (null, null) => false,
        ({ } before, { } now) => before.Count != now.Count || before.Zip(now).Any((pair) => LineChanged(pair.First, pair.Second)),
        _ => true,
    };
}
