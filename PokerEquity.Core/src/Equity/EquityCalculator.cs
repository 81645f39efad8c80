/*
 * Computes each player's pot equity and win, tie and lose fractions for a set of ranges and a
 * partial board. Calculate validates the request, builds one RangeSelector per player, estimates
 * the exact sample count and then either enumerates every combo assignment and board completion or
 * samples random deals. Both paths run in parallel, and each worker fills its own Tally array,
 * which is merged into the totals only after all workers finish. EvaluateRunout is the shared
 * scoring step, and every figure is finally divided by the total weight recorded for the first
 * player.
 */
using System.Diagnostics;
using PokerEquity.Core.Cards;
using PokerEquity.Core.Evaluation;

namespace PokerEquity.Core.Equity;

/// <summary>
/// Calculates the equity of each player in an <see cref="EquityRequest"/>.
///
/// Small scenarios are calculated exactly by enumerating every possible runout.
/// Larger scenarios fall back to a parallel Monte Carlo simulation.
/// </summary>
public static class EquityCalculator
{
    /// <summary>
    /// Hard ceiling on the estimate; a request that forces exact mode is still refused above it.
    /// </summary>
    private const long ExactSafetyLimit = 2_000_000_000L;

    /// <summary>
    /// The number of samples an exact calculation would walk, useful for showing the
    /// user an estimate before they commit to a long run.
    /// </summary>
    public static double EstimateExactSamples(EquityRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        double holeCombinations = 1;
        foreach (PlayerSpec player in request.Players)
        {
            // Math.Max keeps an empty range from zeroing the product; combos that share cards are
            // not removed, so the product can exceed the pairings actually playable.
            holeCombinations *= Math.Max(1, player.Range.ComboCount);
        }

        int remaining = 5 - request.Board.Count;
        double runouts = 1;
        // Only players pinned to a single combo, as TryGetSingleCombo reports, remove known cards
        // from the deck; other players' cards vary per combo.
        int deckRemaining = Card.Count - request.Board.Count - CountUsedHoleCards(request);
        // The two loops compute a binomial coefficient as a falling product divided by a
        // factorial: with 45 cards left and 2 to deal, 45 * 44 / 2 = 990 board completions.
        for (int i = 0; i < remaining; i++)
        {
            runouts *= Math.Max(1, deckRemaining - i);
        }

        for (int i = 2; i <= remaining; i++)
        {
            runouts /= i;
        }

        // Kept in double because the product of several range sizes and runouts can pass the range
        // of an integer.
        return holeCombinations * runouts;
    }

    public static EquityResult Calculate(EquityRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        request.Validate();

        var stopwatch = Stopwatch.StartNew();
        var selectors = new RangeSelector[request.Players.Count];
        for (int i = 0; i < selectors.Length; i++)
        {
            selectors[i] = new RangeSelector(request.Players[i].Range);
        }

        double estimatedExact = EstimateExactSamples(request);
        // The default branch picks exact enumeration only when the estimate fits within the
        // request's MaxExactSamples.
        bool useExact = request.Mode switch
        {
            CalculationMode.Exact => true,
            CalculationMode.MonteCarlo => false,
            _ => estimatedExact <= request.MaxExactSamples,
        };

        if (useExact && estimatedExact > ExactSafetyLimit)
        {
            throw new InvalidOperationException(
                $"An exact calculation would need about {estimatedExact:N0} samples, " +
                $"which exceeds the limit of {ExactSafetyLimit:N0}. Use Monte Carlo instead.");
        }

        Tally[] totals = CreateTallies(selectors.Length);
        long runouts = useExact
            ? RunExact(request, selectors, totals)
            : RunMonteCarlo(request, selectors, totals);

        // Every runout adds the same weight to every player's tally, so the first player's Weight
        // is the total sampled weight for all players.
        double samples = totals[0].Weight;
        // Zero when every combination collided with the board or other hands, or when every weight
        // was zero.
        if (samples <= 0)
        {
            throw new InvalidOperationException(
                "The scenario produced no playable runouts. Check that the ranges do not conflict with the board.");
        }

        var players = new PlayerEquity[request.Players.Count];
        for (int p = 0; p < players.Length; p++)
        {
            Tally tally = totals[p];
            players[p] = new PlayerEquity(
                request.Players[p].Name,
                tally.Equity / samples,
                tally.Win / samples,
                tally.Tie / samples,
                tally.Lose / samples);
        }

        stopwatch.Stop();
        // runouts counts evaluated boards, not their weights, and is reported alongside the mode
        // that ran.
        return new EquityResult(players, runouts, useExact, stopwatch.Elapsed);
    }

