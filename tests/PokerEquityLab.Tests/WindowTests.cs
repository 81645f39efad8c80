/*
 * Opens the real MainWindow on Avalonia's headless platform, drives it with simulated clicks,
 * drags and typed text, and reads back visible text, tooltips, style classes and colours. Each
 * test runs its body on the shared session through Session.Dispatch. The input helpers run pending
 * dispatcher jobs so bindings and layout catch up before any assertion. Controls are found in the
 * visual tree among effectively visible elements, by style class, button content or DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using PokerEquity.Core.Equity;
using PokerEquityLab.App;
using PokerEquityLab.App.ViewModels;
using Xunit;

namespace PokerEquityLab.Tests;

/// <summary>The real window with its view model, used with the mouse and keyboard.</summary>
public class WindowTests
{
    /// <summary>
    /// One headless session, started with the app's App class, is shared by every test in this
    /// class.
    /// </summary>
    private static readonly HeadlessUnitTestSession Session = HeadlessUnitTestSession.StartNew(typeof(App.App));

    /// <summary>Opens the window as App does.</summary>
    private static MainWindow Open()
    {
        var window = new MainWindow { DataContext = new MainWindowViewModel() };
        window.Show();
        // Running pending UI jobs completes the first layout before any control is measured or
        // clicked.
        Dispatcher.UIThread.RunJobs();
        return window;
    }

    private static IEnumerable<T> All<T>(Visual root) where T : Visual =>
        root.GetVisualDescendants().OfType<T>().Where(visual => visual.IsEffectivelyVisible);

    private static IEnumerable<string?> Texts(Visual root) => All<TextBlock>(root).Select(text => text.Text);

    private static Button ButtonWith(Visual root, string content) =>
        All<Button>(root).Single(button => button.Content as string == content);

    private static void Press(MainWindow window, Point point)
    {
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        // Running queued jobs lets the bindings and commands that the click triggers settle before
        // the caller asserts.
        Dispatcher.UIThread.RunJobs();
    }

    private static void Click(MainWindow window, Visual target) =>
        Press(window, target.TranslatePoint(new Point(target.Bounds.Width / 2, target.Bounds.Height / 2), window)!.Value);

    private static void Pick(MainWindow window, params string[] cards)
    {
        foreach (var card in cards)
        {
            // Picker buttons carry the pick style class and a CardChoiceViewModel whose Text names
            // the card.
            Click(window, All<Button>(window).Single(button =>
                button.Classes.Contains("pick") && (button.DataContext as CardChoiceViewModel)?.Text == card));
        }
    }

    private static async Task Calculate(MainWindow window)
    {
        Click(window, ButtonWith(window, "Calculate"));
        // The calculation runs asynchronously, so this checks IsCalculating every 10 ms until it
        // is false.
        while (((MainWindowViewModel)window.DataContext!).IsCalculating)
        {
            await Task.Delay(10);
        }
    }

    [Fact]
    public Task PickedCardsShowAndCalculateFillsThePlayerRows() => Session.Dispatch(async () =>
    {
        var window = Open();
        // The picker holds 52 cards, and the range matrix holds 13 × 13 = 169 cells.
        Assert.Equal(52, All<Button>(window).Count(button => button.Classes.Contains("pick")));
        Assert.Equal(169, All<Border>(window.FindControl<ItemsControl>("MatrixHost")!).Count(cell => cell.DataContext is RangeCellViewModel));
        Assert.Contains("Select hands or ranges, then press Calculate.", Texts(window));

        Pick(window, "As", "Ah", "Ks", "Kh", "Qd", "7c", "2h");
        var slots = All<Button>(window).Where(button => button.Classes.Contains("slot")).ToList();
        // There are nine slots: the five board slots come first, then two hole slots for each
        // player. So slots[0] is the first flop card and slots[5] is player 1's first hole card,
        // and each slot shows its suit before its rank.
        Assert.Equal(9, slots.Count);
        Assert.Equal(["♦", "Q"], Texts(slots[0]).Take(2));
        Assert.Equal(["♠", "A"], Texts(slots[5]).Take(2));
        Assert.Contains("used", All<Button>(window).First(button => button.Classes.Contains("pick")).Classes);
        Assert.Contains("Flop", Texts(window));
        Assert.Equal("Flop card 1", ToolTip.GetTip(slots[0]));
        Assert.Equal("As", ToolTip.GetTip(All<Button>(window).First(button => button.Classes.Contains("pick"))));

        // The first ComboBox sets the mode and the second the iteration count; the first TextBox
        // takes the seed.
        var combos = All<ComboBox>(window).ToList();
        combos[0].SelectedItem = CalculationMode.MonteCarlo;
        combos[1].SelectedItem = 10_000;
        Click(window, All<TextBox>(window).First());
        window.KeyTextInput("5");
        Assert.Contains("Random sampling with 10,000 runouts.", Texts(window));
        await Calculate(window);
        Assert.Contains("Equity calculated.", Texts(window));
        Assert.Contains(Texts(window), text => text?.StartsWith("Monte Carlo · 10,000 runouts") == true);
        Assert.Contains("Pair of aces", Texts(window));
        Assert.Single(Texts(window), text => text == "★ leader");
        Assert.Contains(Texts(window), text => text?.StartsWith("Win 9") == true);
        Assert.Contains(Texts(window), text => text?.StartsWith("Player 1 9") == true && text.Contains(" · Player 2 "));

        Click(window, slots[0]);
        // Emptying the first board slot closes up the board, so 7c moves into slot 0, and two
        // cards make an invalid board.
        Click(window, ButtonWith(window, "Empty slot"));
        Assert.Equal(["♣", "7"], Texts(slots[0]).Take(2));
        await Calculate(window);
        Assert.Contains("A board must be empty or hold three, four or five cards.", Texts(window));
        Click(window, ButtonWith(window, "Clear board"));
        Assert.Contains("Preflop", Texts(window));

        // A player added while the calculation runs drops its result.
        var viewModel = (MainWindowViewModel)window.DataContext!;
        // Adding a player while the calculation is still running changes the scenario, so the
        // finished result is dropped and a message is shown instead.
        var running = viewModel.CalculateAsync();
        viewModel.AddPlayerCommand.Execute(null);
        await running;
        Assert.Contains("The scenario changed during the calculation. Press Calculate again.", Texts(window));
        return true;
    }, CancellationToken.None);

    [Fact]
    public Task DraggingAcrossTheMatrixPaintsTheRange() => Session.Dispatch(() =>
    {
        var window = Open();
        var host = window.FindControl<ItemsControl>("MatrixHost")!;
        // Maps a row and column to the centre of that cell, treating the matrix as a 13 × 13 grid
        // that fills the host's bounds.
        Point Cell(int row, int column) =>
            host.TranslatePoint(new Point((column + 0.5) * host.Bounds.Width / 13, (row + 0.5) * host.Bounds.Height / 13), window)!.Value;
        var rangeBox = All<TextBox>(window).Last();

        // A drag from AA across AKs to KK paints all three cells: 6 + 4 + 6 = 16 combos, and 16 /
        // 1326 is about 1.2%.
        window.MouseDown(Cell(0, 0), MouseButton.Left);
        window.MouseMove(Cell(0, 1));
        window.MouseMove(Cell(1, 1));
        window.MouseUp(Cell(1, 1), MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("AA-KK, AKs", rangeBox.Text);
        var aces = All<Border>(host).First(cell => cell.DataContext is RangeCellViewModel { Text: "AA" });
        Assert.Equal(Color.Parse("#FF2FB573"), ((ISolidColorBrush)aces.Background!).Color);
        Assert.Contains("16 combos · 1.2%", Texts(window));
        Assert.Equal("AA", ToolTip.GetTip(aces));

        Assert.Equal("Paint hands with 50% weight (written as :0.5).", ToolTip.GetTip(ButtonWith(window, "50%")));
        Click(window, ButtonWith(window, "50%"));
        // With 50% chosen, pressing AKo adds it at :0.5, and pressing it again at the same weight
        // clears it.
        Press(window, Cell(1, 0));
        Assert.Equal("AA-KK, AKs, AKo:0.5", rangeBox.Text);
        Assert.Contains("50%", Texts(host));
        Press(window, Cell(1, 0));
        Assert.Equal("AA-KK, AKs", rangeBox.Text);
    }, CancellationToken.None);

    [Fact]
    public Task RangeTextButtonsAndFocusFollowTheUser() => Session.Dispatch(() =>
    {
        var window = Open();
        var rangeBox = All<TextBox>(window).Last();
        Click(window, rangeBox);
        // QQ+ is 18 combos and AKs is 4, giving 22, about 1.7% of 1326. Focus stays in the box
        // while typing.
        window.KeyTextInput("QQ+, AKs");
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("22 combos · 1.7%", Texts(window));
        Assert.Same(rangeBox, window.FocusManager!.GetFocusedElement());

        // Clicking a plain label takes keyboard focus away from the text box.
        Click(window, All<TextBlock>(window).Single(text => text.Text == "PRESETS"));
        Assert.IsNotType<TextBox>(window.FocusManager.GetFocusedElement());

        Click(window, rangeBox);
        // The extra x is refused as an unexpected suffix, and the error appears in the window.
        window.KeyTextInput("x");
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(Texts(window), text => text?.Contains("unexpected suffix 'x'") == true);

        // Selecting the second player's row sends the preset, Random and Clear range to that
        // player; Random writes *.
        Click(window, All<ListBoxItem>(window).Last());
        Assert.Equal("QQ+", ToolTip.GetTip(ButtonWith(window, "Big pair")));
        Click(window, ButtonWith(window, "Big pair"));
        Assert.Equal("QQ+", rangeBox.Text);
        Assert.Equal("QQ+", ((MainWindowViewModel)window.DataContext!).Players[1].RangeText);
        Click(window, ButtonWith(window, "Random"));
        Assert.Equal("*", rangeBox.Text);
        Click(window, ButtonWith(window, "Clear range"));
        Assert.Equal(string.Empty, rangeBox.Text);

        // After a third player is added and removed, the selection returns to the first row, so
        // the next picked card goes to player 1's first slot.
        Click(window, ButtonWith(window, "+ Add"));
        Assert.Equal(3, All<ListBoxItem>(window).Count());
        Click(window, All<ListBoxItem>(window).Last());
        Click(window, ButtonWith(window, "- Remove"));
        Assert.Equal(2, All<ListBoxItem>(window).Count());
        var viewModel = (MainWindowViewModel)window.DataContext!;
        Assert.Same(viewModel.Players[0], viewModel.SelectedPlayer);
        Assert.True(All<ListBoxItem>(window).First().IsSelected);
        Pick(window, "5s");
        Assert.Equal("5s", viewModel.Players[0].FirstCard.Text);

        // Clear empties the range that the Top 5% preset has just written.
        Click(window, ButtonWith(window, "Top 5%"));
        Click(window, ButtonWith(window, "Clear"));
        Assert.Equal(string.Empty, rangeBox.Text);
    }, CancellationToken.None);
}
