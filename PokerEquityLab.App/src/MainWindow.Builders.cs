/*
 * Builds the window's visual pieces in code rather than markup. A card tile binds its background,
 * centre glyph and two corner ranks to the Suit, SuitGlyph and RankText values of its data item.
 * Two item frames both wrap a stretched ContentPresenter that shows the templated parent's
 * content; one also lays a hidden accent ring over it and registers the ring by name. A separate
 * helper supplies a horizontal row panel for items.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media.Transformation;

namespace PokerEquityLab.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// Card tile: suit-coloured background, a large centre label and the rank
    /// in the top-left and (rotated) bottom-right corners.
    /// </summary>
    private Control BuildCard()
    {
        var card = new Border();
        card.Classes.Add("card");
        // If the SuitBrush resource is missing or is not an IValueConverter, the cast gives null
        // and the binding passes the raw Suit value to Background.
        card.Bind(Border.BackgroundProperty, new Binding("Suit")
        {
            Converter = this.FindResource("SuitBrush") as IValueConverter
        });

        var grid = new Grid();
        card.Child = grid;

        var centre = BuildPip("SuitGlyph", 17d);
        grid.Children.Add(centre);

        // Both corners use the same binding and size; only margin, alignment and rotation tell
        // them apart.
        var topCorner = BuildPip("RankText", 9d);
        topCorner.Margin = new Thickness(2d, 0d, 0d, 0d);
        topCorner.HorizontalAlignment = HorizontalAlignment.Left;
        topCorner.VerticalAlignment = VerticalAlignment.Top;
        grid.Children.Add(topCorner);

        var bottomCorner = BuildPip("RankText", 9d);
        bottomCorner.Margin = new Thickness(0d, 0d, 2d, 0d);
        bottomCorner.HorizontalAlignment = HorizontalAlignment.Right;
        bottomCorner.VerticalAlignment = VerticalAlignment.Bottom;
        // The default transform origin is the element's centre, so the rank flips in place and
        // reads upside down, as on a printed card.
        bottomCorner.RenderTransform = TransformOperations.Parse("rotate(180deg)");
        grid.Children.Add(bottomCorner);

        return card;
    }

    private static TextBlock BuildPip(string path, double fontSize)
    {
        var pip = new TextBlock();
        pip.Classes.Add("pip");
        pip.FontSize = fontSize;
        pip.Bind(TextBlock.TextProperty, new Binding(path));
        return pip;
    }

    /// <summary>
    /// Item frame: the item's content with a hidden accent ring on top.
    /// </summary>
    private static Control BuildRingItem(INameScope scope)
    {
        var panel = new Panel();
        panel.Children.Add(BuildContentPresenter());

        var ring = new Border { Name = "Ring" };
        // Setting Name alone is not enough to find the ring; registering it in the given scope
        // lets the template's own lookup resolve Ring.
        scope.Register("Ring", ring);
        // A resource observable, unlike a one-time lookup, updates the brush whenever Accent
        // changes.
        ring.Bind(Border.BorderBrushProperty, ring.GetResourceObservable("Accent"));
        ring.SetValue(Border.BorderThicknessProperty, new Thickness(2d), BindingPriority.Template);
        ring.SetValue(Border.CornerRadiusProperty, new CornerRadius(8d), BindingPriority.Template);
        // Template priority lets a style triggered by a pseudo-class, or a local value, override
        // this and make the ring visible.
        ring.SetValue(Visual.IsVisibleProperty, false, BindingPriority.Template);
        panel.Children.Add(ring);

        return panel;
    }

    /// <summary>
    /// Item frame that only presents the item's content.
    /// </summary>
    private static Control BuildPlainItem()
    {
        return BuildContentPresenter();
    }

    private static ContentPresenter BuildContentPresenter()
    {
        var presenter = new ContentPresenter();
        // TemplateBinding reads from the templated parent, so this presenter only works inside a
        // ContentControl's template.
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        presenter.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
        presenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
        presenter.SetValue(ContentPresenter.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
        presenter.SetValue(ContentPresenter.VerticalContentAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
        return presenter;
    }

    /// <summary>
    /// Items panel laying its items out in a horizontal row.
    /// </summary>
    private static Panel BuildRowPanel()
    {
        var row = new StackPanel();
        // Template priority lets style setters or local values still change orientation and
        // spacing.
        row.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
        row.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
        return row;
    }
}