    private static int CountUsedHoleCards(EquityRequest request)
    {
        int count = 0;
        foreach (PlayerSpec player in request.Players)
        {
            if (EquityRequest.TryGetSingleCombo(player, out _))
            {
                count += 2;
            }
        }

        return count;
    }

    /// <summary>
    /// Tally is a class, so each slot needs its own instance; a bare array would hold nulls.
    /// </summary>
    private static Tally[] CreateTallies(int count)
    {
        var tallies = new Tally[count];
        for (int i = 0; i < count; i++)
        {
            tallies[i] = new Tally();
        }

        return tallies;
    }

    private static long RunExact(EquityRequest request, RangeSelector[] selectors, Tally[] totals)
    {
        int boardCount = request.Board.Count;
        int unknownBoardCards = 5 - boardCount;

        ulong boardMask = 0;
        foreach (Card card in request.Board)
        {
            boardMask |= card.Mask;
        }

        // Parallelise by splitting on the first player's hand. Each worker owns its own
        // tallies and its own stack space, which avoids any synchronisation in the hot loop.
        WeightedCombo[] firstEntries = selectors[0].Entries.ToArray();
        // Capped by the first player's combo count so no worker is left without work, and at least
        // one worker even when that list is empty.
        int workerCount = Math.Max(1, Math.Min(Environment.ProcessorCount, firstEntries.Length));
        var partials = new ExactWorker[workerCount];
        Card[] knownBoard = [.. request.Board];

        Parallel.For(0, workerCount, worker =>
        {
            var exact = new ExactWorker(selectors.Length, knownBoard, boardCount, unknownBoardCards);
            // Entries are striped round-robin: with 3 workers and 7 entries, worker 0 takes
            // indexes 0, 3 and 6, worker 1 takes 1 and 4, worker 2 takes 2 and 5.
            for (int index = worker; index < firstEntries.Length; index += workerCount)
            {
                WeightedCombo entry = firstEntries[index];
                // A combo with no weight, or one holding a board card, contributes nothing and is
                // skipped.
                if (entry.Weight <= 0 || (entry.Combo.Mask & boardMask) != 0)
                {
                    continue;
                }

                exact.Chosen[0] = entry.Combo;
                // The used mask now holds the board and the first hand, and the running weight
                // starts at that combo's weight.
                RecurseExact(selectors, 1, boardMask | entry.Combo.Mask, entry.Weight, unknownBoardCards, exact);
            }

            // Each worker writes only its own slot, so no locking is needed; the merge below reads
            // the slots after Parallel.For returns.
            partials[worker] = exact;
        });

        long runouts = 0;
        foreach (ExactWorker partial in partials)
        {
            runouts += partial.Runouts;
            for (int p = 0; p < totals.Length; p++)
            {
                totals[p].Merge(partial.Tallies[p]);
            }
        }

        return runouts;
    }

    /// <summary>
    /// Assigns a combo to each player depth first, skipping combos that share a card with the board
    /// or an earlier hand; the weight passed down is the product of the chosen combos' weights, and
    /// once every player holds a hand the board is completed. Chosen is overwritten level by level,
    /// which relies on the worker owning it.
    /// </summary>
    private static void RecurseExact(
        RangeSelector[] selectors,
        int playerIndex,
        ulong used,
        double weight,
        int unknownBoardCards,
        ExactWorker exact)
    {
        if (playerIndex == selectors.Length)
        {
            EnumerateBoardExact(exact, 0, unknownBoardCards, used, weight);
            return;
        }

        foreach (WeightedCombo entry in selectors[playerIndex].Entries)
        {
            if (entry.Weight <= 0 || (entry.Combo.Mask & used) != 0)
            {
                continue;
            }

            exact.Chosen[playerIndex] = entry.Combo;
            RecurseExact(selectors, playerIndex + 1, used | entry.Combo.Mask, weight * entry.Weight, unknownBoardCards, exact);
        }
    }

