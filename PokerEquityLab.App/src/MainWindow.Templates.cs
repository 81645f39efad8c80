/*
 * Builds, in code, the Avalonia item templates and items panels for the window's card palette,
 * chip row, 13-column hand grid and preset list. Each template ignores its item argument and wires
 * its controls through bindings, so the values come from the DataContext Avalonia assigns to each
 * generated control. Every read of one of these properties creates a new template instance.
 * Resource keys such as PaletteCardTemplate, WeightToBrush and CellEdge are looked up from this
 * window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace PokerEquityLab.App;

public partial class MainWindow : Window
{
    // --------------------------------------------------------- Palette card picker

    public IDataTemplate PaletteCardButtonTemplate => new FuncDataTemplate<object>((_, _) =>
    {
        var button = new Button();
        button.Classes.Add("pick");
        // The "used" style class is added while IsUsed is true and removed when it turns false.
        button.BindClass("used", new Binding("IsUsed"), null);
        button.Bind(Button.CommandProperty, new Binding("ChooseCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("Text"));
        // A path-less Binding makes the palette item itself the button's content, so the
        // ContentTemplate below can render it.
        button.Bind(ContentControl.ContentProperty, new Binding());
        // The "as" cast leaves ContentTemplate null if the resource is missing or is not an
        // IDataTemplate.
        button.ContentTemplate = this.FindResource("PaletteCardTemplate") as IDataTemplate;
        return button;
    });

    // --------------------------------------------------------- Chips

    public ITemplate<Panel?> ChipRowPanel => new FuncTemplate<Panel?>(() => new StackPanel
    {
        Orientation = Orientation.Horizontal,
        Spacing = 5,
    });

    public IDataTemplate ChipButtonTemplate => new FuncDataTemplate<object>((_, _) =>
    {
        var button = new Button();
        button.Classes.Add("ghost");
        button.Classes.Add("tiny");
        // The "active" class follows IsActive, so the selected chip can be styled differently.
        button.BindClass("active", new Binding("IsActive"), null);
        button.Bind(ContentControl.ContentProperty, new Binding("Name"));
        button.Bind(Button.CommandProperty, new Binding("ApplyCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("Hint"));
        return button;
    });

    // --------------------------------------------------------- Hand grid (13 x 13)

    public ITemplate<Panel?> MatrixGridPanel => new FuncTemplate<Panel?>(() => new UniformGrid
    {
        Columns = 13,
    });

    public IDataTemplate MatrixCellTemplate => new FuncDataTemplate<object>((_, _) =>
    {
        var border = new Border();
        // WeightToBrush maps the cell's Weight to its fill. WeightToTextBrush is used for the hand
        // label below, so the text colour follows the same weight.
        border.Bind(Border.BackgroundProperty, new Binding("Weight")
        {
            Converter = this.FindResource("WeightToBrush") as IValueConverter,
        });
        // GetResourceObservable keeps the border brush updated if the CellEdge resource changes,
        // rather than reading it once.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("CellEdge"));
        border.BorderThickness = new Thickness(1);
        border.Bind(ToolTip.TipProperty, new Binding("Text"));

        // The Panel overlays its children, so the centred hand text and the small bottom-right
        // label share one cell.
        var panel = new Panel();
        border.Child = panel;

        var hand = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        hand.Bind(TextBlock.TextProperty, new Binding("Text"));
        hand.Bind(TextBlock.ForegroundProperty, new Binding("Weight")
        {
            Converter = this.FindResource("WeightToTextBrush") as IValueConverter,
        });
        panel.Children.Add(hand);

        var combos = new TextBlock
        {
            FontSize = 9,
            Margin = new Thickness(0, 0, 2, 1),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
        };
        // WeightLabel shows in the lower-right corner, 2 units in from the right edge and 1 up
        // from the bottom.
        combos.Bind(TextBlock.TextProperty, new Binding("WeightLabel"));
        combos.Bind(TextBlock.ForegroundProperty, combos.GetResourceObservable("Muted"));
        panel.Children.Add(combos);

        return border;
    });

    // --------------------------------------------------------- Presets

    public ITemplate<Panel?> PresetWrapPanel => new FuncTemplate<Panel?>(() => new WrapPanel());

    public IDataTemplate PresetButtonTemplate => new FuncDataTemplate<object>((_, _) =>
    {
        var button = new Button();
        button.Classes.Add("ghost");
        // The right and bottom margins space the buttons apart as the WrapPanel wraps them onto
        // new rows.
        button.Margin = new Thickness(0, 0, 5, 5);
        button.Bind(ContentControl.ContentProperty, new Binding("Name"));
        button.Bind(Button.CommandProperty, new Binding("ApplyCommand"));
        button.Bind(ToolTip.TipProperty, new Binding("Text"));
        return button;
    });
}
