namespace PokerEquity.Core.Cards;

/// <summary>
/// A playing card encoded as a 0..51 id: id = ((rank - 2) * 4) + suit, suits in alphabetical
/// order (clubs, diamonds, hearts, spades). id % 4 is the suit and id / 4 the rank index, so
/// suit comparisons are plain masks and a distinct-card bitmask fits in one ulong.
/// </summary>
public readonly struct Card : IEquatable<Card>, IComparable<Card>
{
    /// <summary>Size of a deck.</summary>
    public const int Count = 52;

    /// <summary>
    /// Built once so Deck hands out the same 52 instances, indexed by id.
    /// </summary>
    private static readonly Card[] DeckCards = CreateDeck();

    /// <summary>Creates a card from its 0..51 id.</summary>
    public Card(byte id)
    {
        // Ids of 52 and above would set bits past 51, outside the single-ulong mask of the deck.
        if (id >= Count)
        {
            throw new ArgumentOutOfRangeException(nameof(id), id, "Card id must be in the range 0..51.");
        }

        Id = id;
    }

    /// <summary>The 0..51 id (id = ((rank - 2) * 4) + suit).</summary>
    public byte Id { get; }

    /// <summary>Rank, Two through Ace.</summary>
    public Rank Rank => (Rank)((Id >> 2) + (int)Rank.Two);

    /// <summary>Suit; ordering follows the alphabetical order "clubs diamonds hearts spades".</summary>
    public Suit Suit => (Suit)(Id & 3);

    /// <summary>Zero-based rank index, 0..12 with Two = 0.</summary>
    public int RankIndex => Id >> 2;

    /// <summary>True for diamonds and hearts.</summary>
    public bool IsRed => Suit is Suit.Diamonds or Suit.Hearts;

    /// <summary>Single-bit mask for this card, 1 &lt;&lt; Id, for fast used-card and combo tracking.</summary>
    public ulong Mask => 1UL << Id;

    /// <summary>All 52 cards, indexed by id.</summary>
    public static IReadOnlyList<Card> Deck => DeckCards;

    /// <summary>Returns the card with the given 0..51 id; throws when the id is out of range.</summary>
    public static Card FromId(int id)
    {
        if (id < 0 || id >= Count)
        {
            throw new ArgumentOutOfRangeException(nameof(id), id, "Card id must be in the range 0..51.");
        }

        return new Card((byte)id);
    }

    /// <summary>Creates a card from a rank and suit; throws for an invalid rank.</summary>
    public static Card Create(Rank rank, Suit suit)
    {
        // Suit is not range-checked; a suit outside 0..3 either shifts the id into another rank or
        // is rejected by the constructor when the id passes 51.
        if (rank < Rank.Two || rank > Rank.Ace)
        {
            throw new ArgumentOutOfRangeException(nameof(rank), rank, "Rank must be between Two and Ace.");
        }

        // For example, the Ace of spades gives (14 - 2) * 4 + 3 = 51, the highest id.
        return new Card((byte)(((int)rank - 2) * 4 + (int)suit));
    }

    /// <summary>Parses card notation such as "As" or "Qd" (see <see cref="CardText.Parse(string)"/>).</summary>
    public static Card Parse(string text)
    {
        return CardText.Parse(text);
    }

    /// <summary>Tries to parse a card token; returns false for an unrecognized string.</summary>
    public static bool TryParse(string text, out Card card)
    {
        return CardText.TryParse(text, out card);
    }

    /// <summary>Short card notation, e.g. "As".</summary>
    public override string ToString()
    {
        return CardText.Format(this);
    }

    /// <summary>Value equality by id.</summary>
    public bool Equals(Card other) => Id == other.Id;

    /// <summary>Value equality against any object; false when the object is not a <see cref="Card"/>.</summary>
    public override bool Equals(object? obj) => obj is Card card && Equals(card);

    /// <summary>Hash code derived from the card id.</summary>
    public override int GetHashCode() => Id;

    /// <summary>Orders cards by id, i.e. by rank and then suit.</summary>
    public int CompareTo(Card other) => Id.CompareTo(other.Id);

    /// <summary>Value equality.</summary>
    public static bool operator ==(Card left, Card right) => left.Equals(right);

    /// <summary>Value inequality.</summary>
    public static bool operator !=(Card left, Card right) => !left.Equals(right);

    /// <summary>Less than by id (rank, then suit).</summary>
    public static bool operator <(Card left, Card right) => left.Id < right.Id;

    /// <summary>Greater than by id (rank, then suit).</summary>
    public static bool operator >(Card left, Card right) => left.Id > right.Id;

    /// <summary>Less than or equal by id (rank, then suit).</summary>
    public static bool operator <=(Card left, Card right) => left.Id <= right.Id;

    /// <summary>Greater than or equal by id (rank, then suit).</summary>
    public static bool operator >=(Card left, Card right) => left.Id >= right.Id;

    private static Card[] CreateDeck()
    {
        var deck = new Card[Count];
        for (int id = 0; id < Count; id++)
        {
            deck[id] = new Card((byte)id);
        }

        return deck;
    }
}

/// <summary>Card rank; the numeric value is the rank (2..14).</summary>
public enum Rank
{
    /// <summary>Two, the lowest rank.</summary>
    Two = 2,
    /// <summary>Three.</summary>
    Three,
    /// <summary>Four.</summary>
    Four,
    /// <summary>Five.</summary>
    Five,
    /// <summary>Six.</summary>
    Six,
    /// <summary>Seven.</summary>
    Seven,
    /// <summary>Eight.</summary>
    Eight,
    /// <summary>Nine.</summary>
    Nine,
    /// <summary>Ten.</summary>
    Ten,
    /// <summary>Jack.</summary>
    Jack,
    /// <summary>Queen.</summary>
    Queen,
    /// <summary>King.</summary>
    King,
    /// <summary>Ace, the highest rank.</summary>
    Ace,
}

/// <summary>Card suit; the values are the suit indices placed in the low two bits of a card id.</summary>
public enum Suit
{
    /// <summary>Clubs.</summary>
    Clubs,
    /// <summary>Diamonds.</summary>
    Diamonds,
    /// <summary>Hearts.</summary>
    Hearts,
    /// <summary>Spades.</summary>
    Spades,
}