    /// <summary>
    /// Picks the missing board cards in rising card id order starting from startId, so each set of
    /// cards is visited once as a combination rather than once per ordering.
    /// </summary>
    private static void EnumerateBoardExact(ExactWorker exact, int startId, int needed, ulong used, double weight)
    {
        if (needed == 0)
        {
            // By now Buffer holds the full five-card board: the known cards plus the ones written
            // during this descent.
            EvaluateRunout(exact.Chosen, exact.Buffer.AsSpan(0, 5), exact.Tallies, weight);
            exact.Runouts++;
            return;
        }

        int boardCount = exact.BoardCount;
        int unknown = exact.UnknownBoardCards;
        // Fills slots left to right: with 3 known cards and 2 unknown, the first pick (needed 2)
        // goes to slot 3 and the second (needed 1) to slot 4.
        int slot = boardCount + (unknown - needed);

        for (int cardId = startId; cardId < Card.Count; cardId++)
        {
            // Treats bit cardId of the used mask as the card Card.FromId(cardId), matching the
            // masks built from Card.Mask.
            ulong bit = 1UL << cardId;
            if ((used & bit) != 0)
            {
                continue;
            }

            exact.Buffer[slot] = Card.FromId(cardId);
            EnumerateBoardExact(exact, cardId + 1, needed - 1, used | bit, weight);
        }
    }

    private static long RunMonteCarlo(EquityRequest request, RangeSelector[] selectors, Tally[] totals)
    {
        int iterations = Math.Max(1, request.Iterations);
        // Without a seed the tick count is used, so unseeded runs differ from one another.
        int seed = request.Seed ?? Environment.TickCount;
        // Never more workers than iterations, so each worker receives at least one sample.
        int workers = Math.Max(1, Math.Min(Environment.ProcessorCount, iterations));

        var workerTallies = new Tally[workers][];
        var workerRunouts = new long[workers];
        int unknownBoardCards = 5 - request.Board.Count;

        ulong knownBoardMask = 0;
        foreach (Card card in request.Board)
        {
            knownBoardMask |= card.Mask;
        }

        Parallel.For(0, workers, worker =>
        {
            // Each worker's stream depends only on the seed and its index, so workers draw
            // different deals.
            var random = new Random(seed + worker * 7919);
            Tally[] tallies = CreateTallies(selectors.Length);
            var chosen = new Combo[selectors.Length];
            var board = new Card[5];
            // Spreads the remainder over the first workers: 10 iterations on 4 workers gives 3, 3,
            // 2 and 2.
            int share = iterations / workers + (worker < iterations % workers ? 1 : 0);
            long playable = 0;

            for (int sample = 0; sample < share; sample++)
            {
                // Each sample starts from the known board alone; hole cards and dealt cards are
                // added per sample.
                ulong used = knownBoardMask;
                bool collisionFree = true;
                for (int p = 0; p < selectors.Length; p++)
                {
                    // When a hand clashes with the board or an earlier hand the whole sample is
                    // dropped uncounted, so each deal keeps the chance exact enumeration gives it
                    // and playable can end up below the share.
                    if (!selectors[p].TrySelect(used, random, out Combo combo))
                    {
                        collisionFree = false;
                        break;
                    }

                    chosen[p] = combo;
                    used |= combo.Mask;
                }

                if (!collisionFree)
                {
                    continue;
                }

                DealBoard(request.Board, board, unknownBoardCards, used, random);
                // Each playable Monte Carlo sample counts with weight 1.
                EvaluateRunout(chosen, board, tallies, 1);
                playable++;
            }

            // Per-worker array slots again avoid locking; the totals are merged in worker order
            // after the loop.
            workerTallies[worker] = tallies;
            workerRunouts[worker] = playable;
        });

        long runouts = 0;
        for (int worker = 0; worker < workers; worker++)
        {
            runouts += workerRunouts[worker];
            Tally[] partial = workerTallies[worker];
            for (int p = 0; p < totals.Length; p++)
            {
                totals[p].Merge(partial[p]);
            }
        }

        return runouts;
    }

