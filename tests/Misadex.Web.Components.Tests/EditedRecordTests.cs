/*
 * Checks EditedRecord against a small order model. The Record helper lists every member of Order
 * except its memo. EditedRecordMembers.EveryBindableMemberIsListed is expected to pass on that
 * listing, and to fail, naming the member, on each deliberately faulty listing or copy. Changed is
 * traced through single edits to the copy. Order, Address and their line types have deep Copy
 * methods, so the edited copy shares no object with what was read unless a case asks for that.
 */
using Misadex.Web.Components.Fields;
using Misadex.Web.Components.Testing;
using Xunit;

namespace Misadex.Web.Components.Tests;

public sealed class EditedRecordTests
{
    [Fact]
    public void EveryBindableMemberIsListed()
    {
        var read = Order.Read();

        // Memo is the one member of Order the helper does not list, so ignoring it completes the
        // listing; the copy is deep, so no line object is shared.
        EditedRecordMembers.EveryBindableMemberIsListed(Record(read, read.Copy()).Ignore(nameof(Order.Memo)), withSetters: true);
    }

    [Theory]
    [InlineData("neither compared nor ignored", "Memo")]
    [InlineData("no such member", "Nickname")]
    [InlineData("settable members of its own", "Address")]
    [InlineData("shallow copy", "Lines[]")]
    [InlineData("a section's lines shared", "Address.Lines[]")]
    [InlineData("no setter", "Memo")]
    [InlineData("a line's member with no setter", "Lines[].Amount")]
    public void AFaultInTheListingFailsNamingTheMember(string fault, string member)
    {
        var read = Order.Read();
        // Each case breaks one thing: Memo left unlisted; an ignored name that Order lacks;
        // Address compared whole though Street and Town inside it are settable; a copy whose Lines
        // is a new list of the same OrderLine objects; address lines shared through
        // Copy(sharingAddressLines: true); Memo compared with no setter; or a line's Amount listed
        // with no setter.
        var record = fault switch
        {
            "neither compared nor ignored" => Record(read, read.Copy()),
            "no such member" => Record(read, read.Copy()).Ignore(nameof(Order.Memo), "Nickname"),
            "settable members of its own" => new EditedRecord<Order>(read, read.Copy())
                .Member(nameof(Order.Address), (order) => order.Address, (order, value) => order.Address = value)
                .Ignore(nameof(Order.Customer), nameof(Order.Memo), nameof(Order.Lines)),
            "shallow copy" => Record(read, new Order { Customer = read.Customer, Address = read.Address.Copy(), Lines = [.. read.Lines] })
                .Ignore(nameof(Order.Memo)),
            "a section's lines shared" => Record(read, read.Copy(sharingAddressLines: true)).Ignore(nameof(Order.Memo)),
            "no setter" => Record(read, read.Copy()).Member(nameof(Order.Memo), (order) => order.Memo),
            _ => Record(read, read.Copy(), amountSettable: false).Ignore(nameof(Order.Memo)),
        };

        var failure = Assert.ThrowsAny<Xunit.Sdk.XunitException>(() => EditedRecordMembers.EveryBindableMemberIsListed(record, withSetters: true));

        // The name must stand as a whole word: a space before it, then at most one full stop or
        // comma, then a space or the end of the message. So for «Lines[]», a message holding only
        // « Lines[].Amount» does not match.
        Assert.Matches(" " + System.Text.RegularExpressions.Regex.Escape(member) + "[.,]?( |$)", failure.Message);
    }

    [Theory]
    [InlineData("nothing", false)]
    [InlineData("the memo, which is ignored", false)]
    [InlineData("the customer", true)]
    [InlineData("a line's amount", true)]
    [InlineData("a line's part", true)]
    [InlineData("the number of lines", true)]
    public void ChangedSaysWhetherAComparedMemberChanged(string change, bool changed)
    {
        var read = Order.Read();
        var current = read.Copy();
        var record = Record(read, current).Ignore(nameof(Order.Memo));

        // Only the memo edit leaves every compared value equal. Setting the first line's amount to
        // 3 changes that line's compared Amount and also the derived Total, from 2 to 3. Adding an
        // empty line makes the lists' counts 1 and 2, while Total stays 2.
        switch (change)
        {
            case "the memo, which is ignored": current.Memo = "Call first"; break;
            case "the customer": current.Customer = "Charles Babbage"; break;
            case "a line's amount": current.Lines[0].Amount = 3m; break;
            case "a line's part": current.Lines[0].Parts[0].Name = "Gear"; break;
            case "the number of lines": current.Lines.Add(new OrderLine()); break;
        }

        Assert.Equal(changed, record.Changed);
    }

