/*
 * Keeps the grid of pattern cells and a range text in step through the getter and setter
 * delegates. Refresh pulls text into cell weights. PaintCell changes cells locally and marks them
 * dirty, and CommitPaint writes rebuilt text back through the setter. _isSyncing stops re-entry:
 * the setter's owner calls Refresh, which returns at once while a commit or clear is in progress.
 */
using PokerEquity.Core.Cards;

namespace PokerEquityLab.App.ViewModels;

public sealed class RangeEditorViewModel
{
    private readonly Func<string> _getText;
    private readonly Action<string> _setText;
    private bool _isSyncing;
    private bool _isDirty;

    public RangeEditorViewModel(Func<string> getText, Action<string> setText)
    {
        _getText = getText;
        _setText = setText;
        // Cell i holds the pattern FromMatrixIndex(i), so Cells indices line up with those of
        // ToMatrixWeights and BuildText.
        Cells = Enumerable.Range(0, HandPattern.MatrixCellCount)
            .Select(index => new RangeCellViewModel(HandPattern.FromMatrixIndex(index)))
            .ToArray();
    }

    public IReadOnlyList<RangeCellViewModel> Cells { get; }

    public void Refresh()
    {
        if (_isSyncing) { return; }
        _isSyncing = true;
        try
        {
            // Text that fails to parse shows an empty grid, without touching the text itself.
            var parsed = RangeParser.TryParse(_getText(), out var range, out _) ? range : PokerRange.Empty;
            var weights = RangeParser.ToMatrixWeights(parsed);
            for (var index = 0; index < Cells.Count; index++)
            {
                Cells[index].Weight = weights[index];
            }
        }
        finally
        {
            _isSyncing = false;
        }
    }

    public void ClearAll()
    {
        _isSyncing = true;
        try
        {
            foreach (var cell in Cells) { cell.Weight = 0; }
            _setText(string.Empty);
        }
        finally
        {
            _isSyncing = false;
        }
    }

    public void PaintCell(int index, double weight)
    {
        // The call is ignored while syncing or for an index out of range. Repainting a cell with
        // its current weight leaves the dirty flag unset.
        if (_isSyncing || index < 0 || index >= Cells.Count) { return; }
        var cell = Cells[index];
        if (Math.Abs(cell.Weight - weight) < 1e-9) { return; }
        cell.Weight = weight;
        _isDirty = true;
    }

    public void CommitPaint()
    {
        // Dirty is cleared before writing, so a commit with no paint since the last one does
        // nothing.
        if (!_isDirty || _isSyncing) { return; }
        _isDirty = false;
        _isSyncing = true;
        try
        {
            _setText(BuildText(Cells.Select(cell => cell.Weight).ToArray()));
        }
        finally
        {
            _isSyncing = false;
        }
    }

    private static string BuildText(double[] weights)
    {
        // When every cell has weight 1, the whole text collapses to "*".
        if (weights.All(weight => Math.Abs(weight - 1d) < 1e-9)) { return "*"; }

        var parts = new List<string>();

        // Pairs: collapse each run of consecutive pairs sharing one weight.
        var diagonals = Enumerable.Range(0, HandPattern.MatrixSide).Select(row => row * HandPattern.MatrixSide + row).ToArray();
        // Walks the diagonal cells in order and extends each run while the next cell has the same
        // weight (within 1e-9). Unpainted pairs are skipped and break runs.
        for (var start = 0; start < diagonals.Length;)
        {
            var weight = weights[diagonals[start]];
            if (weight <= 0) { start++; continue; }
            var end = start;
            while (end + 1 < diagonals.Length && Math.Abs(weights[diagonals[end + 1]] - weight) < 1e-9)
            {
                end++;
            }
            var topRank = HandPattern.FromMatrixIndex(diagonals[start]).High;
            var bottomRank = HandPattern.FromMatrixIndex(diagonals[end]).Low;
            // A lone pair is written as one pattern, and a run as "first-last" of its pairs in
            // matrix order.
            var pair = end == 0 && start > 0
                ? $"{Rank(bottomRank)}{Rank(bottomRank)}+"
                : start == end ? $"{Rank(topRank)}{Rank(topRank)}" : $"{Rank(topRank)}{Rank(topRank)}-{Rank(bottomRank)}{Rank(bottomRank)}";
            parts.Add(WithWeight(pair, weight));
            start = end + 1;
        }

        // Non-pair cells are listed one by one in matrix order, with no collapsing into runs.
        for (var index = 0; index < weights.Length; index++)
        {
            var pattern = HandPattern.FromMatrixIndex(index);
            if (pattern.IsPair || weights[index] <= 0) { continue; }
            parts.Add(WithWeight(pattern.ToString(), weights[index]));
        }

        return string.Join(", ", parts);
    }

    /// <summary>
    /// A weight of 1 leaves the text bare; any other weight appends ":w" with up to two decimals.
    /// For example, AKs at 0.5 gives "AKs:0.5".
    /// </summary>
    private static string WithWeight(string text, double weight)
        => Math.Abs(weight - 1d) < 1e-9 ? text : FormattableString.Invariant($"{text}:{weight:0.##}");

    private static char Rank(Rank rank) => CardText.RankChar(rank);
}