    /// <summary>
    /// Copies the known board into the first slots and fills the rest at random from the cards not
    /// in <paramref name="used"/>, no card twice.
    /// </summary>
    private static void DealBoard(IReadOnlyList<Card> knownBoard, Card[] board, int unknownBoardCards, ulong used, Random random)
    {
        for (int i = 0; i < knownBoard.Count; i++)
        {
            board[i] = knownBoard[i];
        }

        for (int slot = knownBoard.Count; slot < knownBoard.Count + unknownBoardCards; slot++)
        {
            Card card;
            // Draws until it finds a card not in used; this ends as long as at least one card
            // remains free.
            do
            {
                card = Card.FromId(random.Next(Card.Count));
            }
            while ((used & card.Mask) != 0);

            // Marks the card so later slots of the same board cannot draw it again.
            used |= card.Mask;
            board[slot] = card;
        }
    }

    /// <summary>Scores a complete runout and adds the weighted result to each player's tally.</summary>
    private static void EvaluateRunout(Combo[] chosen, ReadOnlySpan<Card> board, Tally[] tallies, double weight)
    {
        // Holds the player's two hole cards followed by the board, rebuilt for each player.
        Span<Card> seven = stackalloc Card[7];
        Span<int> scores = stackalloc int[chosen.Length];

        int bestScore = -1;
        int bestCount = 0;

        for (int p = 0; p < chosen.Length; p++)
        {
            seven[0] = chosen[p].First;
            seven[1] = chosen[p].Second;
            board.CopyTo(seven[2..]);
            // Evaluates only the filled part, so a five-card board gives a seven-card hand.
            int score = HandEvaluator.Evaluate(seven[..(2 + board.Length)]);
            scores[p] = score;

            if (score > bestScore)
            {
                bestScore = score;
                bestCount = 1;
            }
            else if (score == bestScore)
            {
                bestCount++;
            }
        }

        // Splits the pot among the best hands: if two of three players tie with weight 1, each
        // gets 0.5 equity and a tie, and the third records a loss.
        double shared = weight / bestCount;
        for (int p = 0; p < chosen.Length; p++)
        {
            Tally tally = tallies[p];
            // Every player's Weight grows by the same amount, which lets Calculate divide by the
            // first player's Weight.
            tally.Weight += weight;

            if (scores[p] != bestScore)
            {
                tally.Lose += weight;
                continue;
            }

            tally.Equity += shared;
            if (bestCount == 1)
            {
                tally.Win += weight;
            }
            else
            {
                tally.Tie += weight;
            }
        }
    }

    /// <summary>
    /// Weighted accumulators for one player; the fields are summed in place and merged across
    /// workers.
    /// </summary>
    private sealed class Tally
    {
        public double Win;
        public double Tie;
        public double Lose;
        public double Equity;
        public double Weight;

        public void Merge(Tally other)
        {
            Win += other.Win;
            Tie += other.Tie;
            Lose += other.Lose;
            Equity += other.Equity;
            Weight += other.Weight;
        }
    }

    /// <summary>
    /// Per-worker scratch state for exact enumeration: tallies, the combos chosen so far, a
    /// five-card board buffer and a runout counter, never shared between threads.
    /// </summary>
    private sealed class ExactWorker
    {
        public ExactWorker(int playerCount, Card[] knownBoard, int boardCount, int unknownBoardCards)
        {
            Tallies = CreateTallies(playerCount);
            Chosen = new Combo[playerCount];
            Buffer = new Card[5];
            BoardCount = boardCount;
            UnknownBoardCards = unknownBoardCards;
            // The known board is copied once here, because enumeration only writes the slots from
            // BoardCount upward.
            for (int i = 0; i < knownBoard.Length; i++)
            {
                Buffer[i] = knownBoard[i];
            }
        }

        public Tally[] Tallies { get; }
        public Combo[] Chosen { get; }
        public Card[] Buffer { get; }
        public int BoardCount { get; }
        public int UnknownBoardCards { get; }
        public long Runouts;
    }
}
