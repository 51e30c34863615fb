/*
 * Shows one step of a multi-step form. The constructor picks the form item at the given index,
 * renders its optional Markdown description in a web view, and adds an answer control for the
 * item's type to a shared container, filling it from any earlier answer kept in the form manager.
 * GetFormItemAnswer reads the answer back from that container's children by position and type, and
 * CanGoNext checks it. The answer is written to the manager's in-progress list when Next passes
 * and whenever the page disappears. The content fades in only after both OnAppearing and the
 * description's sizing have finished, which two flags track.
 */
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Forms;
using App2.Helpers;
using App2.Managers;
using FFImageLoading.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormQuestionPage : ContentPage
    {
        /// <summary>
        /// The item this page shows, taken from the form's item list at formItemIndex in the
        /// constructor.
        /// </summary>
        FormItem formItem;
        int formItemIndex = 0;
        /// <summary>
        /// The indexes visited up to and including this page, newest first. It is passed to
        /// GetNextIndex and handed on to every page pushed from here.
        /// </summary>
        List<int> formItemIndexList;

        ExtendedWebView extendedWebView;

        FormManager formManager;

        /// <summary>
        /// Holds the answer controls. GetFormItemAnswer, CanGoNext, MultiPictureRefresh and
        /// OnAppearing find them by position (ElementAt(0), ElementAt(1), Last()), so the order in
        /// which the constructor adds children must be kept.
        /// </summary>
        StackLayout formItemDropper;

        /// <summary>
        /// Parsed from the first two question properties, and used by both multi-choice and
        /// multi-picture items.
        /// </summary>
        int MinNumberOfChoices;
        int MaxNumberOfChoices;

        /// <summary>
        /// Inclusive bounds for Integer items, checked by IsIntWithinRange.
        /// </summary>
        int MinValue;
        int MaxValue;

        /// <summary>
        /// Inclusive bounds for Decimal items; a property that AppHelper.StringToDouble cannot
        /// parse becomes 0.
        /// </summary>
        double MinValueDouble;
        double MaxValueDouble;

        /// <summary>
        /// These three are set only for Text items and are used by QuestionText_TextChanged and
        /// CanGoNext.
        /// </summary>
        int MaxCharacterCount;
        Label CountLabel;
        Editor Editor;

        string dateFormatType;
        string dateRestrictionType;

        /// <summary>
        /// Passed to the date control and to every page pushed from here.
        /// </summary>
        DateTime? savedTimestamp;

        /// <summary>
        /// Both flags must be true before PresentPage shows the content, so whichever of
        /// OnAppearing or the web view's sizing finishes last triggers the fade-in.
        /// </summary>
        bool isAppeared = false;
        bool isWebViewDone = false;

        public FormQuestionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the page for the item at formItemIndex. Earlier answers for the same FormItemID
        /// are used to prefill the controls, so moving back and forth does not lose input.
        /// </summary>
        public FormQuestionPage(FormManager formManager, int formItemIndex, DateTime? savedTimestamp, List<int> formItemIndexListPrevious = null)
        {
            InitializeComponent();

            // Bindings declared on the page resolve against the page's own properties.
            BindingContext = this;

            this.formManager = formManager;
            this.formItemIndex = formItemIndex;
            this.savedTimestamp = savedTimestamp;
            // This page's index goes first and the earlier history follows. For example, reaching
            // index 4 after [2, 0] gives [4, 2, 0].
            this.formItemIndexList = new List<int>() { formItemIndex };

            if (formItemIndexListPrevious != null)
                formItemIndexList.AddRange(formItemIndexListPrevious);

            formItem = formManager.Form.FormItemList.ElementAt(formItemIndex);

            // Make sure to get previous answers in order to not lose them when navigating.
            var previousAnswer = formManager.InProgressFormItemAnswerList.FirstOrDefault(m => m.FormItemID == formItem.FormItemID);

            // One extra step is counted when a unit must be chosen after the questions. For
            // example, 5 items plus the unit step shows "x av 6".
            int formItemCount = formManager.Form.FormItemList.Count() + (formManager.FormInfo.UnitMustBeSelected ? 1 : 0);

            int questionNumber = formItemIndex + 1;

            bool isInfoType = formItem.FormItemType == FormItemType.InformationText;

            this.Title = isInfoType ? "Information" : $"Fråga {questionNumber}";

            // The progress bar and counter appear only when there is more than one step in total.
            bool questionProgressMode = formItemCount > 1;

            progressBar.IsVisible = questionProgressMode;
            formItemQuestionNumber.IsVisible = questionProgressMode;

            if (questionProgressMode)
            {
                // Information pages keep the progress bar but hide the "x av y" counter.
                formItemQuestionNumber.IsVisible = !isInfoType;

                formItemQuestionNumber.Text = $"{questionNumber} av {formItemCount}";

                AutomationProperties.SetHelpText(formItemQuestionNumber, "Förlopp");

                // Shows the steps finished before this one. Question 3 of 6 gives (3-1)/6 ≈ 0.33,
                // and the first question gives 0.
                progressBar.Progress = ((double)(questionNumber -1) / formItemCount);
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                AutomationProperties.SetHelpText(nextButton, "Klicka här för att gå vidare");
            }

            /* Shading bottom */
            scroll.Scrolled += Scroll_Scrolled;
            /* Shading bottom */

            /* Placeholder because webview messes up layout */
            formItemDropper  = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Orientation = StackOrientation.Horizontal,
            };
            /* Placeholder because webview messes up layout */

            /* Html question description */
            if (!string.IsNullOrWhiteSpace(formItem.Description))
            {
                // The web view is added to dropper before formItemDropper is added below, so the
                // description sits above the answers. isWebViewDone stays false until the web view
                // reports a usable size.
                SetWebView(formItem.Description);
            }
            else
            {
                // With no description, a top margin takes its place and the page can be shown as
                // soon as it appears.
                formItemDropper.Margin = new Thickness(0, 10, 0, 0);
                isWebViewDone = true;
            }

            dropper.Children.Add(formItemDropper);
            /* Html question description */

            formItemQuestion.Text = formItem.Question;

            switch (formItem.FormItemType)
            {
                /* Picture Questions */
                case FormItemType.PictureQuestion:
                    // Adds one upload control per question item in row order. Each is prefilled
                    // with the file GUID saved earlier for the same QuestionItemID, if there is
                    // one.
                    foreach (var item in formItem.QuestionItemList.OrderBy(m => m.RowOrder))
                    {
                        var imageFileGUID = previousAnswer?.QuestionItemAnswerList?.FirstOrDefault(m => m.QuestionItemID == item.QuestionItemID)?.Value;

                        formItemDropper.Children.Add(new FormQuestionPictureUploadItem(item.QuestionItemID, item.Value, imageFileGUID,null,true));
                    }
                    break;
                case FormItemType.MultiPictureQuestion:
                    // Property 0 is the minimum and property 1 the maximum number of pictures;
                    // int.Parse throws if either is not an integer.
                    MinNumberOfChoices = int.Parse(formItem.FormItemQuestionProperties.ElementAt(0));
                    MaxNumberOfChoices = int.Parse(formItem.FormItemQuestionProperties.ElementAt(1));

                    infoLabel.Text = MultiPictureSubTitleGet(MinNumberOfChoices, MaxNumberOfChoices);
                    infoLabel.IsVisible = true;

                    var multiPictureFlex = new FlexLayout() { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap };

                    // Restores earlier uploads in their saved ValueOrder, which GetFormItemAnswer
                    // sets from their position.
                    var previousImageFileGUIDs = previousAnswer?.QuestionItemAnswerList?.OrderBy(n => n.ValueOrder).ToList() ?? new List<QuestionItemAnswer>();

                    foreach (var previousImageFileGUID in previousImageFileGUIDs)
                    {
                        multiPictureFlex.Children.Add(new FormQuestionPictureUploadItem(0, "", previousImageFileGUID.Value, MultiPictureRefresh, true));
                    }

                    // The trailing empty slot is active only while fewer than the maximum pictures
                    // exist. With a maximum of 3 and 3 restored, Count is 3 and the slot is
                    // disabled; with 2 restored it is active.
                    multiPictureFlex.Children.Add(new FormQuestionPictureUploadItem(0, "", null, MultiPictureRefresh, multiPictureFlex.Children.Count < MaxNumberOfChoices));

                    // The flex layout must be child 0 and the label below child 1 of
                    // formItemDropper, because MultiPictureRefresh and GetFormItemAnswer read them
                    // at those indexes.
                    formItemDropper.Children.Add(multiPictureFlex);

                    var maxText = "Maximalt antal bilder har laddats upp";
                    // Starts hidden. MultiPictureRefresh fades it in once no further slot is
                    // active.
                    formItemDropper.Children.Add(new Label
                    {
                        Text = maxText,
                        TextColor = (Color)Application.Current.Resources["LightTextColor"],
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        IsVisible = false,
                        Margin = new Thickness(30, 20, 30, 0),
                        VerticalTextAlignment = TextAlignment.Center,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center,
                    });
                    break;
                /* Picture Questions */

                /* Choice Questions */
                case FormItemType.MultiChoiceQuestion:
                    MinNumberOfChoices = int.Parse(formItem.FormItemQuestionProperties.ElementAt(0));
                    MaxNumberOfChoices = int.Parse(formItem.FormItemQuestionProperties.ElementAt(1));

                    // Exactly one choice is required, so each option acts as a single selection
                    // and Ob_OnClicked advances on tap.
                    if (MinNumberOfChoices == 1 && MaxNumberOfChoices == 1)
                    {
                        // Next stays disabled until a choice exists; a restored answer re-enables
                        // it in the loop below.
                        nextButton.IsEnabled = false;

                        // Options are shown as FormQuestionSingleChoiceItem, stacked vertically
                        // and centred, only when there are fewer than 3 and none is longer than 7
                        // characters (for example two short options). Otherwise
                        // FormQuestionSingleChoiceRadioItem is used.
                        var singleChoiceRadioRenderer = formItem.QuestionItemList.Count() < 3 && !formItem.QuestionItemList.Any(m => (m.Value ?? "").Length > 7); // Some random number that i think looks good

                        if (singleChoiceRadioRenderer)
                        {
                            formItemDropper.Orientation = StackOrientation.Vertical;
                            formItemDropper.HorizontalOptions = LayoutOptions.Center;
                        }

                        foreach (var item in formItem.QuestionItemList.OrderBy(m => m.RowOrder))
                        {
                            var ourAnswer = previousAnswer?.QuestionItemAnswerList?.FirstOrDefault(m => m.QuestionItemID == item.QuestionItemID);

                            if (ourAnswer != null)
                                nextButton.IsEnabled = true;

                            if (singleChoiceRadioRenderer)
                            {
                                // Each compact option is a third of the screen width.
                                var ob = new FormQuestionSingleChoiceItem
                                {
                                    QuestionItemID = item.QuestionItemID,
                                    IsToggled = ourAnswer != null,
                                    Title = item.Value,
                                    WidthRequest = (App.Current.ScreenWidth / 3)
                                };

                                ob.OnClicked += Ob_OnClicked;

                                formItemDropper.Children.Add(ob);
                            }
                            else
                            {
                                var ob = new FormQuestionSingleChoiceRadioItem
                                {
                                    QuestionItemID = item.QuestionItemID,
                                    IsToggled = ourAnswer != null,
                                    Title = item.Value,
                                };

                                ob.OnClicked += Ob_OnClicked;

                                formItemDropper.Children.Add(ob);
                            }
                        }
                    }
                    else
                    {
                        // For other ranges the hint is shown and Next is left as it is; the count
                        // is enforced in CanGoNext.
                        infoLabel.Text = $"Välj minst {this.MinNumberOfChoices} och max {this.MaxNumberOfChoices} alternativ";
                        infoLabel.IsVisible = true;

                        foreach (var item in formItem.QuestionItemList.OrderBy(m => m.RowOrder))
                        {
                            var ourAnswer = previousAnswer?.QuestionItemAnswerList?.FirstOrDefault(m => m.QuestionItemID == item.QuestionItemID);

                            formItemDropper.Children.Add(new FormQuestionMultiChoiceItem
                            {
                                QuestionItemID = item.QuestionItemID,
                                IsToggled = ourAnswer != null,
                                Title = item.Value,
                            });
                        }
                    }
                    break;
                /* Choice Questions */

                /* Data Questions */
                case FormItemType.Integer:
                    // Properties 0 and 1 are the inclusive bounds, and property 2 is a unit passed
                    // to the control.
                    MinValue = int.Parse(formItem.FormItemQuestionProperties.ElementAt(0));
                    MaxValue = int.Parse(formItem.FormItemQuestionProperties.ElementAt(1));

                    var unit = formItem.FormItemQuestionProperties.ElementAt(2);

                    // Only the first saved entry is used, since data questions store a single
                    // value.
                    var ourIntAnswer = previousAnswer?.QuestionItemAnswerList?.FirstOrDefault()?.Value;

                    // This sets the initial state only; from then on QuestionInteger_TextChanged
                    // recomputes it on every edit.
                    nextButton.IsEnabled = !string.IsNullOrEmpty(ourIntAnswer);

                    var q = new FormQuestionIntegerItem(ourIntAnswer, unit, MinValue, MaxValue);
                    q.Entry.TextChanged += QuestionInteger_TextChanged;
                    formItemDropper.Children.Add(q);
                    break;
                case FormItemType.Decimal:
                    // Same layout as Integer, but the bounds are parsed with
                    // AppHelper.StringToDouble.
                    MinValueDouble = (AppHelper.StringToDouble(formItem.FormItemQuestionProperties.ElementAt(0)) ?? 0);
                    MaxValueDouble = (AppHelper.StringToDouble(formItem.FormItemQuestionProperties.ElementAt(1)) ?? 0);

                    var unitDecimal = formItem.FormItemQuestionProperties.ElementAt(2);

                    var ourDoubleAnswer = previousAnswer?.QuestionItemAnswerList?.FirstOrDefault()?.Value;

                    nextButton.IsEnabled = !string.IsNullOrEmpty(ourDoubleAnswer);

                    var qqq = new FormQuestionDecimalItem(ourDoubleAnswer, unitDecimal, MinValueDouble, MaxValueDouble);
                    qqq.Entry.TextChanged += QuestionDecimal_TextChanged;
                    formItemDropper.Children.Add(qqq);
                    break;
                case FormItemType.Text:
                    // Property 0 is the maximum number of characters.
                    MaxCharacterCount = int.Parse(formItem.FormItemQuestionProperties.ElementAt(0));

                    var ourStringAnswer = previousAnswer?.QuestionItemAnswerList?.FirstOrDefault()?.Value;

                    nextButton.IsEnabled = !string.IsNullOrEmpty(ourStringAnswer);

                    var qq = new FormQuestionTextItem(ourStringAnswer, MaxCharacterCount);
                    // Kept in fields so the change handler and CanGoNext can reach the editor and
                    // counter.
                    Editor = qq.Editor;
                    Editor.TextChanged += QuestionText_TextChanged;
                    CountLabel = qq.CountLabel;
                    formItemDropper.Children.Add(qq);
                    // Calling the handler once sets the counter and Next state before any typing.
                    // For example, a restored 12-character answer with a maximum of 200 shows
                    // "(12/200)".
                    QuestionText_TextChanged(this.CountLabel, new TextChangedEventArgs("", ourStringAnswer ?? ""));
                    break;
                case FormItemType.DateTime:
                    // Property 0 and property 1 are passed to the date control unchanged. The Next
                    // state is not touched here, and ValidateTimeInput decides in CanGoNext.
                    dateFormatType = formItem.FormItemQuestionProperties.ElementAt(0);
                    dateRestrictionType = formItem.FormItemQuestionProperties.ElementAt(1);

                    var ourDateAnswer = previousAnswer?.QuestionItemAnswerList?.FirstOrDefault()?.Value;

                    var w = new FormQuestionDateTimeItem(ourDateAnswer, dateFormatType, dateRestrictionType, savedTimestamp);

                    formItemDropper.Children.Add(w);
                    break;
                    /* Data Questions */

                /* Fail-Safe/Info-page */
                default:
                    // InformationText items arrive here and hide the question label. Any other
                    // unhandled type shows only the question text with no answer control.
                    if (isInfoType)
                    {
                        formItemQuestion.IsVisible = false;
                    }
                    break;
                    /* Fail-Safe/Info-page */
            }
        }

        /// <summary>
        /// The bottom space is the device's safe-area padding, but never less than 10.
        /// </summary>
        public double VerticalBottomSpace => Math.Max(App.Current.SafeBottomPadding, 10);

        /// <summary>
        /// Examples: (0,1) gives "Ladda upp 1 bild (frivilligt)", (0,5) gives "max 5 bilder
        /// (frivilligt)", (2,2) gives "Ladda upp 2 bilder ", and (1,4) gives "minst 1 och max 4".
        /// </summary>
        string MultiPictureSubTitleGet(int minNoOfPics, int maxNoOfPics)
        {
            string res;
            if (minNoOfPics == 0)
            {
                if (maxNoOfPics == 1)
                    res = $"Ladda upp 1 bild (frivilligt)";
                else
                    res = $"Ladda upp max {maxNoOfPics} bilder (frivilligt)";
            }
            else if (minNoOfPics == maxNoOfPics)
            {
                if (minNoOfPics == 1)
                    res = $"Ladda upp 1 bild";
                else
                    res = $"Ladda upp {minNoOfPics} bilder ";
            }
            else
            {
                res = $"Ladda upp minst {minNoOfPics} och max {maxNoOfPics} bilder";
            }

            return res;
        }

        /// <summary>
        /// Callback from the multi-picture upload controls. It compacts the slots, keeps exactly
        /// one empty trailing slot when there is room, and shows or hides the limit label.
        /// </summary>
        async void MultiPictureRefresh()
        {
            var tasks = new List<Task>();

            var flex = (formItemDropper.Children.ElementAt(0) as FlexLayout);

            // Removes every empty slot except the last child; i advances only when a child is
            // kept. For example, [A, empty, B, empty] becomes [A, B, empty].
            for (var i = 0; i < flex.Children.Count;)
            {
                var child = flex.Children.ElementAt(i) as FormQuestionPictureUploadItem;
                if (child.FileGUID == null && i < flex.Children.Count - 1)
                    flex.Children.RemoveAt(i);
                else
                    i++;
            }

            // If the last slot now holds a file, a new empty slot is appended and faded in.
            var formCameraItem = (FormQuestionPictureUploadItem)flex.Children.Last();

            bool isActive;

            if (formCameraItem.FileGUID != null)
            {
                // The count here includes the filled last slot. With a maximum of 3 and [A, B, C],
                // 3 < 3 is false, so the new slot is inactive.
                isActive = flex.Children.Count < MaxNumberOfChoices;

                var pictureItem = new FormQuestionPictureUploadItem(0, "", null, this.MultiPictureRefresh, isActive)
                {
                    Opacity = 0
                };
                flex.Children.Add(pictureItem);

                tasks.Add(pictureItem.FadeTo(1, 1000));
            }
            else
            {
                // The last slot is empty, so it is left out of the count. [A, B, empty] with a
                // maximum of 3 gives 2 < 3, so the slot stays active.
                isActive = flex.Children.Count - 1 < MaxNumberOfChoices;

                formCameraItem.IsActive = isActive;
            }

            // This is the label added second in the constructor.
            var maxText = formItemDropper.Children.ElementAt(1) as Label;

            if (isActive)
            {
                maxText.IsVisible = false;
            }
            else
            {
                // Fades in only when the label is hidden, so repeated refreshes at the limit do
                // not restart the animation.
                if (maxText.IsVisible == false)
                {
                    maxText.Opacity = 0;
                    maxText.IsVisible = true;

                    tasks.Add(maxText.FadeTo(1, 1000));
                }
            }

            // Waits for whichever fades were started; the list may be empty.
            await Task.WhenAll(tasks);
        }


        /// <summary>
        /// Next is enabled only while the text parses as an integer within the bounds. With 0 to
        /// 10, "11" or "abc" disables it.
        /// </summary>
        void QuestionInteger_TextChanged(object sender, TextChangedEventArgs e)
        {
            nextButton.IsEnabled = IsIntWithinRange(e.NewTextValue, MinValue, MaxValue);
        }

        void QuestionDecimal_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Input with a misplaced separator is reverted to the previous text. The revert is
            // posted to the main thread instead of being applied inside this handler, and the Next
            // state is left unchanged.
            if (!IsDecimalPointOk(e.NewTextValue))
            {
                Task.Run(() =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        (sender as Entry).Text = e.OldTextValue;
                    });
                });

                return;
            }

            nextButton.IsEnabled = IsDoubleWithinRange(e.NewTextValue, MinValueDouble, MaxValueDouble);
        }

        /// <summary>
        /// Updates the counter and Next state. Text over the limit is replaced with OldTextValue,
        /// which raises this handler again with the shorter text. For example, with a maximum of
        /// 10, pasting 12 characters briefly shows "(12/10)" before the old count returns.
        /// </summary>
        void QuestionText_TextChanged(object sender, TextChangedEventArgs e)
        {
            int size = 0;

            if (e.NewTextValue != null)
                size = e.NewTextValue.Length;

            nextButton.IsEnabled = size > 0;

            CountLabel.Text = $"({size}/{MaxCharacterCount})";

            if (size > MaxCharacterCount)
                Editor.Text = e.OldTextValue;

            // The counter turns bold exactly at the limit.
            if (size == MaxCharacterCount)
                CountLabel.FontAttributes = FontAttributes.Bold;
            else
                CountLabel.FontAttributes = FontAttributes.None;
        }

        /// <summary>
        /// A height of -1 means the scroll view has not been laid out yet.
        /// </summary>
        private void Scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (scroll.Height == -1)
                return;

            var scrollY = scroll.ScrollY;

            // The shade hides when the content's bottom is within 10 units of the viewport's
            // bottom. With dropper 1000 and scroll 600 high, ScrollY 390 gives 610 <= 610
            // (hidden), while ScrollY 0 gives 1000 > 610 (shown).
            var calculated = ((dropper.Height - scrollY) <= (scroll.Height + 10));

            if (calculated)
            {
                fadeBG.Opacity = 0;
            }
            else
            {
                fadeBG.Opacity = 1;
            }
        }

        /// <summary>
        /// Clears the toggle on every other option of the sender's kind, then runs the Next logic,
        /// so one tap both selects and tries to advance.
        /// </summary>
        private void Ob_OnClicked(object sender, EventArgs e)
        {
            if (sender is FormQuestionSingleChoiceItem)
            {
                var senderAsSCI = (FormQuestionSingleChoiceItem)sender;

                for (var i = 0; i < formItemDropper.Children.Count(); i++)
                {
                    var child = formItemDropper.Children.ElementAt(i) as FormQuestionSingleChoiceItem;

                    if (child != null && child != senderAsSCI)
                        child.IsToggled = false;
                }
            }

            if (sender is FormQuestionSingleChoiceRadioItem)
            {
                var senderAsSCI = (FormQuestionSingleChoiceRadioItem)sender;

                for (var i = 0; i < formItemDropper.Children.Count(); i++)
                {
                    var child = formItemDropper.Children.ElementAt(i) as FormQuestionSingleChoiceRadioItem;

                    if (child != null && child != senderAsSCI)
                        child.IsToggled = false;
                }
            }

            NextButton_Clicked(sender, e);
        }

        /// <summary>
        /// The isAppeared flag limits the camera prompt, focus and PresentPage to the first
        /// appearance, so returning from a later page does not repeat them. If no IVoiceOverManager
        /// is registered, VoiceOver counts as off, and focus is set only when VoiceOver is off.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Togglat beteende att automagiskt leta rätt på tangentbord etc i denna specifika fråga.
            if (!isAppeared)
            {
                isAppeared = true;

                var voiceOverManager = DependencyService.Get<IVoiceOverManager>();

                var isVoiceOverEnabled = voiceOverManager != null ? voiceOverManager.IsVoiceOverEnabled() : false;

                if (formItem.FormItemType == FormItemType.PictureQuestion)
                {
                    await AppHelper.AskForCameraPermissions();
                }
                else if (formItem.FormItemType == FormItemType.MultiPictureQuestion)
                {
                    await AppHelper.AskForCameraPermissions();
                }
                else if (formItem.FormItemType == FormItemType.Integer && !isVoiceOverEnabled)
                {
                    (formItemDropper.Children.Last() as FormQuestionIntegerItem).Entry.Focus();
                }
                else if (formItem.FormItemType == FormItemType.Decimal && !isVoiceOverEnabled)
                {
                    (formItemDropper.Children.Last() as FormQuestionDecimalItem).Entry.Focus();
                }
                else if (formItem.FormItemType == FormItemType.Text && !isVoiceOverEnabled)
                {
                    (formItemDropper.Children.Last() as FormQuestionTextItem).Editor.Focus();
                }
                else if (formItem.FormItemType == FormItemType.DateTime && !isVoiceOverEnabled && Device.RuntimePlatform == Device.iOS)
                {
                    (formItemDropper.Children.Last() as FormQuestionDateTimeItem).DatePicker.Focus();
                }

                // This may do nothing yet if the web view has not sized itself;
                // ExtendedWebView_SizeChanged calls it again.
                PresentPage();
            }
        }

        void PresentPage()
        {
            if (isAppeared && isWebViewDone)
            {
                // Fades the whole content in over 350 ms.
                dropper.FadeTo(1, 350, Easing.SinOut);

                // Sets the bottom shade for the starting position, since no scroll event has fired
                // yet.
                Scroll_Scrolled(this, new ScrolledEventArgs(scroll.ScrollX, scroll.ScrollY));
            }
        }

        /// <summary>
        /// Moves a visible item down by distance and slides it back over distance*3 ms, for example
        /// 20 units over 60 ms. Hidden items are left untouched.
        /// </summary>
        void ShowItNice(View item, int distance)
        {
            if (!item.IsVisible)
                return;

            item.TranslationY = distance;

            item.TranslateTo(0, 0, (uint)(distance * 3), Easing.SinOut);
        }

        /// <summary>
        /// Builds the answer from the current controls. It returns null for picture or choice items
        /// with nothing uploaded or selected, and for types not handled here such as
        /// InformationText. Data types always return one entry, even when it is empty.
        /// </summary>
        FormItemAnswer GetFormItemAnswer()
        {
            var myanswer = new FormItemAnswer { FormIndex = this.formItemIndex };

            FormItem myQuestionFormItem = this.formItem;

            if (myQuestionFormItem.FormItemType == FormItemType.PictureQuestion)
            {
                var myval = new List<QuestionItemAnswer>();

                // We need to access the FileGUID for the the QuestionItem that is uploaded
                // We only accept one image per text
                for (int i = 0; i < formItemDropper.Children.Count(); i++)
                {
                    FormQuestionPictureUploadItem element = formItemDropper.Children.ElementAt(i) as FormQuestionPictureUploadItem;
                    // Only slots that hold an uploaded file are included.
                    if ((element != null) && (element.FileGUID != null))
                    {
                        myval.Add(new QuestionItemAnswer
                        {
                            QuestionItemID = element.QuestionItemID,
                            Value = element.FileGUID,
                            ValueType = nameof(element.FileGUID),
                        });
                    }
                }
                if (myval.Count() > 0)
                {
                    myanswer.FormItemID = this.formItem.FormItemID;
                    myanswer.QuestionItemAnswerList = myval;
                    return myanswer;
                }
            }
            else if (myQuestionFormItem.FormItemType == FormItemType.MultiPictureQuestion)
            {
                var myval = new List<QuestionItemAnswer>();

                // Child 0 is the flex layout of upload slots added in the constructor.
                var child = formItemDropper.Children.ElementAt(0) as FlexLayout;

                for (int i = 0; i < child.Children.Count(); i++)
                {
                    FormQuestionPictureUploadItem element = child.Children.ElementAt(i) as FormQuestionPictureUploadItem;

                    // ValueOrder records each filled slot's position, which the constructor uses
                    // to restore the order.
                    if (element?.FileGUID != null)
                    {
                        myval.Add(new QuestionItemAnswer
                        {
                            QuestionItemID = element.QuestionItemID,
                            Value = element.FileGUID,
                            ValueType = nameof(element.FileGUID),
                            ValueOrder = i
                        });
                    }
                }
                if (myval.Count() > 0)
                {
                    myanswer.FormItemID = this.formItem.FormItemID;
                    myanswer.QuestionItemAnswerList = myval;
                    return myanswer;
                }
            }
            else if (myQuestionFormItem.FormItemType == FormItemType.MultiChoiceQuestion)
            {
                List<QuestionItemAnswer> myval = new List<QuestionItemAnswer>();

                // We need to access the ID for the multi choice that is selected
                // We accept multiple values
                for (int i = 0; i < formItemDropper.Children.Count(); i++)
                {
                    // Each child is tested against all three option kinds, so selections are found
                    // whichever layout the constructor chose.
                    FormQuestionMultiChoiceItem multi = formItemDropper.Children.ElementAt(i) as FormQuestionMultiChoiceItem;

                    if ((multi != null) && multi.IsToggled)
                    {
                        myval.Add(new QuestionItemAnswer()
                        {
                            QuestionItemID = multi.QuestionItemID
                        });
                    }

                    FormQuestionSingleChoiceItem single = formItemDropper.Children.ElementAt(i) as FormQuestionSingleChoiceItem;

                    if ((single != null) && single.IsToggled)
                    {
                        myval.Add(new QuestionItemAnswer()
                        {
                            QuestionItemID = single.QuestionItemID
                        });
                    }

                    FormQuestionSingleChoiceRadioItem singleRadio = formItemDropper.Children.ElementAt(i) as FormQuestionSingleChoiceRadioItem;

                    if ((singleRadio != null) && singleRadio.IsToggled)
                    {
                        myval.Add(new QuestionItemAnswer()
                        {
                            QuestionItemID = singleRadio.QuestionItemID
                        });
                    }
                }
                if (myval.Count() > 0)
                {
                    myanswer.FormItemID = this.formItem.FormItemID;
                    myanswer.QuestionItemAnswerList = myval;
                    return myanswer;
                }
            }
            else if (myQuestionFormItem.FormItemType == FormItemType.Integer)
            {
                var myval = new List<QuestionItemAnswer>();

                // Data questions have a single control at index 0 and store their value with
                // QuestionItemID 0.
                FormQuestionIntegerItem integer = formItemDropper.Children.ElementAt(0) as FormQuestionIntegerItem;
                myval.Add(new QuestionItemAnswer()
                {
                    QuestionItemID = 0,
                    Value = integer.ValueAsString
                });

                myanswer.FormItemID = this.formItem.FormItemID;
                myanswer.QuestionItemAnswerList = myval;
                return myanswer;
            }
            else if (myQuestionFormItem.FormItemType == FormItemType.Decimal)
            {
                var myval = new List<QuestionItemAnswer>();

                FormQuestionDecimalItem decimalItem = formItemDropper.Children.ElementAt(0) as FormQuestionDecimalItem;
                myval.Add(new QuestionItemAnswer()
                {
                    QuestionItemID = 0,
                    Value = decimalItem.ValueAsString
                });

                myanswer.FormItemID = this.formItem.FormItemID;
                myanswer.QuestionItemAnswerList = myval;
                return myanswer;
            }
            else if (myQuestionFormItem.FormItemType == FormItemType.Text)
            {
                var myval = new List<QuestionItemAnswer>();

                FormQuestionTextItem text = formItemDropper.Children.ElementAt(0) as FormQuestionTextItem;
                myval.Add(new QuestionItemAnswer()
                {
                    QuestionItemID = 0,
                    Value = text.Value
                });

                myanswer.FormItemID = this.formItem.FormItemID;
                myanswer.QuestionItemAnswerList = myval;
                return myanswer;
            }
            else if (myQuestionFormItem.FormItemType == FormItemType.DateTime)
            {
                var myval = new List<QuestionItemAnswer>();

                FormQuestionDateTimeItem datetime = formItemDropper.Children.ElementAt(0) as FormQuestionDateTimeItem;
                myval.Add(new QuestionItemAnswer()
                {
                    QuestionItemID = 0,
                    Value = datetime.ValueAsString
                });

                myanswer.FormItemID = this.formItem.FormItemID;
                myanswer.QuestionItemAnswerList = myval;
                return myanswer;
            }

            return null;
        }

        /// <summary>
        /// Shows an alert and returns false when the answer breaks the item's rules. For
        /// PictureQuestion, each upload control decides through its own CanGoNext, with no alert
        /// here. For multi-picture items only the minimum is checked, since the maximum is limited
        /// by deactivating the empty slot.
        /// </summary>
        async Task<bool> CanGoNext(FormItemAnswer answer)
        {
            if (formItem.FormItemType == FormItemType.PictureQuestion)
            {
                for (int i = 0; i < formItemDropper.Children.Count(); i++)
                {
                    FormQuestionPictureUploadItem child = formItemDropper.Children.ElementAt(i) as FormQuestionPictureUploadItem;

                    if (child != null && child.CanGoNext() == false)
                        return false;
                }
            }
            else if (formItem.FormItemType == FormItemType.MultiPictureQuestion)
            {
                // A null answer counts as zero pictures.
                var count = answer?.QuestionItemAnswerList?.Count() ?? 0;

                if (count < MinNumberOfChoices)
                {
                    // For example, a minimum of 3 with 1 uploaded gives diff 2 and the title "2
                    // bilder saknas".
                    var diff = MinNumberOfChoices - count;

                    string title;

                    if (diff == 1)
                        title = $"{diff} bild saknas";
                    else
                        title = $"{diff} bilder saknas";

                    string msg;
                    if (MinNumberOfChoices == 1)
                        msg = $"Du måste ladda upp minst {MinNumberOfChoices} bild för att kunna gå vidare.";
                    else
                        msg = $"Du måste ladda upp minst {MinNumberOfChoices} bilder för att kunna gå vidare.";

                    await App.Current.MainPage.DisplayAlert(title, msg, "OK");

                    return false;
                }
            }
            else if (formItem.FormItemType == FormItemType.MultiChoiceQuestion)
            {
                var count = answer?.QuestionItemAnswerList?.Count() ?? 0;

                // The count must lie within both bounds. With 1 to 2, selecting 3 options or none
                // fails.
                if (!((count >= MinNumberOfChoices) && (count <= MaxNumberOfChoices)))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Obs", $"Du måste välja minst {MinNumberOfChoices} och maximalt {MaxNumberOfChoices} val", "OK");
                    return false;
                }
            }
            else if (formItem.FormItemType == FormItemType.Integer)
            {
                // Integer answers are never null from GetFormItemAnswer, so the first entry is
                // always there.
                if (!IsIntWithinRange(answer?.QuestionItemAnswerList?.ElementAt(0).Value, MinValue, MaxValue))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Obs", $"Du måste skriva in ett heltal mellan {MinValue} och {MaxValue}", "OK");
                    return false;
                }
            }
            else if (formItem.FormItemType == FormItemType.Decimal)
            {
                if (!IsDoubleWithinRange(answer?.QuestionItemAnswerList?.ElementAt(0).Value, MinValueDouble, MaxValueDouble))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Obs", $"Du måste skriva in ett decimaltal mellan {MinValueDouble} och {MaxValueDouble}", "OK");
                    return false;
                }
            }
            else if (formItem.FormItemType == FormItemType.Text)
            {
                // The editor's text is checked directly rather than the built answer.
                if (this.Editor.Text.Count() == 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Obs", "Du måste skriva minst ett tecken", "OK");
                    return false;
                }
            }
            else if (formItem.FormItemType == FormItemType.DateTime)
            {
                // Validation is left to the date control: Item1 is the pass flag and Item2 the
                // message to show.
                var timerangecheck = (formItemDropper.Children.Last() as FormQuestionDateTimeItem).ValidateTimeInput();

                if (timerangecheck.Item1 == false)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Obs", timerangecheck.Item2, "OK");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false for null or non-integer text; the bounds are inclusive.
        /// </summary>
        bool IsIntWithinRange(string valueAsString, int minValue, int maxValue)
        {
            if (int.TryParse(valueAsString, out var q))
            {
                if (q >= minValue && q <= maxValue)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The separator check runs first, so text such as "12,,5" fails before parsing.
        /// </summary>
        bool IsDoubleWithinRange(string valueAsString, double minValue, double maxValue)
        {
            if (!IsDecimalPointOk(valueAsString))
                return false;

            if (AppHelper.StringToDouble(valueAsString) is double q)
            {
                if (q >= minValue && q <= maxValue)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Check if there are exactly one decimal comma (svenska) or decimal point (international)
        /// Used to reject input like "12,,"
        /// Used to reject input like "12,55,55"
        /// </summary>
        bool IsDecimalPointOk(string valueAsString)
        {
            // When both characters appear, only the comma is split on.
            var hasComma = valueAsString.Contains(",");
            var hasPoint = valueAsString.Contains(".");

            if (hasComma || hasPoint)
            {
                // Check that only one decimal comma/point exists
                var l = valueAsString.Split(((hasComma) ? ',' : '.'));

                if (l.Length != 2)
                {
                    return false;
                }

                // Only allow 3 decimals
                if (l[1].Length > 3)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Saves without validation whenever the page leaves view, both when a page is pushed and
        /// when going back. A null answer removes any stored one.
        /// </summary>
        protected override void OnDisappearing()
        {
            // This save should happen even when you click "tipsa"
            var myanswer = GetFormItemAnswer();

            StoreAnswer(myanswer);
        }

        /// <summary>
        /// Rebuilds the list without this item's entry before adding the new one, so each
        /// FormItemID has at most one answer. A null answer just clears it.
        /// </summary>
        void StoreAnswer(FormItemAnswer myanswer)
        {
            // Save my answer to the in-memory answer list
            formManager.InProgressFormItemAnswerList = formManager.InProgressFormItemAnswerList.Where(m => m.FormItemID != formItem.FormItemID).ToList();

            if (myanswer != null)
                formManager.InProgressFormItemAnswerList.Add(myanswer);
        }

        /// <summary>
        /// Validates, stores and then pushes the next page. The Next button is enabled again once
        /// the push completes.
        /// </summary>
        async void NextButton_Clicked(object sender, EventArgs e)
        {
            var myanswer = GetFormItemAnswer();

            if (!(await CanGoNext(myanswer)))
                return;

            StoreAnswer(myanswer);

            // GetNextIndex receives the visit history; null means there are no more questions.
            var nextFormItemIndex = formManager.GetNextIndex(formItemIndex, formItemIndexList);

            if (nextFormItemIndex != null)
            {
                await Navigation.PushAsync(new FormQuestionPage(formManager, nextFormItemIndex.Value, savedTimestamp, formItemIndexList));
            }
            else if (formManager.FormInfo.UseUnitIDList)
            {
                if (formManager.FormInfo.UnitMustBeSelected)
                {
                    await Navigation.PushAsync(new FormUnitPage(formManager, formItemIndexList));
                }
                else
                {
                    var unit = App.Current.UnitList.FirstOrDefault(m => formManager.FormInfo.UnitIDList.ElementAt(0) == m.UnitID);
                    await Navigation.PushAsync(new FormConfirmPage(formManager, formItemIndexList, unit));
                }
            }
            else
            {
                await Navigation.PushAsync(new FormConfirmPage(formManager, formItemIndexList, null));
            }

            nextButton.IsEnabled = true;
        }

        void SetWebView(string txt)
        {
            // The Markdown description is converted to HTML with CommonMark. It is wrapped with a
            // viewport meta tag and a stylesheet link, resolved against the BaseUrl set below.
            var header = "\r\n<head>\r\n<meta name='viewport' content='width=device-width, initial-scale=1.0, user-scalable=no'>\r\n<link rel='stylesheet' href='default.css' >\r\n</head>";
            var body = "\r\n<body>" + CommonMark.CommonMarkConverter.Convert(txt) + "</body>";
            var html = "<html>" + header + body + "</html>";

            // The height of 8 is the starting value that ExtendedWebView_SizeChanged treats as not
            // yet sized.
            extendedWebView = new ExtendedWebView
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 640, // Så länge höjden fortfarande är 0, låtsas bredden vara något tidigt, webview bug gör att min kod tar den
                HeightRequest = 8,
            };


            var htmlSource = new HtmlWebViewSource();
            // The base URL comes from the platform's IBaseUrl service, so the relative stylesheet
            // link resolves.
            htmlSource.BaseUrl = DependencyService.Get<IBaseUrl>().Get();
            htmlSource.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            htmlSource.Html = html;

            extendedWebView.SetBinding(HtmlWebViewSource.HtmlProperty, "HTMLDesc");
            extendedWebView.Source = htmlSource;
            extendedWebView.Margin = new Thickness(-4,0,0,0);
            extendedWebView.BindingContextChanged += (object sender, EventArgs args) =>
            {
                htmlSource.BindingContext = htmlSource.BindingContext;
            };
            extendedWebView.SizeChanged += ExtendedWebView_SizeChanged;

            // Done
            dropper.Children.Add(extendedWebView);
        }

        /// <summary>
        /// Size changes are ignored while HeightRequest is still the 8 set in SetWebView. The first
        /// change after that marks the description ready and calls PresentPage.
        /// </summary>
        private void ExtendedWebView_SizeChanged(object sender, EventArgs e)
        {
            // Ignorera 0 storlek (för att fixa webview bugg)
            if (extendedWebView.HeightRequest == 8)
                return;

            isWebViewDone = true;
            PresentPage();
        }

        /// <summary>
        /// After confirmation, the page pops to the root when the stack starts with IssuePage, and
        /// otherwise closes the modal stack it was shown in.
        /// </summary>
        async void CancelButton_Clicked(object sender, EventArgs e)
        {
            var accept = await App.Current.MainPage.DisplayAlert("Avbryt", "Alla dina svar kommer att gå förlorade om du avbryter. Vill du avbryta?", "Ja, avbryt", "Nej");

            if (accept)
            {
                // This should be improved when we have a proper menu.
                if (Navigation.NavigationStack[0] is IssuePage)
                {
                    await Navigation.PopToRootAsync();
                }
                else
                {
                    await Navigation.PopModalAsync();
                }
            }
        }
    }
}
