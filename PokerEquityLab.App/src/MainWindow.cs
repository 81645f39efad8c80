/*
 * Builds the main window of a Texas Hold'em equity calculator entirely in code: window settings, a
 * set of styles, and a fixed 1412 by 952 layout of header, board bar, workspace and status bar
 * that a Viewbox shrinks when the window is smaller. Most controls get their data through bindings
 * with no explicit source, so they read and write whatever view model arrives as the window's
 * DataContext. Card resources must be registered before the tree is built, because the builder
 * methods look up templates and a converter by key as they run. A name scope collects the range
 * matrix host, whose pointer handlers drive painting in the matrix, while a tunnelling press
 * handler on the window dismisses the soft keyboard.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using Avalonia.VisualTree;
using PokerEquityLab.App.ViewModels;

namespace PokerEquityLab.App;

public partial class MainWindow : Window
{
    /// <summary>
    /// The whole visual tree is built before the press handler is added, so the window has its
    /// content by the time any input arrives.
    /// </summary>
    public MainWindow()
    {
        // Because the handler below is added with the Tunnel strategy, the window sees each press
        // before any child does, so buttons or list items that mark the press handled cannot stop
        // the keyboard from being hidden.
        InitializeComponent();

        // Clicking anywhere in the window (but not on text boxes) hides the
        // soft keyboard, so it can be dismissed after typing a range.
        AddHandler(PointerPressedEvent, OnWindowPointerPressed, RoutingStrategies.Tunnel);
    }

    /// <summary>
    /// Builds the window by hand rather than loading markup, and the order of steps matters:
    /// resources first, then styles, then the tree, then the name scope. The scope object is
    /// created up front and passed down so that CreateRangePanel can register the matrix host while
    /// the tree is still being built; only after that is it attached to the window and completed,
    /// which closes it to further registrations.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Width = 1440;
        Height = 980;
        MinWidth = 960;
        MinHeight = 600;
        CanResize = true;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Icon = new WindowIcon(AssetLoader.Open(new Uri("avares://PokerEquityLab.App/Assets/app.png")));
        Title = "PokerEquity Lab";
        this[!BackgroundProperty] = new DynamicResourceExtension("AppBackground");

        // Registered before the tree is built, which looks these keys up.
        AddCardResources();

        AddStyles();

        Content = new Viewbox
        {
            Margin = new Thickness(14),
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            Child = new Grid
            {
                Width = 1412,
                Height = 952,
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                Children =
                {
                    CreateHeader(),
                    CreateBoardBar(),
                    CreateWorkspace(nameScope),
                    CreateStatusBar(),
                },
            },
        };

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Adds the window-level styles that the builders below rely on through class names such as
    /// pip, card, slot, pick, ghost and active. Where two styles set the same property on one
    /// control, the style added later takes precedence, so the order of these Add calls decides how
    /// combined states look.
    /// </summary>
    private void AddStyles()
    {
        // Text with the pip class gets a font fallback chain; the first listed family that is
        // installed and has the glyph is used. Its ink comes from the CardInk resource through a
        // dynamic lookup, so it follows any later change to that resource.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("pip"))
        {
            Setters =
            {
                new Setter(TextBlock.FontFamilyProperty, new FontFamily("Segoe UI Symbol, Segoe UI, DejaVu Sans")),
                new Setter(TextBlock.FontWeightProperty, FontWeight.Bold),
                new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("CardInk")),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center),
                new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            },
        });

        // A Border with the card class draws its face, edge and corners from dynamic resources, so
        // a theme change restyles every card without rebuilding the tree.
        Styles.Add(new Style(x => x.OfType<Border>().Class("card"))
        {
            Setters =
            {
                new Setter(Border.BackgroundProperty, new DynamicResourceExtension("CardFace")),
                new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("CardEdge")),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.CornerRadiusProperty, new CornerRadius(6)),
            },
        });

        // Slot buttons replace the whole button template with whatever BuildRingItem returns, and
        // that template receives the template name scope. The two Ring styles that follow can only
        // find their target if that template registers a Border named Ring in the scope it is
        // given.
        Styles.Add(new Style(x => x.OfType<Button>().Class("slot"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 46d),
                new Setter(Layoutable.HeightProperty, 64d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<Button>((_, scope) => BuildRingItem(scope))),
            },
        });

        // Shows the Ring part of a slot that also carries the selected class. This style only sets
        // IsVisible to true, so it depends on Ring being hidden by default inside the template.
        Styles.Add(new Style(x => x.OfType<Button>().Class("slot").Class("selected").Template().OfType<Border>().Name("Ring"))
        {
            Setters =
            {
                new Setter(Visual.IsVisibleProperty, true),
            },
        });

        // Hovering a slot shows its Ring at half opacity. This style is added after the selected
        // one, so a selected slot under the pointer also draws its Ring at 0.5 rather than at full
        // strength.
        Styles.Add(new Style(x => x.OfType<Button>().Class("slot").Class(":pointerover").Template().OfType<Border>().Name("Ring"))
        {
            Setters =
            {
                new Setter(Visual.IsVisibleProperty, true),
                new Setter(Visual.OpacityProperty, 0.5),
            },
        });

        // Pick buttons are the small 32 by 46 card buttons with a one-unit margin. BuildPlainItem
        // ignores the template name scope, so these buttons have no named parts for styles to
        // reach into.
        Styles.Add(new Style(x => x.OfType<Button>().Class("pick"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 32d),
                new Setter(Layoutable.HeightProperty, 46d),
                new Setter(Layoutable.MarginProperty, new Thickness(1)),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate<Button>((_, _) => BuildPlainItem())),
            },
        });

        // Dims a pick button to 0.72 opacity while the pointer is over it, as the hover cue.
        Styles.Add(new Style(x => x.OfType<Button>().Class("pick").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(Visual.OpacityProperty, 0.72),
            },
        });

        // Marks a pick card as used at 0.2 opacity. This style comes after the hover style, so a
        // used card under the pointer stays at 0.2 instead of rising to 0.72.
        Styles.Add(new Style(x => x.OfType<Button>().Class("pick").Class("used"))
        {
            Setters =
            {
                new Setter(Visual.OpacityProperty, 0.2),
            },
        });

        // An active ghost button fills with the Accent resource and uses bold text. Its foreground
        // is a fixed colour literal rather than a resource, so it does not change when the theme
        // resources change.
        Styles.Add(new Style(x => x.OfType<Button>().Class("ghost").Class("active"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("Accent")),
                new Setter(TemplatedControl.ForegroundProperty, new ImmutableSolidColorBrush(Color.Parse("#07130C"))),
                new Setter(TemplatedControl.FontWeightProperty, FontWeight.Bold),
            },
        });

        // The tiny variant shrinks a ghost button's padding to 9 by 3 and its font to 11.
        Styles.Add(new Style(x => x.OfType<Button>().Class("ghost").Class("tiny"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(9, 3)),
                new Setter(TemplatedControl.FontSizeProperty, 11d),
            },
        });

        // Applies to every ListBoxItem in the window, including the player rows. Padding is
        // removed so the row grid controls its own inset, and each item gets a 4-unit gap below
        // it.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>())
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(8)),
            },
        });

        // Reaches into the template of a selected item and sets the ContentPresenter background to
        // AccentSoft, so the selection highlight comes from this window's resources rather than
        // from the theme.
        Styles.Add(new Style(x => x.OfType<ListBoxItem>().Class(":selected").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new DynamicResourceExtension("AccentSoft")),
            },
        });
    }

    /// <summary>
    /// Header row with the title on the left and the calculation controls on the right. It is
    /// static because it looks up no resources; its bindings have no source and resolve later
    /// against the DataContext the window passes down.
    /// </summary>
    private static Border CreateHeader() => new Border
    {
        [Grid.RowProperty] = 0,
        Classes = { "panel" },
        Padding = new Thickness(14, 10),
        Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new StackPanel
                {
                    // The title and subtitle share the star column, so long text cannot push the
                    // controls in the Auto column off the edge.
                    Spacing = 2,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock { Classes = { "title" }, Text = "PokerEquity Lab" },
                        new TextBlock { Classes = { "subtitle" }, Text = "Texas Hold'em equity and range calculator" },
                    },
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    Spacing = 10,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new StackPanel
                        {
                            // The Mode and Runouts pickers bind SelectedItem without an explicit
                            // mode. They rely on that property's default two-way mode to write the
                            // choice back to Mode or Iterations.
                            Spacing = 3,
                            Children =
                            {
                                new TextBlock { Classes = { "muted" }, Text = "Mode" },
                                new ComboBox
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("Modes"),
                                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("Mode"),
                                    MinWidth = 126,
                                },
                            },
                        },
                        new StackPanel
                        {
                            Spacing = 3,
                            Children =
                            {
                                new TextBlock { Classes = { "muted" }, Text = "Runouts" },
                                new ComboBox
                                {
                                    [!ItemsControl.ItemsSourceProperty] = new Binding("IterationChoices"),
                                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("Iterations"),
                                    MinWidth = 106,
                                },
                            },
                        },
                        new StackPanel
                        {
                            Spacing = 3,
                            Children =
                            {
                                new TextBlock { Classes = { "muted" }, Text = "Seed" },
                                new TextBox
                                {
                                    [!TextBox.TextProperty] = new Binding("SeedText"),
                                    Width = 74,
                                    PlaceholderText = "random",
                                },
                            },
                        },
                        new Button
                        {
                            Classes = { "primary" },
                            Content = "Calculate",
                            [!Button.CommandProperty] = new Binding("CalculateCommand"),
                            Margin = new Thickness(0, 16, 0, 0),
                        },
                    },
                },
            },
        },
    };

    /// <summary>
    /// Board row is an instance method because FindResource needs this window as its starting
    /// point. If CardSlotTemplate was not registered beforehand, the lookup yields null and the
    /// board slots fall back to default item display.
    /// </summary>
    private Border CreateBoardBar() => new Border
    {
        [Grid.RowProperty] = 1,
        Classes = { "panel" },
        Padding = new Thickness(14, 10),
        Margin = new Thickness(0, 10),
        Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
            Children =
            {
                new TextBlock
                {
                    // Column 0 holds the BOARD label, column 1 the slot row built by
                    // BuildRowPanel, column 2 the star-sized text area and column 3 the Clear
                    // board button.
                    Classes = { "section" },
                    Text = "BOARD",
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(0, 0, 14, 0),
                },
                new ItemsControl
                {
                    [Grid.ColumnProperty] = 1,
                    [!ItemsControl.ItemsSourceProperty] = new Binding("BoardSlots"),
                    ItemTemplate = this.FindResource("CardSlotTemplate") as IDataTemplate,
                    ItemsPanel = new FuncTemplate<Panel?>(BuildRowPanel),
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 2,
                    Margin = new Thickness(16, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            // BoardSummary and ModeHint share the star column, and ModeHint wraps
                            // there, so a long hint grows the row's height rather than overflowing
                            // into the button.
                            Classes = { "muted" },
                            [!TextBlock.TextProperty] = new Binding("BoardSummary"),
                        },
                        new TextBlock
                        {
                            Classes = { "muted" },
                            [!TextBlock.TextProperty] = new Binding("ModeHint"),
                            TextWrapping = TextWrapping.Wrap,
                        },
                    },
                },
                new Button
                {
                    [Grid.ColumnProperty] = 3,
                    Classes = { "ghost" },
                    Content = "Clear board",
                    [!Button.CommandProperty] = new Binding("ClearBoardCommand"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
            },
        },
    };

    /// <summary>
    /// Splits the star row of the main grid into a 500-unit left column, a 12-unit gap and a star
    /// column for the range panel. At the design width of 1412 the range panel therefore gets 1412
    /// − 500 − 12 = 900 units.
    /// </summary>
    private Grid CreateWorkspace(INameScope nameScope) => new Grid
    {
        [Grid.RowProperty] = 2,
        ColumnDefinitions = new ColumnDefinitions("500,12,*"),
        Children =
        {
            new Grid
            {
                // In the left column the players panel sets no row, so it lands in row 0, the star
                // row, and takes the height the cards panel leaves after claiming its Auto row.
                [Grid.ColumnProperty] = 0,
                RowDefinitions = new RowDefinitions("*,Auto"),
                Children =
                {
                    CreatePlayersPanel(),
                    CreateCardsPanel(),
                },
            },
            CreateRangePanel(nameScope),
        },
    };

    /// <summary>
    /// Players panel: a header with the add, remove and clear commands over a list of players. The
    /// list's selection is bound two-way to SelectedPlayer, so clicking a row changes the selected
    /// player, and a change made by the view model moves the highlight.
    /// </summary>
    private Border CreatePlayersPanel() => new Border
    {
        Classes = { "panel" },
        Padding = new Thickness(12),
        Child = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            Children =
            {
                new Grid
                {
                    // The header text takes the star column and trims with an ellipsis, so a long
                    // SelectedSlotText cannot push the three buttons out of view.
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Margin = new Thickness(0, 0, 0, 8),
                    Children =
                    {
                        new StackPanel
                        {
                            // SelectedSlotText is also bound in the cards panel; both labels read
                            // the same property.
                            Spacing = 2,
                            VerticalAlignment = VerticalAlignment.Center,
                            Children =
                            {
                                new TextBlock { Classes = { "section" }, Text = "PLAYERS" },
                                new TextBlock
                                {
                                    Classes = { "muted" },
                                    [!TextBlock.TextProperty] = new Binding("SelectedSlotText"),
                                    TextTrimming = TextTrimming.CharacterEllipsis,
                                },
                            },
                        },
                        new StackPanel
                        {
                            [Grid.ColumnProperty] = 1,
                            Orientation = Orientation.Horizontal,
                            Spacing = 6,
                            VerticalAlignment = VerticalAlignment.Center,
                            Children =
                            {
                                new Button
                                {
                                    // Each button only binds Command, so enabling and disabling
                                    // follows whatever the bound command reports.
                                    Classes = { "ghost" },
                                    Content = "+ Add",
                                    [!Button.CommandProperty] = new Binding("AddPlayerCommand"),
                                },
                                new Button
                                {
                                    Classes = { "ghost" },
                                    Content = "- Remove",
                                    [!Button.CommandProperty] = new Binding("RemovePlayerCommand"),
                                },
                                new Button
                                {
                                    Classes = { "ghost" },
                                    Content = "Clear",
                                    [!Button.CommandProperty] = new Binding("ClearRangesCommand"),
                                    [ToolTip.TipProperty] = "Clear the range of every player",
                                },
                            },
                        },
                    },
                },
                new ListBox
                {
                    [Grid.RowProperty] = 1,
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Players"),
                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("SelectedPlayer") { Mode = BindingMode.TwoWay },
                    Background = Brushes.Transparent,
                    BorderThickness = new Thickness(0),
                    ItemTemplate = new FuncDataTemplate<PlayerViewModel>((_, _) => CreatePlayerItem()),
                },
            },
        },
    };

    /// <summary>
    /// Player row: the two hole-card slots, the name with a leader mark, the range and the hand,
    /// then the equity coloured by strength with its bar and the win, tie and lose details.
    /// </summary>
    private Grid CreatePlayerItem() => new Grid
    {
        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
        Margin = new Thickness(8, 6),
        Children =
        {
            new StackPanel
            {
                // The hole cards use the same CardSlotTemplate as the board row, so board and
                // hole-card slots look and behave alike; each row looks the template up again when
                // it is created.
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                Children =
                {
                    new ContentControl
                    {
                        // FirstCard and SecondCard are bound relative to the row's
                        // PlayerViewModel, so each row shows its own player's cards.
                        [!ContentControl.ContentProperty] = new Binding("FirstCard"),
                        ContentTemplate = this.FindResource("CardSlotTemplate") as IDataTemplate,
                    },
                    new ContentControl
                    {
                        [!ContentControl.ContentProperty] = new Binding("SecondCard"),
                        ContentTemplate = this.FindResource("CardSlotTemplate") as IDataTemplate,
                    },
                },
            },
            new StackPanel
            {
                [Grid.ColumnProperty] = 1,
                Margin = new Thickness(10, 0),
                Spacing = 2,
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new StackPanel
                    {
                        // The name and the leader mark sit side by side; the mark's visibility is
                        // bound to IsLeader, so it takes no space for players who are not leading.
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Children =
                        {
                            new TextBlock
                            {
                                // The name takes its weight from the value class and is then set
                                // to SemiBold in code.
                                Classes = { "value" },
                                [!TextBlock.TextProperty] = new Binding("Name"),
                                FontWeight = FontWeight.SemiBold,
                            },
                            new TextBlock
                            {
                                Text = "★ leader",
                                [!Visual.IsVisibleProperty] = new Binding("IsLeader"),
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Accent"),
                                VerticalAlignment = VerticalAlignment.Center,
                            },
                        },
                    },
                    new TextBlock { Classes = { "muted" }, [!TextBlock.TextProperty] = new Binding("RangeSummary"), TextWrapping = TextWrapping.Wrap },
                    new TextBlock { Classes = { "muted" }, [!TextBlock.TextProperty] = new Binding("HandText"), TextWrapping = TextWrapping.Wrap },
                },
            },
            new StackPanel
            {
                [Grid.ColumnProperty] = 2,
                Width = 230,
                Spacing = 3,
                VerticalAlignment = VerticalAlignment.Center,
                Children =
                {
                    new TextBlock
                    {
                        // The equity text is coloured by passing Equity through the EquityBrush
                        // converter resource. Below it, the bar's Maximum is 100 and its value is
                        // EquityPercent, so that property is read on a 0 to 100 scale: in the
                        // 230-unit column, 37.5 fills about 0.375 × 230 ≈ 86 units. MinWidth 0
                        // lets the bar shrink below any minimum width the theme sets.
                        Classes = { "value" },
                        [!TextBlock.TextProperty] = new Binding("EquityText"),
                        [!TextBlock.ForegroundProperty] = new Binding("Equity")
                        {
                            Converter = this.FindResource("EquityBrush") as IValueConverter,
                        },
                        FontWeight = FontWeight.Bold,
                        HorizontalAlignment = HorizontalAlignment.Right,
                    },
                    new ProgressBar
                    {
                        Maximum = 100,
                        MinWidth = 0,
                        Height = 4,
                        [!RangeBase.ValueProperty] = new Binding("EquityPercent"),
                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Accent"),
                        [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("PanelAlt"),
                    },
                    new TextBlock
                    {
                        Classes = { "muted" },
                        [!TextBlock.TextProperty] = new Binding("DetailsText"),
                        HorizontalAlignment = HorizontalAlignment.Right,
                    },
                },
            },
        },
    };

    /// <summary>
    /// The cards panel sits in the Auto row under the players panel. Its palette binds to
    /// CardPicker.Cards and uses MatrixGridPanel as its items panel, the same panel the range
    /// matrix uses.
    /// </summary>
    private Border CreateCardsPanel() => new Border
    {
        [Grid.RowProperty] = 1,
        Classes = { "panel" },
        Padding = new Thickness(12),
        Margin = new Thickness(0, 10, 0, 0),
        Child = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new Grid
                {
                    // The Empty slot button is aligned to the top, so it lines up with the CARDS
                    // heading rather than with the centre of the two text lines.
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children =
                    {
                        new StackPanel
                        {
                            // Shows the same SelectedSlotText as the players header, so the
                            // palette says which slot a picked card will fill.
                            Spacing = 2,
                            Children =
                            {
                                new TextBlock { Classes = { "section" }, Text = "CARDS" },
                                new TextBlock
                                {
                                    Classes = { "muted" },
                                    [!TextBlock.TextProperty] = new Binding("SelectedSlotText"),
                                },
                            },
                        },
                        new Button
                        {
                            [Grid.ColumnProperty] = 1,
                            Classes = { "ghost" },
                            Content = "Empty slot",
                            VerticalAlignment = VerticalAlignment.Top,
                            [!Button.CommandProperty] = new Binding("ClearSlotCommand"),
                        },
                    },
                },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("CardPicker.Cards"),
                    ItemsPanel = MatrixGridPanel,
                    ItemTemplate = PaletteCardButtonTemplate,
                },
            },
        },
    };

    /// <summary>
    /// Builds the range panel: the header with the selected player and range commands, the row of
    /// paint weight chips, the matrix beside the presets, and the range text box with help and
    /// error text. The matrix host is created first because it must be registered by name and given
    /// pointer handlers before it is placed in the tree.
    /// </summary>
    private Border CreateRangePanel(INameScope nameScope)
    {
        // The host is a fixed 546 by 546 square whose cells come from SelectedRangeEditor.Cells. A
        // transparent background makes gaps between cells hit-testable, so presses and moves there
        // still reach the handlers below.
        var matrixHost = new ItemsControl
        {
            Name = "MatrixHost",
            Width = 546,
            Height = 546,
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = Brushes.Transparent,
            [!ItemsControl.ItemsSourceProperty] = new Binding("SelectedRangeEditor.Cells"),
            ItemsPanel = MatrixGridPanel,
            ItemTemplate = MatrixCellTemplate,
        };
        // Registering the host in the name scope lets name lookups through the window's scope
        // resolve MatrixHost once the scope is attached and completed.
        nameScope.Register("MatrixHost", matrixHost);
        // Press, move, release and capture loss together cover a paint drag from start to finish,
        // with capture loss as the other way the gesture can end. The handlers are added without
        // handling already-handled events, so they only see pointer events the cell controls leave
        // unhandled.
        matrixHost.AddHandler(PointerPressedEvent, OnMatrixPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        matrixHost.AddHandler(PointerMovedEvent, OnMatrixPointerMoved, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        matrixHost.AddHandler(PointerReleasedEvent, OnMatrixPointerReleased, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        matrixHost.AddHandler(PointerCaptureLostEvent, OnMatrixPointerCaptureLost, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // The outer grid has four rows: header, weight chips, matrix with presets in the star row,
        // and the text area at the bottom.
        return new Border
        {
            [Grid.ColumnProperty] = 2,
            Classes = { "panel" },
            Padding = new Thickness(14),
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
                Children =
                {
                    new Grid
                    {
                        // The header's left stack shows the player whose range is being edited;
                        // the right stack holds that player's range summary and the Random and
                        // Clear range buttons.
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new StackPanel
                            {
                                // SelectedPlayerName is a view model property, while the summary
                                // on the right binds through the SelectedPlayer path.
                                Spacing = 2,
                                Children =
                                {
                                    new TextBlock { Classes = { "section" }, Text = "RANGE MATRIX" },
                                    new TextBlock
                                    {
                                        Classes = { "value" },
                                        [!TextBlock.TextProperty] = new Binding("SelectedPlayerName"),
                                        FontWeight = FontWeight.SemiBold,
                                    },
                                },
                            },
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 1,
                                Spacing = 4,
                                HorizontalAlignment = HorizontalAlignment.Right,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // The summary binds through SelectedPlayer, so it is empty
                                        // while no player is selected.
                                        Classes = { "muted" },
                                        [!TextBlock.TextProperty] = new Binding("SelectedPlayer.RangeSummary"),
                                        HorizontalAlignment = HorizontalAlignment.Right,
                                    },
                                    new StackPanel
                                    {
                                        Orientation = Orientation.Horizontal,
                                        Spacing = 6,
                                        HorizontalAlignment = HorizontalAlignment.Right,
                                        Children =
                                        {
                                            new Button
                                            {
                                                // Random and Clear range act only on the selected
                                                // player, unlike the Clear button in the players
                                                // panel, which clears every range.
                                                Classes = { "ghost" },
                                                Content = "Random",
                                                [!Button.CommandProperty] = new Binding("RandomizeCommand"),
                                                [ToolTip.TipProperty] = "All hands at full weight (100%) for the selected player",
                                            },
                                            new Button
                                            {
                                                Classes = { "ghost" },
                                                Content = "Clear range",
                                                [!Button.CommandProperty] = new Binding("ClearSelectedRangeCommand"),
                                            },
                                        },
                                    },
                                },
                            },
                        },
                    },
                    new StackPanel
                    {
                        [Grid.RowProperty] = 1,
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Margin = new Thickness(0, 10, 0, 8),
                        Children =
                        {
                            new TextBlock
                            {
                                // The weight chips come from WeightOptions and are laid out by
                                // ChipRowPanel; the hint next to them points to the text box as
                                // the other way to set a weight.
                                Classes = { "muted" },
                                Text = "Paint weight",
                                VerticalAlignment = VerticalAlignment.Center,
                                Margin = new Thickness(0, 0, 2, 0),
                            },
                            new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("WeightOptions"),
                                ItemsPanel = ChipRowPanel,
                                ItemTemplate = ChipButtonTemplate,
                            },
                            new TextBlock
                            {
                                Classes = { "muted" },
                                VerticalAlignment = VerticalAlignment.Center,
                                Margin = new Thickness(6, 0, 0, 0),
                                Text = "then drag in the matrix, or type a weight such as :50 in the range box",
                            },
                        },
                    },
                    new Grid
                    {
                        [Grid.RowProperty] = 2,
                        ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                        Children =
                        {
                            matrixHost,
                            new StackPanel
                            {
                                [Grid.ColumnProperty] = 1,
                                Margin = new Thickness(14, 0, 0, 0),
                                Spacing = 4,
                                Children =
                                {
                                    new TextBlock { Classes = { "section" }, Text = "PRESETS" },
                                    new ItemsControl
                                    {
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("Presets"),
                                        ItemsPanel = PresetWrapPanel,
                                        ItemTemplate = PresetButtonTemplate,
                                    },
                                },
                            },
                        },
                    },
                    new StackPanel
                    {
                        [Grid.RowProperty] = 3,
                        Spacing = 6,
                        Margin = new Thickness(0, 12, 0, 0),
                        Children =
                        {
                            new TextBox
                            {
                                // The range text is bound two-way through SelectedPlayer, so
                                // typing rewrites the selected player's range. The error line
                                // below is shown only while HasRangeError is true and is drawn in
                                // the Danger colour.
                                [!TextBox.TextProperty] = new Binding("SelectedPlayer.RangeText") { Mode = BindingMode.TwoWay },
                                PlaceholderText = "22+, AQs+, AKo, AsKh, JJ+:50, random",
                            },
                            new TextBlock
                            {
                                Classes = { "muted" },
                                TextWrapping = TextWrapping.Wrap,
                                Text = "Drag in the matrix to paint hands. Choose a paint weight for 75%, 50% or 25%, or append a weight in the text such as JJ+:50 or AKs:25. Other examples: 22-99, T9s-54s, A5s-A2s, AsKh, As, random.",
                            },
                            new TextBlock
                            {
                                Classes = { "muted" },
                                [!TextBlock.TextProperty] = new Binding("SelectedPlayer.RangeError"),
                                [!Visual.IsVisibleProperty] = new Binding("SelectedPlayer.HasRangeError"),
                                [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Danger"),
                                TextWrapping = TextWrapping.Wrap,
                            },
                        },
                    },
                },
            },
        };
    }

    /// <summary>
    /// Status row at the bottom of the main grid; it is static because it needs no resource
    /// lookups. The status message takes the star column and trims with an ellipsis, so the summary
    /// and ranking text on the right keep their place.
    /// </summary>
    private static Border CreateStatusBar() => new Border
    {
        [Grid.RowProperty] = 3,
        Classes = { "panel" },
        Padding = new Thickness(12, 7),
        Margin = new Thickness(0, 10, 0, 0),
        Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new TextBlock
                {
                    // StatusMessage is vertically centred to line up with the smaller items in the
                    // right-hand stack.
                    Classes = { "muted" },
                    [!TextBlock.TextProperty] = new Binding("StatusMessage"),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    Spacing = 10,
                    VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock
                        {
                            // SummaryText and RankingText appear in that order to the left of the
                            // busy bar. The bar binds both IsIndeterminate and IsVisible to
                            // IsCalculating, so it animates only while a calculation runs and
                            // takes no space otherwise.
                            Classes = { "muted" },
                            [!TextBlock.TextProperty] = new Binding("SummaryText"),
                        },
                        new TextBlock
                        {
                            Classes = { "muted" },
                            [!TextBlock.TextProperty] = new Binding("RankingText"),
                        },
                        new ProgressBar
                        {
                            Width = 90,
                            Height = 4,
                            [!ProgressBar.IsIndeterminateProperty] = new Binding("IsCalculating"),
                            [!Visual.IsVisibleProperty] = new Binding("IsCalculating"),
                            [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Accent"),
                            [!TemplatedControl.BackgroundProperty] = new DynamicResourceExtension("PanelAlt"),
                            VerticalAlignment = VerticalAlignment.Center,
                        },
                    },
                },
            },
        },
    };

    /// <summary>
    /// Window-wide press handler, added in the constructor for the tunnel phase. It is static
    /// because it needs nothing from the window instance.
    /// </summary>
    private static void OnWindowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // A press whose source lies inside a text box leaves the keyboard up. A source that is not
        // a Visual, or has no TextBox ancestor, falls through to the call below.
        if (e.Source is Visual visual && visual.FindAncestorOfType<TextBox>() is not null)
        {
            // The user is interacting with a text box, which keeps the keyboard open.
            return;
        }

        // Every other press in the window reaches this call, including presses on buttons, the
        // range matrix and empty panel space.
        KeyboardHelper.Hide();
    }
}
