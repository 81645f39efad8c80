/*
 * Keeps the state of an equity table with two to ten players, each with two hole-card slots, plus
 * five board slots, a card picker, range presets, weight options and calculation settings. Picked
 * cards go through AssignCard and clearing goes through ClearSlot. Each slot's Card change and
 * each player scenario callback run RefreshDerivedState, which marks used cards, updates hands
 * against the board, clears results and re-queries commands. CalculateAsync takes a snapshot of
 * players and board, runs the calculator on a worker thread and applies the result only if the
 * scenario version has not changed since the start.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using PokerEquity.Core.Cards;
using PokerEquity.Core.Equity;
using PokerEquity.Core.Ranges;
using PokerEquityLab.App.Mvvm;

namespace PokerEquityLab.App.ViewModels;

public sealed class MainWindowViewModel : ObservableObject
{
    public const int MaxPlayers = 10;
    /// <summary>
    /// BoardLabels and BoardDescriptions are parallel arrays: index i gives the label and
    /// description of board slot i. The constructor loops over BoardLabels.Length and reads
    /// BoardDescriptions at the same index, so both arrays need the same length.
    /// </summary>
    private static readonly string[] BoardLabels = ["F1", "F2", "F3", "Trn", "Rvr"];

    private static readonly string[] BoardDescriptions =
        ["Flop card 1", "Flop card 2", "Flop card 3", "Turn", "River"];

    private PlayerViewModel? _selectedPlayer;
    private CardSlotViewModel? _selectedSlot;
    /// <summary>
    /// Holds every slot, board slots first and then each player's two hole slots in the order
    /// players were added. It is used for the single-selection highlight, the duplicate-card lookup
    /// in AssignCard and the used-card set, so it must change whenever Players does.
    /// </summary>
    private readonly List<CardSlotViewModel> _allSlots = new();

    private CalculationMode _mode = CalculationMode.Auto;
    private int _iterations = 200_000;
    /// <summary>
    /// Starts at zero, so SetSelectedWeight(1.0) in the constructor counts as a change and marks
    /// the 1.0 option active.
    /// </summary>
    private double _selectedWeight;
    private string _seedText = string.Empty;
    private bool _isCalculating;
    private bool _hasResults;
    /// <summary>
    /// ClearResults increments this. CalculateAsync reads it before the await and compares it
    /// afterwards to tell whether its result is stale.
    /// </summary>
    private int _scenarioVersion;

    private string _statusMessage = "Select hands or ranges, then press Calculate.";
    private string _summaryText = string.Empty;
    private string _rankingText = string.Empty;

    public MainWindowViewModel()
    {
        // The picker hands each picked card to AssignCard.
        CardPicker = new CardPickerViewModel(AssignCard);
        var boardSlots = new CardSlotViewModel[BoardLabels.Length];
        for (var index = 0; index < BoardLabels.Length; index++)
        {
            var slot = new CardSlotViewModel(
                BoardLabels[index], BoardDescriptions[index], SlotKind.Board, SelectSlot);
            slot.PropertyChanged += OnSlotChanged;
            boardSlots[index] = slot;
            _allSlots.Add(slot);
        }
        BoardSlots = boardSlots;

        Players = new ObservableCollection<PlayerViewModel>();
        Presets = RangePresets.All
            .Select(preset => new RangePresetViewModel(preset, () => ApplyPreset(preset)))
            .ToArray();
        WeightOptions = new[] { 1.0, 0.75, 0.50, 0.25 }
            .Select(weight => new RangeWeightViewModel(weight, SetSelectedWeight))
            .ToArray();

        CalculateCommand = new AsyncRelayCommand(CalculateAsync, null);
        // Add is enabled below MaxPlayers and Remove only above two. RefreshDerivedState
        // re-queries both, so the table keeps between two and ten players.
        AddPlayerCommand = new RelayCommand(AddPlayer, () => Players.Count < MaxPlayers);
        RemovePlayerCommand = new RelayCommand(RemovePlayer, () => Players.Count > 2);
        ClearBoardCommand = new RelayCommand(ClearBoard, null);
        ClearRangesCommand = new RelayCommand(ClearRanges);
        ClearSelectedRangeCommand = new RelayCommand(ClearSelectedRange, () => SelectedPlayer is not null);
        RandomizeCommand = new RelayCommand(GiveRandomRange, () => SelectedPlayer is not null);
        ClearSlotCommand = new RelayCommand(ClearSelectedSlot, () => SelectedSlot?.HasCard == true);

        SetSelectedWeight(1.0);

        // The first AddPlayer selects Player 1 because nothing is selected yet. Player 1 ends up
        // selected, with its first hole card as the active slot.
        AddPlayer();
        AddPlayer();
        SelectPlayer(Players[0]);
        SelectSlot(Players[0].FirstCard);
    }

    public ObservableCollection<PlayerViewModel> Players { get; }
    public IReadOnlyList<CardSlotViewModel> BoardSlots { get; }
    public CardPickerViewModel CardPicker { get; }
    public IReadOnlyList<RangePresetViewModel> Presets { get; }
    public IReadOnlyList<RangeWeightViewModel> WeightOptions { get; }
    public IReadOnlyList<CalculationMode> Modes { get; } =
        [CalculationMode.Auto, CalculationMode.Exact, CalculationMode.MonteCarlo];
    public IReadOnlyList<int> IterationChoices { get; } = [10_000, 50_000, 200_000, 1_000_000, 5_000_000];

    public AsyncRelayCommand CalculateCommand { get; }
    public RelayCommand AddPlayerCommand { get; }
    public RelayCommand RemovePlayerCommand { get; }
    public RelayCommand ClearBoardCommand { get; }
    public RelayCommand ClearRangesCommand { get; }
    public RelayCommand ClearSelectedRangeCommand { get; }
    public RelayCommand RandomizeCommand { get; }
    public RelayCommand ClearSlotCommand { get; }

    public PlayerViewModel? SelectedPlayer
    {
        get => _selectedPlayer;
        set
        {
            // SetProperty returns false when the value is unchanged. In that case the dependent
            // notifications and slot reselection are skipped.
            if (!SetProperty(ref _selectedPlayer, value))
            {
                return;
            }
            OnPropertyChanged(nameof(SelectedRangeEditor));
            OnPropertyChanged(nameof(SelectedPlayerName));
            ClearSelectedRangeCommand.RaiseCanExecuteChanged();
            RandomizeCommand.RaiseCanExecuteChanged();
            if (value is not null)
            {
                // Moving to a player also moves the active slot to one of that player's hole
                // cards.
                SelectSlotForPlayer(value);
            }
        }
    }

    public double SelectedWeight
    {
        get => _selectedWeight;
        private set
        {
            if (!SetProperty(ref _selectedWeight, value))
            {
                return;
            }

            foreach (var option in WeightOptions)
            {
                // A tolerance comparison marks at most one option active. A value that matches
                // none of 1, 0.75, 0.5 and 0.25 leaves all of them inactive.
                option.IsActive = Math.Abs(option.Weight - value) < 0.000_000_001;
            }
        }
    }

    /// <summary>
    /// Returns the weight a press on range cell index should set, so a second press with the same
    /// weight removes the weight again. Example: with 0.5 selected, a cell at 0.5 gets 0.0 and a
    /// cell at 1.0 gets 0.5. With no editor or an index out of range, it returns SelectedWeight.
    /// </summary>
    public double PressWeight(int index)
    {
        var editor = SelectedRangeEditor;
        if (editor is null || index < 0 || index >= editor.Cells.Count)
        {
            return SelectedWeight;
        }

        return Math.Abs(editor.Cells[index].Weight - SelectedWeight) < 0.000_000_001
            ? 0.0
            : SelectedWeight;
    }

    /// <summary>
    /// Out-of-range weights are clamped, so 1.5 becomes 1.0 and -0.2 becomes 0.0.
    /// </summary>
    private void SetSelectedWeight(double weight)
        => SelectedWeight = Math.Clamp(weight, 0.0, 1.0);

    public RangeEditorViewModel? SelectedRangeEditor => _selectedPlayer?.RangeEditor;
    public string SelectedPlayerName => _selectedPlayer?.Name ?? "no player";

    public CardSlotViewModel? SelectedSlot
    {
        get => _selectedSlot;
        private set
        {
            if (SetProperty(ref _selectedSlot, value))
            {
                OnPropertyChanged(nameof(SelectedSlotText));
            }
        }
    }

    public string SelectedSlotText => _selectedSlot?.Description ?? "the first empty slot";

    public CalculationMode Mode
    {
        get => _mode;
        set
        {
            if (SetProperty(ref _mode, value))
            {
                OnPropertyChanged(nameof(ModeHint));
                // Clearing results also bumps _scenarioVersion, so a calculation still running
                // with the old mode or iteration count is discarded.
                ClearResults();
            }
        }
    }

    /// <summary>
    /// The Monte Carlo hint includes _iterations, which is why the Iterations setter also raises
    /// ModeHint.
    /// </summary>
    public string ModeHint => _mode switch
    {
        CalculationMode.Exact => "Every combo and board is enumerated exactly.",
        CalculationMode.MonteCarlo => string.Create(
            CultureInfo.InvariantCulture,
            $"Random sampling with {_iterations:N0} runouts."),
        _ => "Exact enumeration when the scenario is small, otherwise random sampling."
    };

    public int Iterations
    {
        get => _iterations;
        set
        {
            if (SetProperty(ref _iterations, value))
            {
                OnPropertyChanged(nameof(ModeHint));
                ClearResults();
            }
        }
    }

    public string SeedText
    {
        get => _seedText;
        // Null becomes empty text, which ParseSeed turns into no seed.
        set => SetProperty(ref _seedText, value ?? string.Empty);
    }

    public string StatusMessage
    {
        get => _statusMessage;
        private set => SetProperty(ref _statusMessage, value);
    }

    public string SummaryText
    {
        get => _summaryText;
        private set => SetProperty(ref _summaryText, value);
    }

    public bool IsCalculating
    {
        get => _isCalculating;
        private set => SetProperty(ref _isCalculating, value);
    }

    public bool HasResults
    {
        get => _hasResults;
        private set => SetProperty(ref _hasResults, value);
    }

    public string RankingText
    {
        get => _rankingText;
        private set => SetProperty(ref _rankingText, value);
    }

    public string BoardSummary
    {
        get
        {
            var count = BoardCards().Count;
            // Names the street from the number of board cards. One or two cards give "Invalid
            // board (1 card)" or "Invalid board (2 cards)".
            return count switch
            {
                0 => "Preflop",
                3 => "Flop",
                4 => "Turn",
                5 => "River",
                _ => string.Create(
                    CultureInfo.InvariantCulture,
                    $"Invalid board ({count} {(count == 1 ? "card" : "cards")})")
            };
        }
    }

    /// <summary>
    /// Names come from the position at the end of the list. Because RemovePlayer removes only the
    /// last player, removing and then re-adding Player 3 yields "Player 3" again. Both hole slots
    /// are subscribed and registered in _allSlots before the player is added.
    /// </summary>
    private void AddPlayer()
    {
        if (Players.Count >= MaxPlayers)
        {
            return;
        }

        var player = new PlayerViewModel(
            string.Create(CultureInfo.InvariantCulture, $"Player {Players.Count + 1}"),
            OnScenarioChanged, SelectSlot);
        foreach (var slot in new[] { player.FirstCard, player.SecondCard })
        {
            slot.PropertyChanged += OnSlotChanged;
            _allSlots.Add(slot);
        }

        Players.Add(player);
        if (_selectedPlayer is null)
        {
            SelectPlayer(player);
        }
        RefreshDerivedState();
    }

    /// <summary>
    /// Only the last player is removed. Unsubscribing its slots and dropping them from _allSlots
    /// stops them from triggering refreshes and from counting as used cards, so RefreshDerivedState
    /// frees their cards in the picker.
    /// </summary>
    private void RemovePlayer()
    {
        if (Players.Count <= 2)
        {
            return;
        }

        var last = Players[^1];
        var wasSelected = ReferenceEquals(_selectedPlayer, last);
        last.FirstCard.PropertyChanged -= OnSlotChanged;
        last.SecondCard.PropertyChanged -= OnSlotChanged;
        _allSlots.Remove(last.FirstCard);
        _allSlots.Remove(last.SecondCard);
        Players.Remove(last);

        // When the removed player was selected, selection falls back to the first player, which
        // always exists because at least two remain. It is noted before the removal, since the
        // players list clears the selection when its selected item goes.
        if (wasSelected)
        {
            SelectPlayer(Players[0]);
        }
        RefreshDerivedState();
    }

    /// <summary>
    /// Players not in the collection are ignored.
    /// </summary>
    private void SelectPlayer(PlayerViewModel player)
    {
        if (Players.Contains(player))
        {
            SelectedPlayer = player;
        }
    }

    private void SelectSlotForPlayer(PlayerViewModel player)
    {
        // Picks the first empty hole card, or the first card when both are filled. Example: first
        // filled and second empty gives the second card.
        var target = player.FirstCard.IsEmpty
            ? player.FirstCard
            : player.SecondCard.IsEmpty
                ? player.SecondCard
                : player.FirstCard;
        SelectSlot(target);
    }

    private void SelectSlot(CardSlotViewModel slot)
    {
        // Selecting a player's hole card also selects that player; board slots leave the player
        // selection unchanged. The player is selected first, so the slot that a new player picks
        // for itself gives way to this one.
        var owner = Players.FirstOrDefault(player =>
            ReferenceEquals(player.FirstCard, slot) || ReferenceEquals(player.SecondCard, slot));
        if (owner is not null)
        {
            SelectPlayer(owner);
        }

        // Exactly one slot in _allSlots ends up highlighted.
        foreach (var candidate in _allSlots)
        {
            candidate.IsSelected = ReferenceEquals(candidate, slot);
        }

        SelectedSlot = slot;
        ClearSlotCommand.RaiseCanExecuteChanged();
    }

    private void ClearSelectedSlot()
    {
        if (_selectedSlot is not null)
        {
            ClearSlot(_selectedSlot);
        }
    }

    /// <summary>
    /// Board slots are cleared by shifting later cards one place left. Example: clearing Kd from As
    /// Kd 7c 2h leaves As 7c 2h with the river slot empty. Hole cards are cleared in place.
    /// </summary>
    private void ClearSlot(CardSlotViewModel slot)
    {
        if (slot.Kind == SlotKind.Board)
        {
            var index = BoardIndexOf(slot);
            if (index is { } position)
            {
                // Compact the board so the flop can never become discontinuous.
                for (var cursor = position; cursor < BoardSlots.Count - 1; cursor++)
                {
                    BoardSlots[cursor].Card = BoardSlots[cursor + 1].Card;
                }
                BoardSlots[^1].Card = null;
                RefreshDerivedState();
                return;
            }
        }

        // Hole slots and slots not found on the board are cleared directly.
        slot.Clear();
        RefreshDerivedState();
    }

    private void ClearBoard()
    {
        foreach (var slot in BoardSlots)
        {
            slot.Card = null;
        }
        RefreshDerivedState();
    }

    private void ClearRanges()
    {
        foreach (var player in Players)
        {
            // Empty range text is used to clear each player's range.
            player.SetRange(string.Empty);
        }
        RefreshDerivedState();
    }

    private void ClearSelectedRange()
    {
        _selectedPlayer?.SetRange(string.Empty);
        RefreshDerivedState();
    }

    private void GiveRandomRange()
    {
        if (_selectedPlayer is not null)
        {
            // Sets the selected player's range text to "*".
            _selectedPlayer.SetRange("*");
            RefreshDerivedState();
        }
    }

    private void ApplyPreset(RangePreset preset)
    {
        // A preset goes to the selected player, or to the first player when none is selected. With
        // no players, nothing is set.
        var target = _selectedPlayer ?? Players.FirstOrDefault();
        target?.SetRange(preset.Text);
        RefreshDerivedState();
    }

    /// <summary>
    /// A card occupies at most one slot, so the slot already holding the picked card is cleared
    /// first, with compaction on the board. Example: board As Kd 7c with slot 3 (7c) selected, pick
    /// Kd. Kd leaves slot 2, 7c shifts into slot 2, and the target follows 7c, so Kd replaces it,
    /// giving As Kd.
    /// </summary>
    private void AssignCard(Card card)
    {
        var existing = _allSlots.FirstOrDefault(slot => slot.Card == card);
        // Read before clearing, because compaction can move this card to another slot.
        var selectedCard = _selectedSlot?.Card;
        if (existing is not null)
        {
            ClearSlot(existing);
        }

        var target = _selectedSlot;
        // Compacting may have moved the selected board card one slot left, so the card follows it;
        // when the selected slot held the picked card itself, the card goes to the first empty
        // board slot, and no later card is overwritten.
        if (target?.Kind == SlotKind.Board && selectedCard is { } kept && target.Card != kept)
        {
            target = BoardSlots.FirstOrDefault(slot => slot.Card == kept) ?? FirstEmptyBoardSlot();
        }
        // An empty selected board slot is redirected to the first empty board slot, so the board
        // stays packed from the left. Example: selecting the river slot on a flop puts the card on
        // the turn.
        if (target?.Kind == SlotKind.Board && !target.HasCard)
        {
            target = FirstEmptyBoardSlot();
        }
        // With no slot selected, hole cards are filled first in player order, then the board.
        target ??= FirstEmptyHoleCardSlot() ?? FirstEmptyBoardSlot();

        if (target is null)
        {
            StatusMessage = "Every card slot is filled. Clear a slot to continue.";
            return;
        }

        target.Card = card;

        // The active slot moves on after placing a card. A hole card moves to the next empty hole
        // card or else the board; a board card moves to the next empty board slot. When nothing is
        // empty, the slot just filled stays selected.
        var next = target.Kind != SlotKind.Board
            ? FirstEmptyHoleCardSlot() ?? FirstEmptyBoardSlot()
            : FirstEmptyBoardSlot();
        SelectSlot(next ?? target);
        RefreshDerivedState();
    }

    private void OnSlotChanged(object? sender, PropertyChangedEventArgs args)
    {
        if (args.PropertyName == nameof(CardSlotViewModel.Card))
        {
            RefreshDerivedState();
        }
    }

    private void OnScenarioChanged() => RefreshDerivedState();

    private void RefreshDerivedState()
    {
        var board = BoardCards();
        // The picker receives every placed card across board and hole slots.
        CardPicker.MarkUsed(_allSlots.Where(slot => slot.HasCard).Select(slot => slot.Card!.Value));
        foreach (var player in Players)
        {
            player.UpdateHand(board);
        }
        // Any refresh clears results, which also marks an in-flight calculation as stale.
        ClearResults();
        OnPropertyChanged(nameof(BoardSummary));

        CalculateCommand.RaiseCanExecuteChanged();
        AddPlayerCommand.RaiseCanExecuteChanged();
        RemovePlayerCommand.RaiseCanExecuteChanged();
        ClearBoardCommand.RaiseCanExecuteChanged();
        ClearSlotCommand.RaiseCanExecuteChanged();
    }

    private void ClearResults()
    {
        // Every change that clears results also makes a result still being calculated stale.
        _scenarioVersion++;
        HasResults = false;
        SummaryText = string.Empty;
        RankingText = string.Empty;
        foreach (var player in Players)
        {
            player.ClearResult();
        }
    }

    private CardSlotViewModel? FirstEmptyHoleCardSlot()
    {
        foreach (var player in Players)
        {
            if (player.FirstCard.IsEmpty)
            {
                return player.FirstCard;
            }
            if (player.SecondCard.IsEmpty)
            {
                return player.SecondCard;
            }
        }
        return null;
    }

    private CardSlotViewModel? FirstEmptyBoardSlot() => BoardSlots.FirstOrDefault(slot => slot.IsEmpty);

    /// <summary>
    /// Returns null for slots that are not on the board, such as hole cards.
    /// </summary>
    private int? BoardIndexOf(CardSlotViewModel slot)
    {
        for (var index = 0; index < BoardSlots.Count; index++)
        {
            if (ReferenceEquals(BoardSlots[index], slot))
            {
                return index;
            }
        }
        return null;
    }

    /// <summary>
    /// Collects cards in slot order and skips empty slots. Because placement and clearing keep the
    /// board packed from the left, this order matches flop, turn, river.
    /// </summary>
    private List<Card> BoardCards()
    {
        var cards = new List<Card>(BoardSlots.Count);
        foreach (var slot in BoardSlots)
        {
            if (slot.Card is { } card)
            {
                cards.Add(card);
            }
        }
        return cards;
    }

    /// <summary>
    /// Invariant parsing with NumberStyles.Integer accepts an optional sign and surrounding
    /// whitespace. "42" gives 42, while "", "1,000" and "abc" give null.
    /// </summary>
    private int? ParseSeed()
    {
        return int.TryParse(_seedText, NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var seed)
            ? seed
            : null;
    }

    /// <summary>
    /// One- and two-card boards are rejected before any request is built. Player names, ranges and
    /// the board are copied on the calling thread, so the worker sees only the request.
    /// </summary>
    public async Task CalculateAsync()
    {
        var board = BoardCards();
        if (board.Count is not (0 or 3 or 4 or 5))
        {
            StatusMessage = "A board must be empty or hold three, four or five cards.";
            return;
        }

        var specs = new List<PlayerSpec>(Players.Count);
        foreach (var player in Players)
        {
            specs.Add(new PlayerSpec(player.Name, player.Range));
        }

        var request = new EquityRequest
        {
            Players = specs,
            Board = board,
            Mode = _mode,
            Iterations = _iterations,
            Seed = ParseSeed()
        };

        // Captured before the await, so edits made while the worker runs can be detected.
        var scenario = _scenarioVersion;
        IsCalculating = true;
        StatusMessage = "Calculating...";
        try
        {
            // The calculation runs on the thread pool, and the method resumes after the await to
            // check staleness and apply the result.
            var result = await Task.Run(() => EquityCalculator.Calculate(request));
            // A result for cards, ranges, players or settings changed in the meantime is dropped.
            if (scenario != _scenarioVersion)
            {
                StatusMessage = "The scenario changed during the calculation. Press Calculate again.";
                return;
            }

            ApplyResult(result);
        }
        catch (ArgumentException ex)
        {
            ClearResults();
            StatusMessage = ex.Message;
        }
        catch (InvalidOperationException ex)
        {
            ClearResults();
            StatusMessage = ex.Message;
        }
        finally
        {
            // Runs on every path, including the stale-result return and the caught errors.
            IsCalculating = false;
        }
    }

    /// <summary>
    /// Relies on result.Players having the same order and count as Players, since entries are
    /// matched by index. Every player within 1e-12 of the best equity is marked leader, so two
    /// players at 0.5 are both leaders.
    /// </summary>
    private void ApplyResult(EquityResult result)
    {
        double best = double.MinValue;
        foreach (var entry in result.Players)
        {
            best = Math.Max(best, entry.Equity);
        }

        for (var index = 0; index < Players.Count; index++)
        {
            var entry = result.Players[index];
            Players[index].SetResult(entry);
            Players[index].IsLeader = Players.Count > 1 && entry.Equity >= best - 1e-12;
        }

        HasResults = true;
        // Produces, for example, "Monte Carlo · 200,000 runouts · 1.23 s".
        SummaryText = string.Create(
            CultureInfo.InvariantCulture,
            $"{(result.IsExact ? "Exact" : "Monte Carlo")} · {result.Samples:N0} runouts · {result.Elapsed.TotalSeconds:0.00} s");
        // Lists players by equity, highest first, for example "Player 2 61.20% · Player 1 38.80%".
        // OrderByDescending is stable, so tied players keep their seat order.
        RankingText = string.Join(
            " · ",
            result.Players
                .OrderByDescending(player => player.Equity)
                .Select(player => string.Create(
                    CultureInfo.InvariantCulture,
                    $"{player.Name} {player.Equity * 100.0:0.00}%")));
        StatusMessage = "Equity calculated.";
    }
}
