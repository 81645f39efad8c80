/*
 * A FormatException that also carries the range text token it concerns.
 */
using System;

namespace PokerEquity.Core.Cards;

public sealed class RangeFormatException : FormatException
{
    public RangeFormatException(string message, string token)
        : base(message)
    {
        Token = token;
    }

    public string Token { get; }
}
