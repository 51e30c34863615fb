/*
 * Builds a read-only page that shows one saved form answer. The constructor walks the saved
 * answers in the form's row order and adds to the dropper stack one question label per item,
 * followed by a rendering chosen by the item's type. It then fills in an optional section with the
 * linked unit and the save time. The edit button copies the saved answers into the manager's
 * in-progress list and opens the question flow at the first question. All data comes from the
 * FormManager passed in, which the page keeps for that button.
 */
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Forms;
using App2.Managers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using System;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Net.Http;
using System.Net.Http.Headers;
using Plugin.Media.Abstractions;
using Plugin.Media;
using FFImageLoading.Transformations;
using SkiaSharp;
using Exception = System.Exception;
using Newtonsoft.Json;
using MvvmHelpers;
using System.Text.Json;
using System.ComponentModel;

namespace App2.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormPage : ContentPage
    {
        /// <summary>
        /// Kept so EditButton_Clicked can reuse the same form, saved answer and issue item that the
        /// constructor rendered.
        /// </summary>
        private FormManager formManager { get; set; }
        /// <summary>
        /// Only loads the XAML layout. formManager stays null on this path and no form content is
        /// added.
        /// </summary>
        public FormPage()
        {
            InitializeComponent();
        }
        public FormPage(FormManager formManager)
        {
            this.formManager = formManager;
            InitializeComponent();

            // Form, IssueItemForm and SavedFormAnswer must all be non-null here, because they are
            // dereferenced without checks throughout the constructor.
            Title = formManager.Form.Name;

            editButton.IsEnabled = formManager.IssueItemForm.CanBeEdited;

            // The description label is added before the loop, so it always sits above the first
            // question.
            if (!string.IsNullOrWhiteSpace(formManager.Form.Description))
            {
                Label descriptionLbl = new()
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    Text = formManager.Form.Description,
                    TextColor = (Color)Application.Current.Resources["MediumTextColor"],
                    Margin = new Thickness(10, 10, 10, 0),
                };
                // On iOS the label gets a help text and is placed in the accessibility tree so
                // VoiceOver announces it as a heading. Other platforms skip this.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    AutomationProperties.SetHelpText(descriptionLbl, "Rubrik");
                    AutomationProperties.SetIsInAccessibleTree(descriptionLbl, true);
                }
                dropper.Children.Add(descriptionLbl);
            }

            // Answers are sorted by the RowOrder of their matching form item. Single throws
            // InvalidOperationException if an answer's FormItemID matches no form item or more
            // than one.
            foreach (FormItemAnswer formItemAnswer in formManager.SavedFormAnswer.FormItemAnswerList.OrderBy(m => formManager.Form.FormItemList.Single(n => n.FormItemID == m.FormItemID).RowOrder))
            {
                FormItem formItem = formManager.Form.FormItemList.Where(m => m.FormItemID == formItemAnswer.FormItemID).First();


                // create layout
                Label sourceLbl = new()
                {
                    Text = formItem.Question,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = (Color)Application.Current.Resources["MediumTextColor"],
                    Margin = new Thickness(10, 20, 10, 0),
                };
                if (Device.RuntimePlatform == Device.iOS)
                {
                    AutomationProperties.SetHelpText(sourceLbl, "Rubriknivå 2");
                    AutomationProperties.SetIsInAccessibleTree(sourceLbl, true);
                }
                dropper.Children.Add(sourceLbl);

                // Exactly one branch below renders the answer for this item. A type that matches
                // no branch shows only the question label.
                if (formItem.FormItemType == (int)FormItemTypeEnum.Image)
                {
                    // Each image answer is ordered by its question item's RowOrder and paired with
                    // that question item's Value as the caption.
                    foreach (QuestionItemAnswer questionItemAnswer in formItemAnswer.QuestionItemAnswerList.OrderBy(n => formItem.QuestionItemList.Single(m => m.QuestionItemID == n.QuestionItemID).RowOrder))
                    {
                        QuestionItem questionItem = formItem.QuestionItemList.Where(m => m.QuestionItemID == questionItemAnswer.QuestionItemID).First();

                        dropper.Children.Add(new FormPagePictureItem(questionItem.Value, questionItemAnswer.Value));
                    }
                    continue;
                }
                else if (formItem.FormItemType == (int)FormItemTypeEnum.CaptureList)
                {

                    // Captured pictures flow left to right and wrap onto new rows, instead of
                    // stacking vertically like the rest of the page.
                    FlexLayout dingDong = new()
                    {
                        Direction = FlexDirection.Row,
                        Wrap = FlexWrap.Wrap
                    };

                    // Ordered by the answer's own ValueOrder, since captured pictures are not tied
                    // to fixed question items. The caption is passed empty.
                    foreach (QuestionItemAnswer questionItemAnswer in formItemAnswer.QuestionItemAnswerList.OrderBy(n => n.ValueOrder))
                    {
                        dingDong.Children.Add(new FormPagePictureItem("", questionItemAnswer.Value));
                    }
                    dropper.Children.Add(dingDong);
                    continue;
                }
                else if (formItem.FormItemType == (int)FormItemTypeEnum.DropDown)
                {
                    // A bullet is added only when several options were chosen. With two answers
                    // each label reads "• value"; with one, just the value.
                    string bulletOrEmpty = (formItemAnswer.QuestionItemAnswerList.Count() > 1 ? "• " : "");
                    foreach (QuestionItemAnswer questionItemAnswer in formItemAnswer.QuestionItemAnswerList.OrderBy(n => formItem.QuestionItemList.Single(m => m.QuestionItemID == n.QuestionItemID).RowOrder))
                    {
                        QuestionItem questionItem = formItem.QuestionItemList.Where(m => m.QuestionItemID == questionItemAnswer.QuestionItemID).First();

                        Label freePressLabel = new()
                        {
                            Text = bulletOrEmpty + questionItem.Value,
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            FontAttributes = FontAttributes.Bold,
                            TextColor = (Color)Application.Current.Resources["MediumTextColor"],
                            Margin = new Thickness(10, 0, 10, 0),
                        };
                        dropper.Children.Add(freePressLabel);
                    }
                    continue;
                }
                else if (formItem.FormItemType == (int)FormItemTypeEnum.Number)
                {
                    // The unit is taken from the third entry of FormItemQuestionProperties, so
                    // that list needs at least three entries. Only the first answer value is
                    // shown, e.g. "12" with unit "kg" shows "12 kg".
                    string unit = formItem.FormItemQuestionProperties.ElementAt(2);
                    Label freePressLabel = new()
                    {
                        Text = formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value + " " + unit,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Application.Current.Resources["MediumTextColor"],
                        Margin = new Thickness(10, 0, 10, 0),
                    };
                    dropper.Children.Add(freePressLabel);
                }
                else if (formItem.FormItemType == (int)FormItemTypeEnum.Decimal)
                {
                    string unit = formItem.FormItemQuestionProperties.ElementAt(2);
                    // The stored string goes through AppHelper for display. When that returns
                    // null, a single "-" is shown and the unit is dropped.
                    string number = AppHelper.StringToDoubleStringForDisplay(formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value);
                    string toDisplay = number != null ? number + " " + unit : "-";

                    Label freePressLabel = new()
                    {
                        Text = toDisplay,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Application.Current.Resources["MediumTextColor"],
                        Margin = new Thickness(10, 0, 10, 0),
                    };
                    dropper.Children.Add(freePressLabel);
                }
                else if (formItem.FormItemType == (int)FormItemTypeEnum.FreeText)
                {
                    Label freePressLabel = new()
                    {
                        Text = formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Application.Current.Resources["MediumTextColor"],
                        Margin = new Thickness(10, 0, 10, 0),
                    };
                    dropper.Children.Add(freePressLabel);
                }
                else if (formItem.FormItemType == (int)FormItemTypeEnum.Date)
                {
                    // The first property selects the display format: "DateAndTime" gives
                    // "yyyy-MM-dd HH:mm", and any other value gives only "yyyy-MM-dd".
                    bool dateAndTime = formItem.FormItemQuestionProperties.ElementAt(0) == "DateAndTime";
                    string format = @"yyyy-MM-dd" + (dateAndTime ? " HH:mm" : "");

                    Label freePressLabel = new()
                    {
                        Text = DateTime.ParseExact(formItemAnswer.QuestionItemAnswerList.ElementAt(0).Value, AppHelper.GetDateTimeStorageFormat(), System.Globalization.CultureInfo.InvariantCulture).ToString(format),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold,
                        TextColor = (Color)Application.Current.Resources["MediumTextColor"],
                        Margin = new Thickness(10, 0, 10, 0),
                    };
                    dropper.Children.Add(freePressLabel);
                }
            }

            // The unit, send time and timestamp section is shown only when the issue item form is
            // linked to a unit.
            sendable.IsVisible = formManager.IssueItemForm.UnitID != null;
            if (sendable.IsVisible)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    AutomationProperties.SetHelpText(sentLbl, "Rubriknivå 2");
                    AutomationProperties.SetIsInAccessibleTree(sentLbl, true);
                }

                // The unit is looked up in the app-wide list. If it is missing, the name label
                // stays unchanged and no tap handler is attached.
                Unit unit = App.Current.UnitList.Where(m => m.UnitID == formManager.IssueItemForm.UnitID.Value).FirstOrDefault();
                if (unit != null)
                {
                    labelUnit.Text = unit.UnitName;
                    unitView.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () =>
                        {
                            // Tapping the unit opens its UnitPage. PushAsyncSingle is used for
                            // this navigation.
                            await Navigation.PushAsyncSingle(new UnitPage(unit, false, false), true);
                        }),
                    });
                }
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // unit may be null here, so the accessible name then becomes null.
                    AutomationProperties.SetName(unitView, unit?.UnitName);
                    AutomationProperties.SetHelpText(unitView, "Knapp");
                    AutomationProperties.SetIsInAccessibleTree(unitView, true);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    AutomationProperties.SetHelpText(timeLbl, "Rubriknivå 2");
                    AutomationProperties.SetIsInAccessibleTree(timeLbl, true);
                }

                // The saved timestamp is shown to the minute in "yyyy-MM-dd HH:mm" form.
                DateTime timestamp2 = formManager.IssueItemForm.SavedTimestamp;
                aLbl.Text = timestamp2.ToString("yyyy-MM-dd HH:mm") ?? "";
            }
        }
        private async void EditButton_Clicked(object sender, EventArgs e)
        {
            // Seeds the in-progress answers with the saved ones, so the question pages open
            // pre-filled with what was stored.
            formManager.InProgressFormItemAnswerList = formManager.SavedFormAnswer.FormItemAnswerList;
            // Starts the question flow at index 0 and passes the original saved timestamp along.
            await Navigation.PushAsyncSingle(new FormQuestionPage(formManager, 0, formManager.IssueItemForm.SavedTimestamp), true);
        }
    }
}
