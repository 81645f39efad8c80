/*
 * Drives MainWindowViewModel through its commands as the window would: picking cards into slots,
 * typing and painting ranges, presets, adding and removing players, and calculating. xUnit creates
 * a new class instance for each test, so every test starts from a fresh view model with two
 * players and the first player selected.
 */
using PokerEquity.Core.Cards;
using PokerEquity.Core.Equity;
using PokerEquityLab.App.ViewModels;
using Xunit;

namespace PokerEquityLab.Tests;

public class ViewModelTests
{
    private readonly MainWindowViewModel _vm = new();

    private void Pick(params string[] cards)
    {
        foreach (var card in cards)
        {
            // Finds the picker choice by its card text and runs its ChooseCommand, as a click on
            // that card would.
            _vm.CardPicker.Cards.Single(choice => choice.Text == card).ChooseCommand.Execute(null);
        }
    }

    private bool IsUsed(string card) => _vm.CardPicker.Cards.Single(choice => choice.Text == card).IsUsed;

    [Fact]
    public void PickedCardsFillHoleCardsThenTheBoard()
    {
        // Picks fill player 1's two hole slots, then player 2's, then the board from the left. Two
        // board cards make an invalid board.
        Pick("As", "Ah", "Ks", "Kh", "Qd", "7c");
        Assert.Equal("AsAh", _vm.Players[0].RangeText);
        Assert.Equal("KsKh", _vm.Players[1].RangeText);
        Assert.Equal(["Qd", "7c", "", "", ""], _vm.BoardSlots.Select(slot => slot.Text));
        Assert.Equal("Invalid board (2 cards)", _vm.BoardSummary);
        Assert.True(IsUsed("As"));

        // A card picked again moves to the selected slot, and the board closes up behind it.
        _vm.BoardSlots[2].SelectCommand.Execute(null);
        Pick("Qd");
        Assert.Equal(["7c", "Qd", "", "", ""], _vm.BoardSlots.Select(slot => slot.Text));

        // Clearing the first board slot frees 7c in the picker and shifts Qd to the left.
        _vm.BoardSlots[0].SelectCommand.Execute(null);
        _vm.ClearSlotCommand.Execute(null);
        Assert.Equal(["Qd", "", "", "", ""], _vm.BoardSlots.Select(slot => slot.Text));
        Assert.False(IsUsed("7c"));

        _vm.Players[0].SecondCard.SelectCommand.Execute(null);
        _vm.ClearSlotCommand.Execute(null);
        // With one hole card left, the player's range is every combo that holds As, 51 of them.
        Assert.Equal("As", _vm.Players[0].RangeText);
        Assert.Equal(51, _vm.Players[0].Range.ComboCount);

        _vm.ClearBoardCommand.Execute(null);
        Assert.Equal("Preflop", _vm.BoardSummary);
        Assert.False(IsUsed("Qd"));
    }

    [Fact]
    public void TypedRangeFillsTheMatrixAndSummary()
    {
        var player = _vm.SelectedPlayer!;
        player.RangeText = "QQ+, AKs:50";
        // QQ+ is 18 combos, and AKs at 50% adds 4 × 0.5 = 2, so the total is 20 of 1326 combos,
        // about 1.5%.
        Assert.Equal("20 combos · 1.5%", player.RangeSummary);
        Assert.Equal(1, _vm.SelectedRangeEditor!.Cells[0].Weight);
        Assert.Equal("50%", _vm.SelectedRangeEditor.Cells[1].WeightLabel);
        Assert.False(player.HasRangeError);

        // A parse error empties the range and sets every matrix cell to zero, and the error text
        // names the bad token.
        player.RangeText = "QQ+, AKx";
        Assert.True(player.HasRangeError);
        Assert.Contains("AKx", player.RangeError);
        Assert.True(player.Range.IsEmpty);
        Assert.All(_vm.SelectedRangeEditor.Cells, cell => Assert.Equal(0, cell.Weight));
    }

