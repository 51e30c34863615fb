/*
 * Builds the receipt page in code: a title bar with a back button, a title and a share icon that
 * swaps with a loader while sharing, and a scrolling list of receipt rows bound to the page's
 * binding context. Each row comes from CreateDataLabel, and most rows hide when their value is
 * null or blank. Styles resolve through GetStaticResource, which tries page resources before
 * application resources.
 */
namespace App2.Views
{
    using System;
    using System.ComponentModel;
    using App2.Helpers;
    using App2.ViewModels;
    using App2.Views.NavigationBar;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [DesignTimeVisible(false)]
    public partial class PaymentReceiptPage : ContentPage
    {
        private TitleViewGrid titleViewGrid;

        private StackLayout stackLayout;

        public PaymentReceiptPage()
        {
            this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.BackgroundColor = Color.White;

            this.titleViewGrid = new TitleViewGrid { StyleId = "titleViewGrid" };
            this.titleViewGrid.Children.Add(new TitleHasBackButton());
            this.titleViewGrid.Children.Add(new TitleLabel { Text = "Kvittens" });

            var shareIcon = new TitleShareIconRight();
            shareIcon.Clicked += this.ShareReceipt_Clicked;
            shareIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusySharing", BindingMode.OneWay, new InverseBoolConverter()));
            this.titleViewGrid.Children.Add(shareIcon);

            var loader = new TitleLoaderRight();
            loader.SetBinding(VisualElement.IsEnabledProperty, "IsBusySharing");
            loader.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusySharing");
            loader.SetBinding(VisualElement.IsVisibleProperty, "IsBusySharing");
            this.titleViewGrid.Children.Add(loader);

            NavigationPage.SetTitleView(this, this.titleViewGrid);

            this.stackLayout = new StackLayout
            {
                StyleId = "stackLayout",
                Spacing = 0d,
                Margin = new Thickness(10d, 10d, 10d, 20d),
            };

            var subTitleLabel = new Label
            {
                Style = (Style)this.GetStaticResource("labelHeader3"),
                Margin = new Thickness(0d, 0d, 0d, 0d),
            };
            subTitleLabel.SetBinding(Label.TextProperty, "SubTitle");
            AutomationProperties.SetHelpText(subTitleLabel, "Underrubrik");
            this.stackLayout.Children.Add(subTitleLabel);

            var timestampLabel = this.CreateDataLabel("Tidpunkt", new Binding("UpdatedTimestamp", stringFormat: "{0:yyyy-MM-dd HH:mm:ss}"));
            timestampLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("UpdatedTimestamp", BindingMode.OneWay, new InverseObjectIsNullConverter()));
            this.stackLayout.Children.Add(timestampLabel);

            var amountLabel = this.CreateDataLabel("Belopp", new Binding("AmountText"));
            this.stackLayout.Children.Add(amountLabel);

            var paymentInstrumentLabel = this.CreateDataLabel("Betalningsmetod", new Binding("PaymentInstrumentAsString"));
            paymentInstrumentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("PaymentInstrumentAsString", BindingMode.OneWay, new InverseStringIsNullOrWhiteSpaceConverter()));
            this.stackLayout.Children.Add(paymentInstrumentLabel);

            var transactionLabel = this.CreateDataLabel("Swedbank Transaktions ID", new Binding("Payment.PaidTransactionNumber"));
            transactionLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("Payment.PaidTransactionNumber", BindingMode.OneWay, new InverseLongIsNullConverter()));
            this.stackLayout.Children.Add(transactionLabel);

            var counterLabel = this.CreateDataLabel("Kassa ID", new Binding("SourceCounterID"));
            counterLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SourceCounterID", BindingMode.OneWay, new InverseStringIsNullOrWhiteSpaceConverter()));
            this.stackLayout.Children.Add(counterLabel);

            var registrationDocumentLabel = this.CreateDataLabel("Betalnings ID", new Binding("SourceRegistrationDocumentID"));
            registrationDocumentLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SourceRegistrationDocumentID", BindingMode.OneWay, new InverseStringIsNullOrWhiteSpaceConverter()));
            this.stackLayout.Children.Add(registrationDocumentLabel);

            var receiptLabel = this.CreateDataLabel("Kvittonummer", new Binding("SourceReceiptID"));
            receiptLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("SourceReceiptID", BindingMode.OneWay, new InverseStringIsNullOrWhiteSpaceConverter()));
            this.stackLayout.Children.Add(receiptLabel);

            var createdByLabel = this.CreateDataLabel("Utförd av", new Binding("CreatedByResidentName"));
            createdByLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CreatedByResidentName", BindingMode.OneWay, new InverseStringIsNullOrWhiteSpaceConverter()));
            createdByLabel.FormattedText.Spans[2].SetBinding(Span.TextColorProperty, "CreatedByResidentNameTextColor");
            this.stackLayout.Children.Add(createdByLabel);

            var repaidLabel = this.CreateDataLabel("Händelser", new Binding("RepaidText"));
            repaidLabel.SetBinding(VisualElement.IsVisibleProperty, "IsRepaid");
            this.stackLayout.Children.Add(repaidLabel);

            var warningLabel = this.CreateDataLabel("Meddelande", new Binding("WarningText"));
            warningLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowWarningText");
            warningLabel.FormattedText.Spans[2].TextColor = (Color)this.GetStaticResource("CancelTextColor");
            this.stackLayout.Children.Add(warningLabel);

            this.Content = new ScrollView { Content = this.stackLayout };
        }

        private Label CreateDataLabel(string caption, Binding valueBinding)
        {
            var valueSpan = new Span { Style = (Style)this.GetStaticResource("spanData") };
            valueSpan.SetBinding(Span.TextProperty, valueBinding);

            var formattedText = new FormattedString();
            formattedText.Spans.Add(new Span { Text = caption, Style = (Style)this.GetStaticResource("spanForData") });
            formattedText.Spans.Add(new Span { Text = Environment.NewLine });
            // The value span must stay third, at index 2, because InitializeComponent recolors
            // Spans[2] for the created-by and warning rows.
            formattedText.Spans.Add(valueSpan);

            return new Label
            {
                Style = (Style)this.GetStaticResource("labelWithSpansForData"),
                FormattedText = formattedText,
            };
        }

        private object GetStaticResource(string key)
        {
            if (this.Resources != null && this.Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            return Application.Current.Resources[key];
        }
    }
}
