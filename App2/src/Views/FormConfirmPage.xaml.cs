/*
 * Shows a read-only review of a form's answers before they are saved or sent, then posts them to
 * the service when the main button is pressed. The constructor takes the form manager's final
 * answer list for the given answered indices and adds controls to the dropper layout: a header,
 * then each question followed by its answer, drawn according to the item type, and finally an
 * optional card for the recipient unit. The first OnAppearing slides the answers into place, fades
 * the page in and sets the bottom fade overlay. Button_Clicked builds the save request from the
 * same indices and unit, then acts on the service's result code.
 */
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Forms;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using App2.Managers;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormConfirmPage : ContentPage
    {
        FormManager formManager;
        _WELVOTRO.MobileCommon.Unit unitToSendTo;
        /// <summary>
        /// Set from the form info's UseUnitIDList. It chooses between sending and saving wording,
        /// and it adds one step to the progress count.
        /// </summary>
        bool formMustBeSent;
        /// <summary>
        /// The same list goes to GetFinalFormItemAnswerList and to GetSaveFormAnswerRequest, so the
        /// review and the saved request cover the same answers.
        /// </summary>
        List<int> answeredIndices;
        /// <summary>
        /// Stays true after the first appearance, so the entry animation runs only once.
        /// </summary>
        bool isInitialized = false;
        
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnAppearing runs again whenever the page reappears, for example after a popup or
            // alert closes. This guard keeps the animation from replaying.
            if (isInitialized)
                return;
            isInitialized = true;

            ShowAll();
            // Calls the scroll handler directly so the fade overlay matches the first layout
            // before any real scroll event fires.
            Scroll_Scrolled(this, new ScrolledEventArgs(scroll.ScrollX, scroll.ScrollY));
        }

        public FormConfirmPage(FormManager formManager, List<int> answeredIndices, _WELVOTRO.MobileCommon.Unit unitToSendTo = null)
        {
            InitializeComponent();

            this.formManager = formManager;
            this.unitToSendTo = unitToSendTo;
            formMustBeSent = formManager.FormInfo.UseUnitIDList;
            this.answeredIndices = answeredIndices;
            Title = "Kontrollera";

            // Progress bar
            int stepCount = formManager.Form.FormItemList.Count() + (formMustBeSent ? 1 : 0);
            int currentStep = stepCount + 1;
            // Worked example: a three-item form that must be sent gives stepCount 4, and the bar
            // shows full. A one-item form that is only saved gives 1, and the bar is hidden.
            var showProgress = stepCount > 1;
            progressBar.IsVisible = showProgress;
            if (showProgress)
                progressBar.Progress = 1f;
            

            // The answers start invisible. ShowAll fades the whole container in on first
            // appearance.
            dropper.Opacity = 0;
            
            // Other stuff
            button.Text = formMustBeSent ? "Skicka" : "Nästa";
            button.WidthRequest = App.Current.ButtonWidth;
            // The bottom margin is the safe-area inset, but at least 10. An inset of 34 gives 34,
            // and an inset of 0 gives 10. The spacer below adds 40 to the same value.
            button.Margin = new Thickness(0,0,0, Math.Max(App.Current.SafeBottomPadding, 10));
            belowButton.HeightRequest = 40 + Math.Max(App.Current.SafeBottomPadding, 10);
            // Scroll events toggle the overlay that appears while content remains below the
            // visible area.
            this.scroll.Scrolled += Scroll_Scrolled;

            var header = new Label
            {
                Text = "Kontrollera dina svar",
                TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DarkTextColor"],
                FontSize = 33,
                Margin = new Thickness(10, 0, 10, 0),
            };
            // Accessibility help text and tree membership are set only on iOS. Other platforms use
            // their defaults.
            if (Device.RuntimePlatform == "iOS")
            {
                AutomationProperties.SetHelpText(header, "Rubrik");
                AutomationProperties.SetIsInAccessibleTree(header, true);
            }
            dropper.Children.Add(header);

            var itemMargin = new Thickness(10, 0, 10, 0);
            foreach (var formItemAnswer in formManager.GetFinalFormItemAnswerList(answeredIndices))
            {
                // First throws if no form item matches the answer's FormItemID, and the page then
                // fails to build.
                var formItem = formManager.Form.FormItemList.Where(m => m.FormItemID == formItemAnswer.FormItemID).First();

                var questionHeader = new Label
                {
                    Text = formItem.Question,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                    Margin = new Thickness(10, 20, 10, 0),
                };
                if (Device.RuntimePlatform == "iOS")
                {
                    AutomationProperties.SetHelpText(questionHeader, "Rubriknivå 2");
                    AutomationProperties.SetIsInAccessibleTree(questionHeader, true);
                }
                dropper.Children.Add(questionHeader);

                if (formItem.FormItemType == 1) // Picture
                {
                    // Answers are ordered by the RowOrder of their matching question item. Single
                    // throws if an answer's QuestionItemID matches zero question items or more
                    // than one.
                    var sortedAnswers = formItemAnswer.QuestionItemAnswerList.OrderBy(n => formItem.QuestionItemList.Single(m => m.QuestionItemID == n.QuestionItemID).RowOrder);
                    foreach (var questionItemAnswer in sortedAnswers)
                    {
                        var questionItem = formItem.QuestionItemList.Where(m => m.QuestionItemID == questionItemAnswer.QuestionItemID).First();
                        // Each picture control gets the question item's Value as its first
                        // argument and the answer's Value as its second.
                        dropper.Children.Add(new FormPagePictureItem(questionItem.Value, questionItemAnswer.Value));
                    }
                }
                else if (formItem.FormItemType == 10) // Collage
                {
                    var flex = new FlexLayout()
                    {
                        Direction = FlexDirection.Row,
                        Wrap = FlexWrap.Wrap,
                    };
                    // Collage answers are ordered by their own ValueOrder, not by question order.
                    // They get an empty first argument and wrap across rows.
                    foreach(var questionItemAnswer in formItemAnswer.QuestionItemAnswerList.OrderBy(n => n.ValueOrder))
                    {
                        flex.Children.Add(new FormPagePictureItem("", questionItemAnswer.Value));
                    }
                    dropper.Children.Add(flex);
                }
                else if (formItem.FormItemType == 2) // Alternative
                {
                    // The bullet prefix is used only when more than one alternative was chosen. A
                    // single answer reads as plain text.
                    var marker = formItemAnswer.QuestionItemAnswerList.Count() > 1 ? "• " : "";
                    foreach (var questionItemAnswer in formItemAnswer.QuestionItemAnswerList.OrderBy(n => formItem.QuestionItemList.Single(m => m.QuestionItemID == n.QuestionItemID).RowOrder))
                    {
                        var questionItem = formItem.QuestionItemList.Where(m => m.QuestionItemID == questionItemAnswer.QuestionItemID).First();
                        var answerItem = new Label()
                        {
                            Text = marker + questionItem.Value,
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                            Margin = itemMargin,
                        };
                        dropper.Children.Add(answerItem);
                    }
                }
                else if (formItem.FormItemType == 4) // Number
                {
                    // The third question property is added after the answer, separated by a space.
                    // Only the first answer is shown, and ElementAt throws if either list is too
                    // short.
                    var text = formItem.FormItemQuestionProperties.ElementAt(2);
                    var answerItem = new Label()
                    {
                        Text = formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value + " " + text,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                        Margin = itemMargin,
                    };
                    dropper.Children.Add(answerItem);
                }
                else if (formItem.FormItemType == 6) // Decimal
                {
                    var text = formItem.FormItemQuestionProperties.ElementAt(2);
                    string display = AppHelper.StringToDoubleStringForDisplay(formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value);
                    // When the conversion returns null, a dash is shown in place of both the
                    // number and the suffix.
                    var s = display != null ? display + " " + text : "-";
                    var answerItem = new Label()
                    {
                        Text = s,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                        Margin = itemMargin,
                    };
                    dropper.Children.Add(answerItem);
                }
                else if (formItem.FormItemType == 9) // Text
                {
                    var answerItem = new Label()
                    {
                        Text = formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                        Margin = itemMargin,
                    };
                    dropper.Children.Add(answerItem);
                }
                else if (formItem.FormItemType == 5) // Date/time
                {
                    // The time is shown only when the first question property is exactly
                    // "DateAndTime". Otherwise the date alone is shown.
                    var showTime = formItem.FormItemQuestionProperties.ElementAt(0) == "DateAndTime";
                    var dateTimeFormat = "yyyy-MM-dd" + (showTime ? " HH:mm" : "");
                    // The stored value is parsed with the app's storage format under the invariant
                    // culture. A value in any other format makes ParseExact throw inside the
                    // constructor.
                    var answerItem = new Label()
                    {
                        Text = DateTime.ParseExact(formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value, AppHelper.GetDateTimeStorageFormat(), CultureInfo.InvariantCulture).ToString(dateTimeFormat),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                        Margin = itemMargin,
                    };
                    dropper.Children.Add(answerItem);
                }
            }

            
            // Units in answer?
            if (unitToSendTo != null)
            {
                var unitHeader = new Label
                {
                    Text = "Mottagare",
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumTextColor"],
                    Margin = new Thickness(10, 20, 10, 0),
                };
                if (Device.RuntimePlatform == "iOS")
                {
                    AutomationProperties.SetHelpText(unitHeader, "Rubriknivå 2");
                    AutomationProperties.SetIsInAccessibleTree(unitHeader, true);
                }
                dropper.Children.Add(unitHeader);

                // The unit view has no margin of its own. The framed holder supplies the padding,
                // the rounded corners and the offset.
                var unitView = new UnitView() { Margin = 0 };
                var unitViewHolder = new Frame()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HasShadow = false,
                    CornerRadius = 7,
                    IsClippedToBounds = true,
                    Content = unitView,
                    BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["MediumFrameColor"],
                    Padding = 10,
                    Margin = new Thickness(7, 0, 0, 0),
                };
                dropper.Children.Add(unitViewHolder);
                // Init runs after the view is already placed in the frame and the page, and it
                // receives only the unit ID.
                unitView.Init(unitToSendTo.UnitID);
                if (Device.RuntimePlatform == "iOS")
                {
                    // On iOS the unit name becomes the accessible name, so screen readers announce
                    // the recipient.
                    AutomationProperties.SetName(unitView, unitToSendTo.UnitName);
                    AutomationProperties.SetHelpText(unitView, "Mottagare. Knapp.");
                    AutomationProperties.SetIsInAccessibleTree(unitView, true);
                }
            }
        }

        private void ShowAll()
        {
            // The offset starts at 60 and grows by 20 for each child. The second child moves in
            // from 60, the third from 80, and so on.
            int delay = 60;
            int count = 0;
            foreach (var item in dropper.Children)
            {
                count++;
                // The first child is the header added first in the constructor. It does not slide
                // and only fades with the container.
                if (count == 1) // Skip first item
                    continue;
                ShowItNice(item, delay);
                delay += 20;
            }

            dropper.Opacity = 0;
            // Neither the fade nor the slide animations are awaited, so they run together with the
            // rest of the appearance.
            dropper.FadeTo(1, 350, Easing.SinOut);
        }

        private void ShowItNice(View item, int distance)
        {
            // Hidden items keep their position and are not animated.
            if (!item.IsVisible)
                return;

            item.TranslationY = distance;
            // The duration is twice the offset in milliseconds, capped at 2000. An offset of 60
            // takes 120 ms, and any offset of 1000 or more takes 2000 ms.
            item.TranslateTo(x: 0, y: 0, length: Math.Min((uint)2000, (uint)(distance * 2)), easing: Easing.SinOut);
        }

        private async void Button_Clicked(object sender, EventArgs e)
        {
            // Stays null unless the form is being sent and the FORMSENTMESSAGE setting is not
            // blank.
            string confirmMessage = null;
            if (formMustBeSent)
            {
                var formSentConfirmMessage = AppHelper.ValueForKey(App.Current.Settings.SettingList, "FORMSENTMESSAGE", "");
                if (!string.IsNullOrWhiteSpace(formSentConfirmMessage))
                    confirmMessage = formSentConfirmMessage;
            }

            var progress = new Progress 
            {
                IsVisible = true,
                StatusText = (formMustBeSent ? "Skickar" : "Sparar") + "...",
                CancelMessage = "Vill du avbryta?",
            };
            // Disabled while the request runs to block a second submission. Only the final error
            // branch enables it again.
            button.IsEnabled = false;
            fullPage.Children.Add(progress);
            
            // The unit ID is null when no recipient was given.
            var req = formManager.GetSaveFormAnswerRequest(answeredIndices, unitToSendTo?.UnitID);
            var resp = await ServiceClient.Post<SaveFormAnswerResponse, SaveFormAnswerRequest>("SaveFormAnswer", req);

            // When IsLoggedOut returns true, the method stops here. The progress overlay stays
            // shown and the button stays disabled.
            if (await ServiceClient.IsLoggedOut(resp))
                return;

            if (ServiceClient.IsOk(resp))
            {
                // The request's unit ID and offer fields are consumed before IssueItemDone
                // finishes the flow with the returned issue ID, the progress overlay and the
                // optional message.
                App.Current.ConsumeCameFromUnitID(req.UnitID);
                AppHelper.GivenOfferMaybeUsed(req.IssueID, req.GivenOfferID);
                await AppHelper.IssueItemDone(
                    formMustBeSent ? "Skickad" : "Sparad", 
                    resp.IssueID, this, fullPage, progress, confirmMessage, 
                    formMustBeSent ? 0 : 0);
            }
            else if (resp.Result.ResultCode == "GivenOfferNotPossible")
            {
                // The offer can no longer be used, so the error is shown and the modal is closed.
                // The button is not re-enabled.
                await ServiceClient.HandleGeneralError(resp.Result);
                await this.Navigation.PopModalAsync();
            }
            else if (resp.Result.ResultCode == "ResultCodeFormAnswerAlreadySaved")
            {
                // The alert shows the service's result text. Issues are reloaded before the modal
                // closes, so the list reflects the earlier save.
                await App.Current.MainPage.DisplayAlert(
                    "Formuläret har redan " + (formMustBeSent ? "skickats" : "sparats"),
                    resp.Result.ResultText, "OK");
                App.Current.IssueManager.LoadIssues();
                await this.Navigation.PopModalAsync();

            }
            else
            {
                // For any other result, the overlay is marked failed and the error is shown. The
                // overlay is then removed and the button re-enabled so the user can retry with the
                // same answers.
                progress.SetDone("Fel...");
                await ServiceClient.HandleGeneralError(resp.Result);
                fullPage.Children.Remove(progress);
                button.IsEnabled = true;
            }
        }

        private async void CancelButton_Clicked(object sender, EventArgs e)
        {
            bool answer = await App.Current.MainPage.DisplayAlert("Avbryt", "Alla dina svar kommer att gå förlorade om du avbryter. Vill du avbryta?", "Ja, avbryt", "Nej");
            if (answer)
            {
                // If the bottom of the navigation stack is an IssuePage, every page above it is
                // popped. Otherwise only the modal is closed.
                if (this.Navigation.NavigationStack[0] is IssuePage)
                    await this.Navigation.PopToRootAsync();
                else
                    await this.Navigation.PopModalAsync();
            }
        }

        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (scroll.Height == -1) // Hack to fix bounds all the time
                return;
            // The overlay hides when what remains below the viewport is no more than the scroll
            // height plus 10. With content 1000 and height 280, ScrollY 700 leaves 300, which
            // exceeds 290, so the overlay shows. ScrollY 720 leaves 280, so it hides.
            if (dropper.Height - scroll.ScrollY <= scroll.Height + 10)
            {
                fadeBG.Opacity = 0;
            }
            else
            {
                fadeBG.Opacity = 1;
            }
        }

    }
}