    /// <summary>An order's record, every member listed but its memo.</summary>
    private static EditedRecord<Order> Record(Order read, Order current, bool amountSettable = true) =>
        new EditedRecord<Order>(read, current)
            .Member(nameof(Order.Customer), (order) => order.Customer, (order, value) => order.Customer = value)
            .Member("Address.Street", (order) => order.Address.Street, (order, value) => order.Address.Street = value)
            .Member("Address.Town", (order) => order.Address.Town, (order, value) => order.Address.Town = value)
            .Lines("Address.Lines", (order) => order.Address.Lines, (line) => line
                .Member(nameof(AddressLine.Text), (each) => each.Text, (each, value) => each.Text = value))
            .Derived(nameof(Order.Total), (order) => order.Total)
            .Lines(nameof(Order.Lines), (order) => order.Lines, (line) => line
                .Member(nameof(OrderLine.Item), (each) => each.Item, (each, value) => each.Item = value)
                .Member(nameof(OrderLine.Amount), (each) => each.Amount, amountSettable ? (each, value) => each.Amount = value : null)
                .Ignore(nameof(OrderLine.Note))
                .Lines(nameof(OrderLine.Parts), (each) => each.Parts, (part) => part
                    .Member(nameof(Part.Name), (each) => each.Name, (each, value) => each.Name = value)));

    public sealed class Order
    {
        public string Customer { get; set; } = string.Empty;

        public Address Address { get; set; } = new();

        public string? Memo { get; set; }

        public List<OrderLine> Lines { get; set; } = [];

        /// <summary>
        /// Sum of the lines' amounts, which is 2 for the order Read builds; Record compares it as a
        /// derived value.
        /// </summary>
        public decimal Total => Lines.Sum((line) => line.Amount);

        public static Order Read() => new()
        {
            Customer = "Ada Lovelace",
            Address = new() { Street = "St James's Square", Town = "London", Lines = [new() { Text = "No. 12" }] },
            Lines = [new() { Item = "Engine", Amount = 2m, Parts = [new() { Name = "Wheel" }] }],
        };

        /// <summary>
        /// Builds new OrderLine and Part objects, so edits to the copy's lines never reach what was
        /// read; only the address lines can be shared, and only on request.
        /// </summary>
        public Order Copy(bool sharingAddressLines = false) => new()
        {
            Customer = Customer,
            Address = Address.Copy(sharingAddressLines),
            Memo = Memo,
            Lines = [.. Lines.Select((line) => new OrderLine
            {
                Item = line.Item,
                Amount = line.Amount,
                Note = line.Note,
                Parts = [.. line.Parts.Select((part) => new Part { Name = part.Name })],
            })],
        };
    }

    public sealed class Address
    {
        public string Street { get; set; } = string.Empty;

        public string Town { get; set; } = string.Empty;

        public List<AddressLine> Lines { get; set; } = [];

        /// <summary>
        /// With sharingLines, the copy gets a new list that holds the same AddressLine objects.
        /// </summary>
        public Address Copy(bool sharingLines = false) => new()
        {
            Street = Street,
            Town = Town,
            Lines = sharingLines ? [.. Lines] : [.. Lines.Select((line) => new AddressLine { Text = line.Text })],
        };
    }

    public sealed class AddressLine
    {
        public string Text { get; set; } = string.Empty;
    }

    public sealed class OrderLine
    {
        public string Item { get; set; } = string.Empty;

        public decimal Amount { get; set; }

        public string? Note { get; set; }

        public List<Part> Parts { get; set; } = [];
    }

    public sealed class Part
    {
        public string Name { get; set; } = string.Empty;
    }
}
