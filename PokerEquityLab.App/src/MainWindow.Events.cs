/*
 * Sizes the window on first open to fit the primary screen, and turns left-button drags over the
 * range matrix into cell painting. A press takes one weight from the view model and paints every
 * cell the captured pointer crosses. Release or capture loss ends the stroke and commits it once.
 * _isPainting and _paintValue carry the stroke between handlers.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using PokerEquityLab.App.ViewModels;

namespace PokerEquityLab.App;

public partial class MainWindow : Window
{
    private bool _isPainting;
    /// <summary>
    /// Chosen at press time and reused for every cell in the stroke.
    /// </summary>
    private double _paintValue;

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        FitToScreen();
    }

    private void FitToScreen()
    {
        var screen = Screens.Primary;
        if (screen == null) return;
        // The size set in XAML is kept when no primary screen exists or TryFit declines.
        if (!WindowFit.TryFit(new Size(Width, Height), ChromeSize(screen.Scaling), screen.WorkingArea,
            screen.Scaling, out var placement)) return;
        Width = placement.ClientSize.Width;
        Height = placement.ClientSize.Height;
        Position = placement.Position;
    }

    private PixelSize ChromeSize(double scaling)
    {
        var frame = FrameSize;
        if (!frame.HasValue) return new PixelSize(16, 40);
        var client = new PixelSize(
            (int)Math.Round(Bounds.Width * scaling), (int)Math.Round(Bounds.Height * scaling));
        return new PixelSize(Math.Max(0, (int)Math.Round(frame.Value.Width - client.Width)),
            Math.Max(0, (int)Math.Round(frame.Value.Height - client.Height)));
    }

    private void OnMatrixPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Control host || DataContext is not MainWindowViewModel vm ||
            vm.SelectedRangeEditor is not { } editor || !e.GetCurrentPoint(host).Properties.IsLeftButtonPressed) return;
        int index = GetCellIndex(host, e);
        if (index < 0) return;
        _paintValue = vm.PressWeight(index);
        _isPainting = true;
        editor.PaintCell(index, _paintValue);
        // Capture keeps move and release events on the matrix after the pointer leaves it.
        e.Pointer.Capture(host);
    }

    private void OnMatrixPointerMoved(object? sender, PointerEventArgs e)
    {
        if (!_isPainting || sender is not Control host || DataContext is not MainWindowViewModel vm ||
            vm.SelectedRangeEditor is not { } editor) return;
        int index = GetCellIndex(host, e);
        if (index >= 0) editor.PaintCell(index, _paintValue);
    }

    private void OnMatrixPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        FinishPainting();
        e.Pointer.Capture(null);
    }

    private void OnMatrixPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e) => FinishPainting();

    private void FinishPainting()
    {
        // Release followed by capture loss would otherwise commit the same stroke twice.
        if (!_isPainting) return;
        _isPainting = false;
        if (DataContext is MainWindowViewModel vm && vm.SelectedRangeEditor is { } editor) editor.CommitPaint();
    }

    private static int GetCellIndex(Control host, PointerEventArgs e)
    {
        var p = e.GetPosition(host);
        return MatrixHitTest.GetCellIndex(p.X, p.Y, host.Bounds.Width, host.Bounds.Height);
    }
}
