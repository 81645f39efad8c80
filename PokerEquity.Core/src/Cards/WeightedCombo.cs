/*
 * Pairs one combo with its weight, with value equality over both.
 */
namespace PokerEquity.Core.Cards;

public readonly record struct WeightedCombo(Combo Combo, double Weight);