    [Fact]
    public void PaintingWritesTheRangeText()
    {
        var editor = _vm.SelectedRangeEditor!;
        // Cells 0, 14 and 1 are AA, KK and AKs. PressWeight gives the weight each press paints,
        // and CommitPaint writes the range text.
        foreach (var index in new[] { 0, 14, 1 })
        {
            editor.PaintCell(index, _vm.PressWeight(index));
        }
        editor.CommitPaint();
        Assert.Equal("AA-KK, AKs", _vm.SelectedPlayer!.RangeText);

        // Choosing 25% makes it the active weight, so painting cell 13, AKo, writes :0.25.
        _vm.WeightOptions.Single(option => option.Name == "25%").ApplyCommand.Execute(null);
        Assert.True(_vm.WeightOptions[3].IsActive);
        editor.PaintCell(13, _vm.PressWeight(13));
        editor.CommitPaint();
        Assert.Equal("AA-KK, AKs, AKo:0.25", _vm.SelectedPlayer.RangeText);

        // Pressing a cell that already holds the chosen weight clears it.
        Assert.Equal(0, _vm.PressWeight(13));
        editor.PaintCell(13, 0);
        editor.CommitPaint();
        Assert.Equal("AA-KK, AKs", _vm.SelectedPlayer.RangeText);
    }

    [Fact]
    public void PresetsRandomAndClearSetRanges()
    {
        _vm.Presets.Single(preset => preset.Name == "Big pair").ApplyCommand.Execute(null);
        Assert.Equal("QQ+", _vm.Players[0].RangeText);
        // Selecting a slot of player 2 also selects that player, so Random and the range clear act
        // on player 2 alone.
        _vm.Players[1].FirstCard.SelectCommand.Execute(null);
        _vm.RandomizeCommand.Execute(null);
        Assert.Equal(1326, _vm.Players[1].Range.ComboCount);

        _vm.ClearSelectedRangeCommand.Execute(null);
        Assert.True(_vm.Players[1].Range.IsEmpty);
        Assert.Equal("QQ+", _vm.Players[0].RangeText);
        _vm.ClearRangesCommand.Execute(null);
        Assert.All(_vm.Players, player => Assert.Equal(string.Empty, player.RangeText));
    }

    [Fact]
    public void PlayersStayBetweenTwoAndTen()
    {
        Assert.False(_vm.RemovePlayerCommand.CanExecute(null));
        // Two players is the minimum and MaxPlayers, ten, is the maximum; the tenth player is
        // named Player 10.
        for (var count = 2; count < MainWindowViewModel.MaxPlayers; count++)
        {
            _vm.AddPlayerCommand.Execute(null);
        }
        Assert.Equal("Player 10", _vm.Players[^1].Name);
        Assert.False(_vm.AddPlayerCommand.CanExecute(null));

        // Removing the selected last player returns its picked card to the deck and moves the
        // selection back to the first player.
        _vm.Players[^1].FirstCard.SelectCommand.Execute(null);
        Pick("2c");
        _vm.RemovePlayerCommand.Execute(null);
        Assert.Equal(9, _vm.Players.Count);
        Assert.Same(_vm.Players[0], _vm.SelectedPlayer);
        Assert.False(_vm.CardPicker.Cards.Single(choice => choice.Text == "2c").IsUsed);
    }

    [Fact]
    public async Task CalculateShowsEquitiesOrTheProblem()
    {
        // Problems appear in StatusMessage instead of being thrown. The first one is the
        // calculator's ArgumentException message, including the parameter name.
        await _vm.CalculateAsync();
        Assert.Equal("The range of 'Player 1' is empty. (Parameter 'Players')", _vm.StatusMessage);

        Pick("As", "Ah", "Ks", "Kh", "Qd");
        await _vm.CalculateAsync();
        Assert.Equal("A board must be empty or hold three, four or five cards.", _vm.StatusMessage);

        // Qd, 7c and 2h make a flop, and the fixed seed makes the second run repeat the first
        // equity exactly.
        Pick("7c", "2h");
        _vm.Mode = CalculationMode.MonteCarlo;
        _vm.Iterations = 10_000;
        _vm.SeedText = "5";
        await _vm.CalculateAsync();
        Assert.Equal("Equity calculated.", _vm.StatusMessage);
        Assert.StartsWith("Monte Carlo · 10,000 runouts", _vm.SummaryText);
        Assert.StartsWith("Player 1 9", _vm.RankingText);
        Assert.True(_vm.Players[0].IsLeader);
        Assert.False(_vm.Players[1].IsLeader);
        Assert.Equal("Pair of aces", _vm.Players[0].HandText);
        Assert.StartsWith("Win 9", _vm.Players[0].DetailsText);

        var equity = _vm.Players[0].Equity;
        await _vm.CalculateAsync();
        Assert.Equal(equity, _vm.Players[0].Equity);
    }
}
