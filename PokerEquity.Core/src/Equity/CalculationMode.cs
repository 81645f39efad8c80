namespace PokerEquity.Core.Equity;

/// <summary>How the probabilities were obtained.</summary>
public enum CalculationMode
{
    /// <summary>Picked automatically from the size of the problem.</summary>
    Auto,

    /// <summary>Every possible run-out was simulated.</summary>
    Exact,

    /// <summary>A random sample of run-outs.</summary>
    MonteCarlo,
}
