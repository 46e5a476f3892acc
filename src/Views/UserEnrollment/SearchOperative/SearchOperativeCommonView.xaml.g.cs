using System.Collections.Generic;
using Syrovex.Converters;
using Syrovex.CustomCells;
using Syrovex.CustomViews;
using Syrovex.Events;
using Prism.Behaviors;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Syrovex.Views.UserEnrollment.SearchOperative {
    public partial class SearchOperativeCommonView : ContentView {

        private void InitializeComponent() {
            var boolToColor = new BoolToColorConverterForTabs();
            var intToImage = new IntegerToFingerprintImageFieldConverter();
            var inverseBool = new InverseBooleanConverter();
            var boolToWidth = new BoolToWidthConverterForGrid();
            var userTemplateSelector = new EnrolOperativesTemplateSelector();
            var resources = new ResourceDictionary();

            var searchBar = new CustomSearchBar();
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("SearchBarName", searchBar);
            if (searchBar.StyleId == null)
                searchBar.StyleId = "SearchBarName";
            SearchBarName = searchBar;

            Resources = resources;
            resources.Add("BoolToColor", boolToColor);
            resources.Add("IntToImage", intToImage);
            resources.Add("InverseBool", inverseBool);
            resources.Add("BoolToWidth", boolToWidth);
            resources.Add("UserTemplateSelector", userTemplateSelector);
            Resources = resources;

            var frame = new Frame();
            frame.Style = (Style)FindStaticResource("CenterBodyFrame");
            frame.Padding = new Thickness(0, 20, 0, 20);

            var absoluteLayout = new AbsoluteLayout();

            var contentStack = new StackLayout();
            contentStack.Spacing = 13;
            AbsoluteLayout.SetLayoutBounds(contentStack, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(contentStack, AbsoluteLayoutFlags.All);

            var nameLabel = new Label();
            nameLabel.Text = "What is your name?";
            nameLabel.Style = (Style)FindStaticResource("RobotoRegularLarge");
            nameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            nameLabel.HorizontalTextAlignment = TextAlignment.Center;
            contentStack.Children.Add(nameLabel);

            var enrolmentStack = new StackLayout();
            enrolmentStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsNewUserEnrolment", converter: inverseBool));
            enrolmentStack.Padding = new Thickness(0);
            enrolmentStack.Margin = new Thickness(0);
            enrolmentStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            enrolmentStack.VerticalOptions = LayoutOptions.FillAndExpand;
            enrolmentStack.Spacing = 12;

            var tabGrid = new Grid();
            tabGrid.Padding = new Thickness(0);
            tabGrid.Margin = new Thickness(0);
            tabGrid.ColumnSpacing = 0;
            var findNameColumn = new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) };
            tabGrid.ColumnDefinitions.Add(findNameColumn);
            var cscsColumn = new ColumnDefinition();
            cscsColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("IsCSCSEnabled", converter: boolToWidth));
            tabGrid.ColumnDefinitions.Add(cscsColumn);
            var mifareColumn = new ColumnDefinition();
            mifareColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("IsMifareEnabled", converter: boolToWidth));
            tabGrid.ColumnDefinitions.Add(mifareColumn);
            tabGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            var findNameLabel = new Label();
            findNameLabel.Text = "Find Name";
            findNameLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            Grid.SetColumn(findNameLabel, 0);
            findNameLabel.SetBinding(Label.TextColorProperty, new Binding("IsFindNameTabActive", converter: boolToColor, converterParameter: "Text"));
            findNameLabel.VerticalOptions = LayoutOptions.Center;
            findNameLabel.HorizontalTextAlignment = TextAlignment.Center;
            findNameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            findNameLabel.FontAttributes = FontAttributes.Bold;
            tabGrid.Children.Add(findNameLabel);

            var cscsLabel = new Label();
            cscsLabel.Text = "Use CSCS Card";
            cscsLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            Grid.SetColumn(cscsLabel, 1);
            cscsLabel.SetBinding(Label.TextColorProperty, new Binding("IsCSCSCardTabActive", converter: boolToColor, converterParameter: "Text"));
            cscsLabel.VerticalOptions = LayoutOptions.Center;
            cscsLabel.HorizontalTextAlignment = TextAlignment.Center;
            cscsLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            cscsLabel.FontAttributes = FontAttributes.Bold;
            tabGrid.Children.Add(cscsLabel);

            var mifareLabel = new Label();
            mifareLabel.Text = "Use Mifare Card";
            mifareLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            Grid.SetColumn(mifareLabel, 2);
            mifareLabel.SetBinding(Label.TextColorProperty, new Binding("IsMifareCardTabActive", converter: boolToColor, converterParameter: "Text"));
            mifareLabel.VerticalOptions = LayoutOptions.Center;
            mifareLabel.HorizontalTextAlignment = TextAlignment.Center;
            mifareLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            mifareLabel.FontAttributes = FontAttributes.Bold;
            tabGrid.Children.Add(mifareLabel);

            var findNameUnderline = new BoxView();
            findNameUnderline.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsFindNameTabActive", converter: boolToColor, converterParameter: "Box"));
            findNameUnderline.HeightRequest = 2;
            Grid.SetColumn(findNameUnderline, 0);
            findNameUnderline.VerticalOptions = LayoutOptions.End;
            tabGrid.Children.Add(findNameUnderline);

            var cscsUnderline = new BoxView();
            cscsUnderline.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsCSCSCardTabActive", converter: boolToColor, converterParameter: "Box"));
            cscsUnderline.HeightRequest = 2;
            Grid.SetColumn(cscsUnderline, 1);
            cscsUnderline.VerticalOptions = LayoutOptions.End;
            tabGrid.Children.Add(cscsUnderline);

            var mifareUnderline = new BoxView();
            mifareUnderline.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsMifareCardTabActive", converter: boolToColor, converterParameter: "Box"));
            mifareUnderline.HeightRequest = 2;
            Grid.SetColumn(mifareUnderline, 2);
            mifareUnderline.VerticalOptions = LayoutOptions.End;
            tabGrid.Children.Add(mifareUnderline);

            var findNameButton = new Button();
            findNameButton.BackgroundColor = Color.Transparent;
            Grid.SetColumn(findNameButton, 0);
            findNameButton.SetBinding(Button.CommandProperty, new Binding("TabTappedCommand"));
            findNameButton.CommandParameter = "1";
            tabGrid.Children.Add(findNameButton);

            var cscsButton = new Button();
            cscsButton.BackgroundColor = Color.Transparent;
            Grid.SetColumn(cscsButton, 1);
            cscsButton.SetBinding(Button.CommandProperty, new Binding("TabTappedCommand"));
            cscsButton.CommandParameter = "2";
            tabGrid.Children.Add(cscsButton);

            var mifareButton = new Button();
            mifareButton.BackgroundColor = Color.Transparent;
            Grid.SetColumn(mifareButton, 2);
            mifareButton.SetBinding(Button.CommandProperty, new Binding("TabTappedCommand"));
            mifareButton.CommandParameter = "3";
            tabGrid.Children.Add(mifareButton);

            enrolmentStack.Children.Add(tabGrid);

            var searchGrid = new Grid();
            searchGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsFindNameTabActive"));
            searchGrid.RowSpacing = 10;
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            searchBar.SetBinding(SearchBar.TextProperty, new Binding("SearchText", BindingMode.TwoWay));
            searchBar.Style = (Style)FindStaticResource("SearchBarMargin");

            var unfocusedBehavior = new EventToCommandBehavior();
            unfocusedBehavior.EventName = "Unfocused";
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("FocusChangeCommand"));
            unfocusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding(".", source: searchBar));
            searchBar.Behaviors.Add(unfocusedBehavior);

            var focusedBehavior = new EventToCommandBehavior();
            focusedBehavior.EventName = "Focused";
            focusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, new Binding("FocusChangeCommand"));
            focusedBehavior.SetBinding(EventToCommandBehavior.CommandParameterProperty, new Binding(".", source: searchBar));
            searchBar.Behaviors.Add(focusedBehavior);

            searchGrid.Children.Add(searchBar);

            var operativeListView = new ListView();
            Grid.SetRow(operativeListView, 1);
            operativeListView.SetBinding(ListView.ItemsSourceProperty, new Binding("OperativeSearchList"));
            operativeListView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDataReady"));
            operativeListView.HasUnevenRows = true;
            operativeListView.SeparatorVisibility = SeparatorVisibility.None;
            operativeListView.ItemTemplate = userTemplateSelector;
            operativeListView.SetBinding(ItemTappedAttached.CommandProperty, new Binding("UserListItemTappedCommand", BindingMode.OneWay));
            searchGrid.Children.Add(operativeListView);

            enrolmentStack.Children.Add(searchGrid);

            var cscsStack = new StackLayout();
            cscsStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCSCSCardTabActive"));
            cscsStack.Spacing = 30;
            cscsStack.VerticalOptions = LayoutOptions.CenterAndExpand;
            cscsStack.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var cscsLoaderStack = new StackLayout();
            cscsLoaderStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLoader"));

            var cscsLoader = new ActivityIndicator();
            cscsLoader.Color = (Color)FindStaticResource("SelectionColor");
            cscsLoader.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoaderActive"));
            cscsLoader.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoaderActive"));
            cscsLoaderStack.Children.Add(cscsLoader);

            var cscsLoaderLabel = new Label();
            cscsLoaderLabel.SetBinding(Label.TextProperty, new Binding("LoaderText"));
            cscsLoaderLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            cscsLoaderLabel.HorizontalTextAlignment = TextAlignment.Center;
            cscsLoaderStack.Children.Add(cscsLoaderLabel);
            cscsStack.Children.Add(cscsLoaderStack);

            var cscsImage = new Image();
            cscsImage.SetBinding(Image.SourceProperty, new Binding("ImageName"));
            cscsStack.Children.Add(cscsImage);

            var cscsTextStack = new StackLayout();

            var cscsTitleLabel = new Label();
            cscsTitleLabel.Style = (Style)FindStaticResource("RobotoRegularLarge");
            cscsTitleLabel.SetBinding(Label.TextColorProperty, new Binding("IsCSCSCardScanSuccessful", converter: boolToColor, converterParameter: "CSCS"));
            cscsTitleLabel.HorizontalTextAlignment = TextAlignment.Center;
            cscsTitleLabel.SetBinding(Label.TextProperty, new Binding("TitleText"));
            cscsTextStack.Children.Add(cscsTitleLabel);

            var cscsSubTitleLabel = new Label();
            cscsSubTitleLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            cscsSubTitleLabel.TextColor = (Color)FindStaticResource("TextColor");
            cscsSubTitleLabel.HorizontalTextAlignment = TextAlignment.Center;
            cscsSubTitleLabel.SetBinding(Label.TextProperty, new Binding("SubTitleText"));
            cscsSubTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLoader", converter: inverseBool));
            cscsTextStack.Children.Add(cscsSubTitleLabel);
            cscsStack.Children.Add(cscsTextStack);

            enrolmentStack.Children.Add(cscsStack);

            var mifareStack = new StackLayout();
            mifareStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMifareCardTabActive"));
            mifareStack.Spacing = 30;
            mifareStack.VerticalOptions = LayoutOptions.CenterAndExpand;
            mifareStack.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var mifareLoaderStack = new StackLayout();
            mifareLoaderStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLoader"));

            var mifareLoader = new ActivityIndicator();
            mifareLoader.Color = (Color)FindStaticResource("SelectionColor");
            mifareLoader.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoaderActive"));
            mifareLoader.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoaderActive"));
            mifareLoaderStack.Children.Add(mifareLoader);

            var mifareLoaderLabel = new Label();
            mifareLoaderLabel.SetBinding(Label.TextProperty, new Binding("LoaderText"));
            mifareLoaderLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            mifareLoaderLabel.HorizontalTextAlignment = TextAlignment.Center;
            mifareLoaderStack.Children.Add(mifareLoaderLabel);
            mifareStack.Children.Add(mifareLoaderStack);

            var mifareImage = new Image();
            mifareImage.SetBinding(Image.SourceProperty, new Binding("ImageMifareName"));
            mifareStack.Children.Add(mifareImage);

            var mifareTextStack = new StackLayout();

            var mifareTitleLabel = new Label();
            mifareTitleLabel.Style = (Style)FindStaticResource("RobotoRegularLarge");
            mifareTitleLabel.SetBinding(Label.TextColorProperty, new Binding("IsMifareCardScanSuccessful", converter: boolToColor, converterParameter: "CSCS"));
            mifareTitleLabel.HorizontalTextAlignment = TextAlignment.Center;
            mifareTitleLabel.SetBinding(Label.TextProperty, new Binding("TitleMifareText"));
            mifareTextStack.Children.Add(mifareTitleLabel);

            var mifareSubTitleLabel = new Label();
            mifareSubTitleLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            mifareSubTitleLabel.TextColor = (Color)FindStaticResource("TextColor");
            mifareSubTitleLabel.HorizontalTextAlignment = TextAlignment.Center;
            mifareSubTitleLabel.SetBinding(Label.TextProperty, new Binding("SubTitleMifareText"));
            mifareSubTitleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowLoader", converter: inverseBool));
            mifareTextStack.Children.Add(mifareSubTitleLabel);
            mifareStack.Children.Add(mifareTextStack);

            enrolmentStack.Children.Add(mifareStack);

            contentStack.Children.Add(enrolmentStack);
            absoluteLayout.Children.Add(contentStack);

            var loadingStack = new StackLayout();
            loadingStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDataNotReady"));
            AbsoluteLayout.SetLayoutBounds(loadingStack, new Rectangle(0.5, 0.6, -1, -1));
            AbsoluteLayout.SetLayoutFlags(loadingStack, AbsoluteLayoutFlags.PositionProportional);

            var loadingIndicator = new ActivityIndicator();
            loadingIndicator.Color = (Color)FindStaticResource("SelectionColor");
            loadingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsLoading"));
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsLoading"));
            loadingStack.Children.Add(loadingIndicator);

            var loadingLabel = new Label();
            loadingLabel.SetBinding(Label.TextProperty, new Binding("LoadingMessage"));
            loadingLabel.Style = (Style)FindStaticResource("RobotoRegularMedium");
            loadingLabel.TextColor = (Color)FindStaticResource("GreyTextColor");
            loadingLabel.HorizontalTextAlignment = TextAlignment.Center;
            loadingStack.Children.Add(loadingLabel);

            absoluteLayout.Children.Add(loadingStack);

            frame.Content = absoluteLayout;
            Content = frame;
        }

        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException("StaticResource not found for key " + key);
        }
    }
}
