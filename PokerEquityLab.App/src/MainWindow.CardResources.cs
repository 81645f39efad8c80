/*
 * Registers value converters and code-built data templates in the window's resources so that cards
 * and card slots can be drawn from view models. The card-face template layers a dashed placeholder
 * under a suit-coloured card, and two bound flags decide which layer is visible. The slot template
 * wraps that face in a button that selects the slot. Every template builds a new control tree for
 * each item, and its bindings resolve against that item's data context.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media.Transformation;
using PokerEquityLab.App.Converters;
using PokerEquityLab.App.ViewModels;

namespace PokerEquityLab.App;

public partial class MainWindow : Window
{
    private void AddCardResources()
    {
        // One converter instance is both stored as a resource and captured by the card-face
        // template, so both use the same object.
        var suitBrush = new SuitToBrushConverter();
        Resources["WeightToBrush"] = new WeightToBrushConverter();
        Resources["WeightToTextBrush"] = new WeightToTextBrushConverter();
        Resources["SuitBrush"] = suitBrush;
        Resources["EquityBrush"] = new EquityToBrushConverter();

        // The factory ignores its parameters; the controls it builds get their data only through
        // bindings.
        var cardFace = new FuncDataTemplate<CardSlotViewModel>((_, _) => BuildCardFace(suitBrush));
        Resources["CardFaceTemplate"] = cardFace;
        // The slot template captures cardFace, so cardFace has to be created first.
        Resources["CardSlotTemplate"] = new FuncDataTemplate<CardSlotViewModel>((_, _) => BuildCardSlot(cardFace));
        Resources["PaletteCardTemplate"] = new FuncDataTemplate<CardChoiceViewModel>((_, _) => BuildCard());
    }

    private static Control BuildCardFace(IValueConverter suitBrush)
    {
        var emptySlot = new Grid();
        // The empty layer and the card layer are shown by separate bindings, IsEmpty and HasCard.
        emptySlot.Bind(Visual.IsVisibleProperty, new Binding("IsEmpty"));

        var slotFill = new Border();
        // The resource observable keeps the fill following the "SlotFill" resource when that
        // resource changes.
        slotFill.Bind(Border.BackgroundProperty, slotFill.GetResourceObservable("SlotFill"));
        slotFill.CornerRadius = new CornerRadius(6);
        emptySlot.Children.Add(slotFill);

        var outline = new Rectangle();
        outline.Bind(Shape.StrokeProperty, outline.GetResourceObservable("Line"));
        outline.StrokeThickness = 1;
        // The outline dashes run 3 units on and 2 off, and the radius of 6 matches the fill's
        // corners.
        outline.StrokeDashArray = new AvaloniaList<double> { 3, 2 };
        outline.RadiusX = 6;
        outline.RadiusY = 6;
        emptySlot.Children.Add(outline);

        var placeholder = new TextBlock();
        placeholder.Classes.Add("muted");
        placeholder.Bind(TextBlock.TextProperty, new Binding("Label"));
        placeholder.HorizontalAlignment = HorizontalAlignment.Center;
        placeholder.VerticalAlignment = VerticalAlignment.Center;
        emptySlot.Children.Add(placeholder);

        var card = new Border();
        card.Classes.Add("card");
        card.Bind(Visual.IsVisibleProperty, new Binding("HasCard"));
        // The card background comes from Suit through the shared suit converter.
        card.Bind(Border.BackgroundProperty, new Binding("Suit") { Converter = suitBrush });

        var suitPip = new TextBlock();
        suitPip.Classes.Add("pip");
        suitPip.FontSize = 28;
        suitPip.Bind(TextBlock.TextProperty, new Binding("SuitGlyph"));

        var topRank = new TextBlock();
        topRank.Classes.Add("pip");
        topRank.FontSize = 12;
        topRank.Bind(TextBlock.TextProperty, new Binding("RankText"));
        topRank.Margin = new Thickness(4, 1, 0, 0);
        topRank.HorizontalAlignment = HorizontalAlignment.Left;
        topRank.VerticalAlignment = VerticalAlignment.Top;

        var bottomRank = new TextBlock();
        bottomRank.Classes.Add("pip");
        bottomRank.FontSize = 12;
        bottomRank.Bind(TextBlock.TextProperty, new Binding("RankText"));
        bottomRank.Margin = new Thickness(0, 0, 4, 1);
        bottomRank.HorizontalAlignment = HorizontalAlignment.Right;
        bottomRank.VerticalAlignment = VerticalAlignment.Bottom;
        // Turning the bottom rank 180 degrees mirrors the top-left corner index, as on a printed
        // card.
        bottomRank.RenderTransform = TransformOperations.Parse("rotate(180deg)");

        card.Child = new Grid { Children = { suitPip, topRank, bottomRank } };

        // The card is added after emptySlot, so it is drawn on top of it.
        return new Panel { Children = { emptySlot, card } };
    }

    private static Control BuildCardSlot(IDataTemplate cardFace)
    {
        var button = new Button();
        button.Classes.Add("slot");
        // The "selected" style class is added or removed as IsSelected changes.
        button.BindClass("selected", new Binding("IsSelected"), null);
        button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        // A path-less binding passes the slot view model itself as content, and cardFace then
        // renders that content.
        button.Bind(ContentControl.ContentProperty, new Binding());
        button.ContentTemplate = cardFace;
        button.Bind(ToolTip.TipProperty, new Binding("Description"));
        return button;
    }
}
