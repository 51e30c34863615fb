/*
 * Builds the consent page's layout in code: scrolling header, unit, patient, status, markdown body
 * and checksum under a fade overlay, then confirmation or progress text and sign or cancel
 * controls, mostly bound by name to the binding context. Each resource key used must resolve; the
 * two spacing keys are added to page resources before their first lookup.
 */
using App2.Helpers;
using App2.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContractPage : ContentPage
    {
        private ContractPage page;
        private ScrollView scroll;
        private StackLayout scrollableStackLayout;
        private Label labelUnitname;
        private MarkdownView markdownView;
        /// <summary>
        /// Starts at opacity 0 and input-transparent, so the arrow fade shows only once its Opacity
        /// is raised.
        /// </summary>
        private StackLayout fadeBG;

        /// <summary>
        /// Page resources are checked before application resources, so a page-level key shadows an
        /// app-wide one; a key found in neither throws.
        /// </summary>
        private object GetResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            // With no current application, only page resources are searched.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        /// <summary>
        /// Row 0 holds the scroll and the fade overlay, row 2 the confirmation or progress text,
        /// row 3 the sign or cancel button.
        /// </summary>
        private void InitializeComponent()
        {
            page = this;
            NavigationPage.SetHasNavigationBar(this, true);
            SetBinding(NavigationPage.HasBackButtonProperty, new Binding("IsSigning", BindingMode.OneWay, new InverseBoolConverter()));
            Title = "Samtycke";
            BackgroundColor = Color.White;
            Resources.Add("rowSpacing", 6d);
            Resources.Add("spacingBetweenFadeAndLabel", 10d);

            var rootGrid = new Grid { ColumnSpacing = 0d, RowSpacing = 0d };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            var fadeSpacingRow = new RowDefinition();
            fadeSpacingRow.SetBinding(RowDefinition.HeightProperty,
                new Binding("HasBeenSigned", BindingMode.OneWay, new DoubleIfFalseConverter(), GetResource("spacingBetweenFadeAndLabel")));
            rootGrid.RowDefinitions.Add(fadeSpacingRow);
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var bottomSpaceRow = new RowDefinition();
            bottomSpaceRow.SetBinding(RowDefinition.HeightProperty, new Binding("VerticalBottomSpace"));
            rootGrid.RowDefinitions.Add(bottomSpaceRow);

            // Scrollable contract content
            scroll = new ScrollView { Margin = new Thickness(0d, 5d, 0d, 0d) };
            Grid.SetRow(scroll, 0);
            scrollableStackLayout = new StackLayout { Spacing = 0d };

            var agentFrame = new AgentFrame { Margin = new Thickness(10d, 10d, 10d, 0d) };
            var signedTrigger = new DataTrigger(typeof(AgentFrame))
            {
                Binding = new Binding("HasBeenSigned"),
                Value = "True"
            };
            signedTrigger.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
            agentFrame.Triggers.Add(signedTrigger);
            scrollableStackLayout.Children.Add(agentFrame);

            var headerLabel = new Label();
            headerLabel.SetBinding(Label.TextProperty, new Binding("Header"));
            headerLabel.Style = (Style)GetResource("labelHeader2");
            headerLabel.Margin = new Thickness(10d, 10d, 10d, 0d);
            headerLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerLabel.HorizontalTextAlignment = TextAlignment.Start;
            AutomationProperties.SetHelpText(headerLabel, "Rubrik");
            scrollableStackLayout.Children.Add(headerLabel);

            // Unit, patient and signing status
            var infoGrid = new Grid
            {
                Padding = new Thickness(6d, 20d, 10d, 10d),
                RowSpacing = 0d,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var unitSpacingRow = new RowDefinition();
            unitSpacingRow.SetBinding(RowDefinition.HeightProperty,
                new Binding("HasUnit", BindingMode.OneWay, new DoubleIfTrueConverter(), GetResource("rowSpacing")));
            infoGrid.RowDefinitions.Add(unitSpacingRow);
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)GetResource("rowSpacing")) });
            infoGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26d) });
            infoGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var unitIconLabel = new Label { Text = "\uF3C5" };
            Grid.SetRow(unitIconLabel, 0);
            Grid.SetColumn(unitIconLabel, 0);
            unitIconLabel.Style = (Style)GetResource("labelLinkStyle");
            unitIconLabel.FontFamily = "FASolid";
            unitIconLabel.TextColor = (Color)GetResource("LinkTextColor");
            unitIconLabel.VerticalOptions = LayoutOptions.Center;
            unitIconLabel.HorizontalOptions = LayoutOptions.Center;
            AutomationProperties.SetIsInAccessibleTree(unitIconLabel, false);
            unitIconLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasUnit"));
            infoGrid.Children.Add(unitIconLabel);

            labelUnitname = new Label();
            Grid.SetRow(labelUnitname, 0);
            Grid.SetColumn(labelUnitname, 1);
            labelUnitname.SetBinding(Label.TextProperty, new Binding("UnitName"));
            labelUnitname.TextColor = (Color)GetResource("LinkTextColor");
            AutomationProperties.SetIsInAccessibleTree(labelUnitname, true);
            AutomationProperties.SetHelpText(labelUnitname, "Knapp");
            labelUnitname.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasUnit"));
            labelUnitname.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            labelUnitname.VerticalOptions = LayoutOptions.Center;
            var unitTap = new TapGestureRecognizer();
            unitTap.Tapped += UnitInfoClicked;
            labelUnitname.GestureRecognizers.Add(unitTap);
            infoGrid.Children.Add(labelUnitname);

            var patientIconLabel = new Label { Text = "\uF007", FontFamily = "FASolid" };
            Grid.SetRow(patientIconLabel, 2);
            Grid.SetColumn(patientIconLabel, 0);
            patientIconLabel.TextColor = (Color)GetResource("DarkTextColor");
            patientIconLabel.VerticalOptions = LayoutOptions.Center;
            patientIconLabel.HorizontalOptions = LayoutOptions.Center;
            AutomationProperties.SetIsInAccessibleTree(patientIconLabel, false);
            infoGrid.Children.Add(patientIconLabel);

            var patientLabel = new Label();
            Grid.SetRow(patientLabel, 2);
            Grid.SetColumn(patientLabel, 1);
            patientLabel.SetBinding(Label.TextProperty, new Binding("PatientUser"));
            patientLabel.TextColor = (Color)GetResource("DarkTextColor");
            patientLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            patientLabel.VerticalOptions = LayoutOptions.Center;
            infoGrid.Children.Add(patientLabel);

            var signedIconLabel = new Label
            {
                Text = "\uF303",
                Margin = new Thickness(0d, 5d, 0d, 0d),
                FontFamily = "FASolid"
            };
            Grid.SetRow(signedIconLabel, 4);
            Grid.SetColumn(signedIconLabel, 0);
            signedIconLabel.TextColor = (Color)GetResource("DarkTextColor");
            signedIconLabel.VerticalOptions = LayoutOptions.Start;
            signedIconLabel.HorizontalOptions = LayoutOptions.Center;
            AutomationProperties.SetIsInAccessibleTree(signedIconLabel, false);
            infoGrid.Children.Add(signedIconLabel);

            var signedLabel = new Label();
            Grid.SetRow(signedLabel, 4);
            Grid.SetColumn(signedLabel, 1);
            signedLabel.SetBinding(Label.TextProperty, new Binding("HasBeenSignedText"));
            signedLabel.SetBinding(Label.TextColorProperty, new Binding("HasBeenSignedTextColor"));
            signedLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            signedLabel.VerticalOptions = LayoutOptions.Center;
            infoGrid.Children.Add(signedLabel);

            scrollableStackLayout.Children.Add(infoGrid);

            markdownView = new MarkdownView();
            markdownView.SetBinding(MarkdownView.BodyProperty, new Binding("ContractText", BindingMode.OneWay));
            markdownView.Margin = new Thickness(0d);
            markdownView.MarkdownLoaded += MarkdownView_MarkdownLoaded;
            scrollableStackLayout.Children.Add(markdownView);

            var checksumTitleLabel = new Label { Text = "Kontrollsumma" };
            checksumTitleLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            checksumTitleLabel.TextColor = (Color)GetResource("DarkTextColor");
            checksumTitleLabel.Margin = new Thickness(10d, 10d, 10d, 0d);
            scrollableStackLayout.Children.Add(checksumTitleLabel);

            var hashLabel = new Label();
            hashLabel.SetBinding(Label.TextProperty, new Binding("Hash"));
            hashLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            hashLabel.TextColor = (Color)GetResource("LightTextColor");
            hashLabel.Margin = new Thickness(10d, 0d, 10d, 10d);
            scrollableStackLayout.Children.Add(hashLabel);

            scrollableStackLayout.Children.Add(new BoxView { HeightRequest = 25d, BackgroundColor = Color.Transparent });

            scroll.Content = scrollableStackLayout;
            rootGrid.Children.Add(scroll);

            // Fade at the bottom of the scrolled content
            fadeBG = new StackLayout();
            fadeBG.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasBeenSigned", BindingMode.OneWay, new InverseBoolConverter()));
            fadeBG.VerticalOptions = LayoutOptions.End;
            Grid.SetRow(fadeBG, 0);
            fadeBG.HorizontalOptions = LayoutOptions.FillAndExpand;
            fadeBG.Padding = new Thickness(0d);
            fadeBG.Spacing = 0d;
            fadeBG.Opacity = 0d;
            fadeBG.InputTransparent = true;
            fadeBG.Margin = new Thickness(0d, 0d, 10d, 0d);

            var gradientStack = new GradientColorStack();
            gradientStack.SetValue(GradientColorStack.GradientColorDirectionProperty, GradientColorDirection.TopToBottom);
            gradientStack.SetValue(GradientColorStack.StartColorProperty, new Color(1d, 1d, 1d, 0d));
            gradientStack.SetValue(GradientColorStack.EndColorProperty, new Color(1d, 1d, 1d, 1d));
            gradientStack.HeightRequest = 50d;
            gradientStack.IsClippedToBounds = true;

            var arrowLabel = new Label { Text = "\uF107", FontFamily = "FARegular" };
            arrowLabel.TextColor = (Color)GetResource("Primary");
            arrowLabel.HeightRequest = 43d;
            arrowLabel.HorizontalOptions = LayoutOptions.Center;
            arrowLabel.VerticalTextAlignment = TextAlignment.End;
            arrowLabel.FontSize = 20d;
            AutomationProperties.SetIsInAccessibleTree(arrowLabel, false);
            gradientStack.Children.Add(arrowLabel);

            fadeBG.Children.Add(gradientStack);
            rootGrid.Children.Add(fadeBG);

            // Confirmation text
            var confirmLabel = new Label { Text = "Jag har läst och förstått samtycket och vill signera." };
            Grid.SetRow(confirmLabel, 2);
            confirmLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            confirmLabel.Margin = new Thickness(20d, 0d, 20d, 12d);
            confirmLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SignButtonIsVisible"));
            confirmLabel.TextColor = (Color)GetResource("DarkTextColor");
            confirmLabel.HorizontalOptions = LayoutOptions.Center;
            confirmLabel.HorizontalTextAlignment = TextAlignment.Center;
            rootGrid.Children.Add(confirmLabel);

            // Signing in progress
            var signingGrid = new Grid();
            Grid.SetRow(signingGrid, 2);
            signingGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("SignCancelButtonIsVisible"));
            signingGrid.Margin = new Thickness(20d, 0d, 20d, 0d);
            signingGrid.HorizontalOptions = LayoutOptions.Center;
            signingGrid.ColumnSpacing = 0d;
            signingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            signingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var activityIndicator = new ActivityIndicator { Margin = new Thickness(0d) };
            Grid.SetColumn(activityIndicator, 0);
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("SignCancelButtonIsVisible"));
            activityIndicator.HeightRequest = (double)GetResource("fieldHeight");
            activityIndicator.VerticalOptions = LayoutOptions.Center;
            activityIndicator.Scale = Device.RuntimePlatform == Device.Android ? 0.5d : 1d;
            signingGrid.Children.Add(activityIndicator);

            var signingInfoLabel = new Label();
            Grid.SetColumn(signingInfoLabel, 1);
            signingInfoLabel.SetBinding(Label.TextProperty, new Binding("SigningInfoText"));
            signingInfoLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            signingInfoLabel.TextColor = (Color)GetResource("DarkTextColor");
            signingInfoLabel.VerticalOptions = LayoutOptions.Center;
            signingInfoLabel.VerticalTextAlignment = TextAlignment.Center;
            signingInfoLabel.HorizontalOptions = LayoutOptions.Start;
            signingInfoLabel.HorizontalTextAlignment = TextAlignment.Start;
            Thickness signingInfoMargin = default(Thickness);
            if (Device.RuntimePlatform == Device.iOS)
                signingInfoMargin = new Thickness(6d, 0d, 0d, 0d);
            else if (Device.RuntimePlatform == Device.Android)
                signingInfoMargin = new Thickness(-7d, 0d, 0d, 0d);
            signingInfoLabel.Margin = signingInfoMargin;
            signingGrid.Children.Add(signingInfoLabel);

            rootGrid.Children.Add(signingGrid);

            // Sign button
            var signButtonRow = new Grid();
            Grid.SetRow(signButtonRow, 3);
            signButtonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            signButtonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            signButtonRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var signFrame = new FrameFix();
            Grid.SetColumn(signFrame, 1);
            signFrame.IsClippedToBounds = true;
            signFrame.HasShadow = false;
            signFrame.CornerRadius = 8f;
            signFrame.Padding = new Thickness(0d);
            signFrame.HeightRequest = 50d;
            signFrame.SetBinding(VisualElement.WidthRequestProperty, new Binding("ButtonWidth", BindingMode.OneWay, source: App.Current));
            signFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("SignButtonIsVisible"));

            var signButtonGrid = new Grid();
            signButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d) });
            signButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            signButtonGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50d) });

            var signBackground = new BoxView();
            Grid.SetColumn(signBackground, 0);
            Grid.SetColumnSpan(signBackground, 3);
            signBackground.BackgroundColor = (Color)GetResource("Primary");
            AutomationProperties.SetIsInAccessibleTree(signBackground, true);
            signBackground.SetBinding(AutomationProperties.NameProperty, new Binding("SignButtonText"));
            AutomationProperties.SetHelpText(signBackground, "Knapp");
            var signTap = new TapGestureRecognizer();
            signTap.Tapped += SignClicked;
            signBackground.GestureRecognizers.Add(signTap);
            signButtonGrid.Children.Add(signBackground);

            var signImage = new Image();
            Grid.SetColumn(signImage, 0);
            signImage.SetBinding(Image.SourceProperty, new Binding("SignButtonImage"));
            signImage.InputTransparent = true;
            signImage.VerticalOptions = LayoutOptions.Center;
            signImage.HorizontalOptions = LayoutOptions.Center;
            AutomationProperties.SetIsInAccessibleTree(signImage, false);
            signButtonGrid.Children.Add(signImage);

            var signTextLabel = new Label();
            Grid.SetColumn(signTextLabel, 1);
            signTextLabel.SetBinding(Label.TextProperty, new Binding("SignButtonText"));
            signTextLabel.TextColor = Color.White;
            signTextLabel.InputTransparent = true;
            signTextLabel.VerticalOptions = LayoutOptions.Center;
            signTextLabel.VerticalTextAlignment = TextAlignment.Center;
            signTextLabel.HorizontalOptions = LayoutOptions.Center;
            signTextLabel.HorizontalTextAlignment = TextAlignment.Center;
            AutomationProperties.SetIsInAccessibleTree(signTextLabel, false);
            signButtonGrid.Children.Add(signTextLabel);

            signFrame.Content = signButtonGrid;
            signButtonRow.Children.Add(signFrame);
            rootGrid.Children.Add(signButtonRow);

            // Cancel button
            var cancelButton = new Button { Text = "Avbryt" };
            Grid.SetRow(cancelButton, 3);
            cancelButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("SignCancelButtonIsVisible"));
            cancelButton.Style = (Style)GetResource("buttonCancelStyle");
            cancelButton.HeightRequest = 50d;
            cancelButton.Padding = new Thickness(12d, 0d, 12d, 0d);
            cancelButton.SetBinding(VisualElement.WidthRequestProperty, new Binding("ButtonWidth", BindingMode.OneWay, source: App.Current));
            cancelButton.HorizontalOptions = LayoutOptions.Center;
            cancelButton.Clicked += CancelClicked;
            var cancelTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("CanCancel"),
                Value = "False"
            };
            cancelTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = false });
            cancelButton.Triggers.Add(cancelTrigger);
            rootGrid.Children.Add(cancelButton);

            Content = rootGrid;
        }
    }
}
