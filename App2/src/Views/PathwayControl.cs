/*
 * Draws a pathway of steps as a vertical grid and opens steps when the user taps them. Each step
 * gets a ball with connecting links, header text, an optional select hint and arrow, an optional
 * chat indicator and a tappable overlay. SetPathway stores the offer or issue, the header and the
 * came-from unit, then UpdatePathway rebuilds the whole grid and records the next step.
 * InitializeBeforeNavigateToNextStep prepares a booking, form or contract manager from that step's
 * first product, and OpenNextStep passes those managers to PathwayHelper.OpenPathwayStep. Step
 * hints load on a background task and are written back on the main thread, while
 * _ProcessingNavigation drops taps during a navigation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _WELVOTRO.MobileCommon;
using App2.ViewModels;
using App2.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Collections;
using App2.Managers;
using System.Threading.Tasks;

namespace App2.Views {
	public class PathwayControl : Grid {
		/// <summary>
		/// linkWidth is the drawn width of every connector bar and also scales row heights: ball
		/// cells request 2 * 25 = 50 units and link rows 4 * 2 = 8.
		/// </summary>
		const int linkWidth = 2;
		const double ballRadius = 20;
		const double ballBorderThickness = 2;
		const int rowSeparatorHeight = 1;
		/// <summary>
		/// These fields are filled by SetPathway and read by UpdatePathway, the managers and the
		/// tap handlers. issue is only assigned by the Issue overload.
		/// </summary>
		OfferMiniViewModel offerMiniViewModel;
		Issue issue;
		int? _cameFromUnitID;
		string header;
		Pathway pathway;
		/// <summary>
		/// Set by UpdatePathway from pathway.GetNextStep(). Null means there is no next step, and
		/// the prepare and open methods then return at once.
		/// </summary>
		PathwayStep nextPathwayStep = null;
		/// <summary>
		/// Guards creation of _bookingManager, which can be reached both from
		/// InitializeBeforeNavigateToNextStep and from a hint task running on a thread-pool thread.
		/// </summary>
		protected Object _bookingManagerCreateLock = new Object();
		/// <summary>
		/// Managers prepared for the next step and handed to PathwayHelper.OpenPathwayStep by
		/// OpenNextStep.
		/// </summary>
		BookingManager _bookingManager = null;
		FormManager _formManager = null;
		ContractManager _contractManager = null;
		/// <summary>
		/// Set while a chat is loading, so repeated chat taps are ignored.
		/// </summary>
		bool isOpeningChat = false;
		/// <summary>
		/// Set through SetProcessingNavigation. Both tap commands and OpenNextStep skip navigation
		/// while it is true.
		/// </summary>
		bool _ProcessingNavigation = false;

		public PathwayControl() {
			Padding = 0;
			RowSpacing = 0;
			ColumnSpacing = 0;
		}

		/// <summary>
		/// The mode is only read while UpdatePathway builds rows, so it must be set before
		/// SetPathway to affect the layout. Changing it later does not rebuild the grid.
		/// </summary>
		public static readonly BindableProperty PathwayControlModeProperty =
			BindableProperty.Create(
				propertyName: "PathwayControlMode",
				returnType: typeof(PathwayControlMode),
				declaringType: typeof(PathwayControl),
				defaultValue: PathwayControlMode.FullInteraction,
				defaultBindingMode: BindingMode.OneWay,
				propertyChanged: HandlePathwayControlModePropertyChanged);

		/// <summary>
		/// Writes the new value back through the setter. Because it equals the stored value, no
		/// further change notification follows.
		/// </summary>
		private static void HandlePathwayControlModePropertyChanged(BindableObject bindable, object oldValue, object newValue) {
			var pathwayControl = (PathwayControl)bindable;
			pathwayControl.PathwayControlMode = (PathwayControlMode)newValue;
		}
		public PathwayControlMode PathwayControlMode {
			get => (PathwayControlMode)GetValue(PathwayControlModeProperty);
			set => SetValue(PathwayControlModeProperty, value);
		}
		public bool IsThereANextStep {
			get {
				return nextPathwayStep != null;
			}
		}

		/// <summary>
		/// App.Current.CameFromUnitID is captured here, so a later change to it only applies after
		/// SetPathway is called again.
		/// </summary>
		public void SetPathway(Offer offer, string header, int? givenOfferID) {
			this.offerMiniViewModel = OfferMiniMakers.MakeOfferMiniViewModel(
				offer, givenOfferID
			);
			_cameFromUnitID = App.Current.CameFromUnitID;
			this.header = header;
			this.pathway = offer.Pathway;
			UpdatePathway();
		}

		public void SetPathway(Issue issue) {
			this.issue = issue;
			this.offerMiniViewModel = OfferMiniMakers.MakeOfferMiniViewModel(
				issue
			);
			_cameFromUnitID = App.Current.CameFromUnitID;
			this.header = issue.Header;
			this.pathway = issue.Pathway;
			UpdatePathway();
		}
		/// <summary>
		/// Passed as the navigation callback. obj is the tapped PathwayControlItem, or null from
		/// OpenNextStep; with null only the flag changes. While running, the row's arrow is hidden
		/// and its activity indicator is shown, and the reverse happens afterwards.
		/// </summary>
		void SetProcessingNavigation(bool running, object obj) {
			_ProcessingNavigation = running;
			if (obj != null) {
				var pathwayControlItem = obj as PathwayControlItem;
				var activityIndicator = pathwayControlItem.GetActivityIndicator();
				if (pathwayControlItem.InvisibleWhenActivityIndicator != null) {
					pathwayControlItem.InvisibleWhenActivityIndicator.IsVisible = !running;
				}
				if (activityIndicator != null) {
					activityIndicator.IsVisible = running;
				}
			}

		}

		/// <summary>
		/// The choice depends on the next step's first product. Multiple products prepare nothing,
		/// type 1 builds a booking manager, type 2 loads a form and type 10 loads a contract. Any
		/// other type leaves the managers unchanged.
		/// </summary>
		public void InitializeBeforeNavigateToNextStep() {
			if (nextPathwayStep == null) {
				return;
			}
			// Create BookingManager 
			if (nextPathwayStep.HasMultipleProducts) {
				return;
			} else if (nextPathwayStep.PathwayProductList.FirstOrDefault()?.ProductType == 1) {
				CreateNextPathwayStepBookingManager(
					nextPathwayStep.PathwayProductList.FirstOrDefault()
				);
				return;
			} else if (nextPathwayStep.PathwayProductList.FirstOrDefault()?.ProductType == 2) {
				var pathwayProduct = nextPathwayStep.PathwayProductList.FirstOrDefault();
				var useUnitIDList = pathwayProduct.UseUnitIDList;
				var unitIDList = pathwayProduct.UnitIDList;
				// With a preselected unit the list shrinks to that unit alone; for example,
				// preselected 7 gives [7] whatever the product list held. Without one, the
				// product's own list is used.
				if (useUnitIDList) {
					int? preSelectedUnitID = PathwayHelper.GetPreSelectedUnitID(_cameFromUnitID, pathwayProduct);
					if (preSelectedUnitID != null) {
						unitIDList = new List<int>() {
							(int)preSelectedUnitID
						};
					}
				}
				// A new form manager replaces any earlier one on every call, and loading starts at
				// once so OpenNextStep can pass it on.
				_formManager = new FormManager() {
					OfferMiniViewModel = offerMiniViewModel,
					PathwayStep = nextPathwayStep,
					FormInfo = new FormInfo() {
						PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
						ProductID = pathwayProduct.ProductID,
						IssueID = issue?.IssueID,
						Header = header,
						IssueItemID = null,
						UseUnitIDList = useUnitIDList,
						UnitIDList = unitIDList,
						CameFromUnitID = _cameFromUnitID
					}
				};
				_formManager.LoadForm();
				return;
			} else if (nextPathwayStep.PathwayProductList.FirstOrDefault()?.ProductType == 10) {
				var pathwayProduct = nextPathwayStep.PathwayProductList.FirstOrDefault();
				_contractManager = new ContractManager {
					OfferMiniViewModel = offerMiniViewModel,
					PathwayStep = nextPathwayStep,
					ContractInfo = new ContractInfo {
						ProductID = pathwayProduct.ProductID,
					}
				};
				_contractManager.LoadProductContract();
			}
		}

		/// <summary>
		/// Creates and starts loading the booking manager once per next step. Later calls for the
		/// same step return at once, even if they pass another product.
		/// </summary>
		void CreateNextPathwayStepBookingManager(PathwayProduct pathwayProduct) {
			// Locking to ensure that this function isn't executed more than once for the same step
			lock (_bookingManagerCreateLock) {
				if (_bookingManager != null && _bookingManager.PathwayStep == nextPathwayStep) {
					return;
				}
				// Computed from the whole pathway, the next step and the issue, so the booking
				// info carries the patient reason and the attachment flag.
				var tuple = Managers.BookingManager.CalculateHasFormAttachmentAndGetPatientReason(
					pathway, nextPathwayStep, issue
				);
				bool hasFormAttachment = tuple.hasFormAttachment;
				string patientReason = tuple.patientReason;
				int? preSelectedUnitID = PathwayHelper.GetPreSelectedUnitID(_cameFromUnitID, pathwayProduct);
				// UnitID stays null when nothing is preselected, while BookingInfo.UnitID falls
				// back to 0 in that case.
				_bookingManager = new Managers.BookingManager(null) {
					OfferMiniViewModel = offerMiniViewModel,
					UnitID = preSelectedUnitID,
					PathwayStep = nextPathwayStep,
					HasFormAttachment = hasFormAttachment,
					BookingInfo = new Managers.BookingInfo() {
						OfferID = offerMiniViewModel?.OfferID,
						GivenOfferID = offerMiniViewModel?.GivenOfferID,
						UnitID = preSelectedUnitID ?? 0,
						AgentID = App.Current.ResidentProfileLoggedIn.PersonalNumber,
						IssueID = this.issue?.IssueID,
						PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
						ProductID = pathwayProduct.ProductID,
						Header = header,
						PatientReason = patientReason,
						UseUnitIDList = pathwayProduct.UseUnitIDList,
						UnitIDList = pathwayProduct.UnitIDList,
					},
				};
				// The Load arguments match those GetStepHintForProductBookingWithBookingManager
				// uses for GetTimeSlotsResponse: the unit and null, or null and 1 when no unit is
				// set.
				if (_bookingManager.UnitID != null) {
					_bookingManager.Load(_bookingManager.UnitID, JSONHelper.DateToInt(DateTime.Now), null);
				} else {
					_bookingManager.Load(null, JSONHelper.DateToInt(DateTime.Now), 1);
				}
			}
		}

		/// <summary>
		/// Clears and rebuilds the grid. Columns are 0 ball, 2 text, 4 chat, 6 hint, 8 arrow,
		/// separated by fixed spacers. Per step there is an upper link row (not for the first
		/// step), a main row, a lower link row (not for the last) and, in FullInteraction, a
		/// separator row (not for the last). For three steps in FullInteraction that makes 3 + 4 +
		/// 2 = 9 rows.
		/// </summary>
		void UpdatePathway() {
			Children.Clear();
			ColumnDefinitions.Clear();
			RowDefinitions.Clear();
			// Configure column widths
			ColumnDefinitionCollection columnDefinitionCollection = new ColumnDefinitionCollection();
			columnDefinitionCollection.Add(new ColumnDefinition { Width = GridLength.Auto });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = 10 });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = GridLength.Star });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = 5 });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = GridLength.Auto });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = 5 });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = GridLength.Auto });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = 5 });
			columnDefinitionCollection.Add(new ColumnDefinition { Width = App.Current.RightArrowSize });
			ColumnDefinitions = columnDefinitionCollection;

			// Must run before the items and balls are built, because each of them compares its
			// step against nextPathwayStep.
			nextPathwayStep = pathway.GetNextStep();
			var pathwayControlItems = new List<PathwayControlItem>();
			foreach (var pathwayStep in pathway.PathwayStepList) {
				pathwayControlItems.Add(
					new PathwayControlItem(pathwayStep, nextPathwayStep, issue, PathwayControlMode)
				);
			}
			// Equals the number of items, so i < stepCount - 1 means the step is not the last one.
			int stepCount = pathway.PathwayStepList.Count;
			// Never reset inside the loop, so at most one status hint is shown per rebuild, on the
			// first step that qualifies.
			bool addedStatusRightHint = false;
			int rowNo = 0;
			for (int i = 0; i < pathwayControlItems.Count(); i++) {
				var pathwayControlItem = pathwayControlItems[i];
				PathwayStep pathwayStep = pathwayControlItem.PathwayStep;
				PathwayStepViewModel pathwayStepViewModel = pathwayControlItem.PathwayStepViewModel;
				AbsoluteLayout absoluteLayoutMain = new AbsoluteLayout {
					HeightRequest = linkWidth * 25,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HorizontalOptions = LayoutOptions.FillAndExpand,
				};
				PathwayBall pathwayBall = new PathwayBall(
					PathwayControlMode, pathwayStep,
					pathwayStepViewModel, nextPathwayStep,
					ballRadius, ballBorderThickness
				);
				var color1 = Color.Transparent;
				var color2 = Color.Transparent;
				// The upper bar takes its colour from the previous/current pair. With a
				// proportional height of 0.5 and y = -0.1 on a 50-unit cell, it runs from -2.5 to
				// 22.5 and meets the upper link row.
				if (i != 0) {
					color1 = LinkColorGet(
						pathwayControlItems[i - 1],
						pathwayControlItems[i]
					);
					var boxView1 = new BoxView {
						BackgroundColor = color1,
					};
					absoluteLayoutMain.Children.Add(boxView1);
					AbsoluteLayout.SetLayoutBounds(
						boxView1,
						new Rectangle(
							x: 0.5,
							y: -0.1,
							width: linkWidth,
							height: 0.5
						)
					);
					AbsoluteLayout.SetLayoutFlags(
						boxView1,
						(AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional)
					);
				}
				// The lower bar uses the current/next pair. With y = 1.1 it spans 27.5 to 52.5 of
				// a 50-unit cell and reaches the lower link row.
				if (i < stepCount - 1) {
					color2 = LinkColorGet(
						pathwayControlItems[i],
						pathwayControlItems[i + 1]
					);
					var boxView2 = new BoxView {
						BackgroundColor = color2,
					};
					absoluteLayoutMain.Children.Add(boxView2);
					AbsoluteLayout.SetLayoutBounds(
						boxView2,
						new Rectangle(
							x: 0.5,
							y: 1.1,
							width: linkWidth,
							height: 0.5
						)
					);
					AbsoluteLayout.SetLayoutFlags(
						boxView2,
						(AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional)
					);
				}
				// Added after the bars, so the ball is drawn over their inner ends. Proportional
				// position 0.5, 0.5 with auto size centres it in the cell.
				absoluteLayoutMain.Children.Add(pathwayBall);
				AbsoluteLayout.SetLayoutBounds(
					pathwayBall,
					new Rectangle(
						x: 0.5,
						y: 0.5,
						width: AbsoluteLayout.AutoSize,
						height: AbsoluteLayout.AutoSize
					)
				);
				AbsoluteLayout.SetLayoutFlags(
					pathwayBall,
					(AbsoluteLayoutFlags.PositionProportional)
				);
				var stackLayout = new StackLayout() {
					Padding = 0,
					Spacing = 0,
				};

				var label = new Label() {
					VerticalOptions = LayoutOptions.CenterAndExpand,
					VerticalTextAlignment = TextAlignment.Center,
					FormattedText = AppHelper.GetFormattedHeaderAndDescription(pathwayStep, PathwayControlMode),
				};
				// The label is kept out of the accessibility tree. Its text starts acccText, which
				// later becomes the name of the row overlay so the whole row is read as one
				// element.
				AutomationProperties.SetIsInAccessibleTree(label, false);
				stackLayout.Children.Add(label);
				string acccText = label.FormattedText.ToString();
				AutomationProperties.SetIsInAccessibleTree(stackLayout, false);
				// Uses color1, the same colour as the upper bar in the ball cell, so the line
				// looks unbroken across rows.
				if (i > 0) {
					// Link between rows
					RowDefinitions.Add(new RowDefinition { Height = 4 * linkWidth });
					Children.Add(
						MiddleLinkGet(color1),
						0, rowNo
					);
					rowNo++;
				}
				RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
				Children.Add(absoluteLayoutMain, 0, rowNo);
				Children.Add(stackLayout, 2, rowNo);
				View rightArrowImage = null;
				bool addedStepHintRightArrow = false;
				// The select text and arrow appear only outside ReadOnly, not on the next step in
				// Proceed mode, and only when the step itself can be opened.
				if (
					PathwayControlMode != PathwayControlMode.ReadOnly &&
					!(PathwayControlMode == PathwayControlMode.Proceed && pathwayStep == nextPathwayStep)
				) {
					if (pathwayStep.CanBeOpened) {
						var (selectText, append, pretext) = pathwayStepViewModel.SelectTextTuple;
						var selectTextAbsoluteLayout = new Label {
							Text = selectText,
							FontAttributes = pathwayStepViewModel.SelectTextFontAttributes,
							FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
							TextColor = pathwayStepViewModel.SelectTextColor,
							VerticalOptions = LayoutOptions.Center,
							HorizontalOptions = LayoutOptions.End,
							HorizontalTextAlignment = TextAlignment.Center,
							LineBreakMode = LineBreakMode.WordWrap,
						};
						rightArrowImage = new RightArrowImage() {
							VerticalOptions = LayoutOptions.Center,
							HorizontalOptions = LayoutOptions.Start,
						};
						Children.Add(
							selectTextAbsoluteLayout, 6, rowNo
						);
						Children.Add(rightArrowImage, 8, rowNo);
						addedStepHintRightArrow = true;
						AutomationProperties.SetIsInAccessibleTree(selectTextAbsoluteLayout, false);
						// The order of the read-out text depends on append. With pretext P, label
						// text L and select text S, append gives "P L S", otherwise "P S L".
						if (append) {
							acccText = $"{pretext} {acccText} {selectText}";
						} else {
							acccText = $"{pretext} {selectText} {acccText}";
						}
					}
				}
				// A status hint needs a row without an arrow and a SHOWPATHWAYHINTS entry in the
				// settings (only the key is checked). The mode must be ReadOnly or Proceed, and
				// the step needs status 1 with a single product of type 1 or 9.
				if (!addedStatusRightHint && !addedStepHintRightArrow) {
					if (App.Current.Settings.SettingList.Any(m => m.Key == "SHOWPATHWAYHINTS")) {
						if (
							PathwayControlMode == PathwayControlMode.ReadOnly || PathwayControlMode == PathwayControlMode.Proceed
						) {
							if (
								pathwayStep.StepStatus == 1 &&
								!pathwayStep.HasMultipleProducts
							) {
								var firstProduct = pathwayStep.PathwayProductList.FirstOrDefault();
								if (firstProduct?.ProductType == 1 || firstProduct?.ProductType == 9) {
									AddStepHintInRightColumn(
										colNo: 6,
										rowNo: rowNo,
										product: firstProduct,
										stepIsNextPathwayStep: pathwayStep == nextPathwayStep
									);
									addedStatusRightHint = true;
								}
							}
						}
					}
				}
				// The indicator shares column 8 with the arrow. The item remembers the arrow so
				// SetProcessingNavigation can swap the two.
				if (rightArrowImage != null) {
					var activityIndicator = pathwayControlItem.GetActivityIndicator();
					if (activityIndicator != null) {
						Children.Add(
							activityIndicator, 8, rowNo
						);
						pathwayControlItem.InvisibleWhenActivityIndicator = rightArrowImage;
					}
				}
				// The overlay spans columns 0 through 8 of the row and carries the tap recognizer
				// only when CanBeOpened allows it. The chat grid is added after it, so the chat
				// grid sits above it.
				var stackLayoutPushableContainer = new StackLayout();
				var canBeOpenedForPathwayControlItem = CanBeOpened(pathwayStep);
				if (canBeOpenedForPathwayControlItem) {
					stackLayoutPushableContainer.GestureRecognizers.Add(
						new TapGestureRecognizer {
							Command = new Command(
								async () => {
									// Only the contract manager is passed here. Booking and form
									// managers reach navigation only through OpenNextStep.
									if (!_ProcessingNavigation) {
										await PathwayHelper.OpenPathwayStep(
											Navigation,
											pathwayStep, pathway, issue, header,
											offerMiniViewModel, _cameFromUnitID,
											SetProcessingNavigation,
											pathwayControlItem,
											contractManager: _contractManager
										);
									}
								}
							)
						}
					);
				}
				Children.Add(stackLayoutPushableContainer, 0, 9, rowNo, rowNo + 1);
				// A chat grid appears only for issue pathways whose step has an issue item ID and
				// a product that uses the chat icon. When visible, a sentence about the chat, with
				// the unread count if any, is added to the spoken text.
				if (issue != null && pathwayStep != null && !String.IsNullOrEmpty(pathwayStepViewModel.IssueItemID) && pathwayStepViewModel.ProductUsesChatIcon) {
					var chatGrid = new ChatGrid(pathwayStepViewModel.IssueItemID, OpenChat);
					Children.Add(chatGrid, 4, rowNo);
					if (chatGrid.IsVisible) {
						// Add chat accessibility data
						var chatViewModel = chatGrid.GetChatViewModel();
						if (chatViewModel.AnyUnreadMessages) {
							acccText += $". Det finns en tillhörande chatt med {chatViewModel.UnreadByResidentCount} olästa meddelanden.";
						} else {
							acccText += ". Det finns en tillhörande chatt.";
						}
					}
				}
				AutomationProperties.SetIsInAccessibleTree(stackLayoutPushableContainer, true);
				AutomationProperties.SetName(stackLayoutPushableContainer, acccText);
				// The help text marks the row as an active or an inactive button, following the
				// same CanBeOpened result as the tap recognizer.
				AutomationProperties.SetHelpText(stackLayoutPushableContainer, canBeOpenedForPathwayControlItem ? "Knapp" : "Inaktiv knapp");
				rowNo++;
				// The lower link row repeats color2 so the line continues down to the next step's
				// upper bar.
				if (i < stepCount - 1) {
					RowDefinitions.Add(new RowDefinition { Height = 4 * linkWidth });
					Children.Add(
						MiddleLinkGet(color2),
						0, rowNo
					);
					rowNo++;
				}
				// In FullInteraction the separator row is 1 unit tall. The link continues through
				// column 0 while a divider spans columns 1 to 8 with a 10-unit right margin.
				if (PathwayControlMode == PathwayControlMode.FullInteraction) {
					if (i < stepCount - 1) {
						RowDefinitions.Add(new RowDefinition { Height = rowSeparatorHeight });
						Children.Add(
							MiddleLinkGet(color2),
							0, rowNo
						);
						Children.Add(new BoxView() {
							Color = (Color)App.Current.Resources["MediumBackgroundColor"],
							Margin = new Thickness(
								left: 0, top: 0, right: 10, bottom: 0
							),
							VerticalOptions = LayoutOptions.FillAndExpand
						}, 1, 9, rowNo, rowNo + 1);
						rowNo++;
					}
				}
			}
		}

		/// <summary>
		/// Shows a running spinner at once, then computes the hint on a thread-pool task. The label
		/// is swapped in through BeginInvokeOnMainThread because views must be changed on the main
		/// thread. Booking hints for the next step reuse the shared booking manager; other steps
		/// query the service directly.
		/// </summary>
		void AddStepHintInRightColumn(int colNo, int rowNo, PathwayProduct product, bool stepIsNextPathwayStep) {
			var container = new StackLayout {
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
			};
			container.Children.Add(
				new ActivityIndicator {
					HeightRequest = App.Current.RightArrowSize,
					VerticalOptions = LayoutOptions.Center,
					Color = (Color)App.Current.Resources["MediumTextColor"],
					IsRunning = true,
					IsEnabled = true,
					IsVisible = true,
				}
			);
			Children.Add(container, colNo, rowNo);
			Task.Run(async () => {
				FormattedString stepHintFormattedString;
				if (product.ProductType == 1) {
					if (stepIsNextPathwayStep) {
						stepHintFormattedString = await GetStepHintForProductBookingWithBookingManager(
							product, false
						);
					} else {
						stepHintFormattedString = await PathwayControl.GetStepHintForProductBooking(
							product, _cameFromUnitID, false
						);
					}
				} else if (product.ProductType == 9) {
					stepHintFormattedString = await PathwayControl.GetStepHintForProductDropIn(
						product, _cameFromUnitID, false
					);
				} else {
					stepHintFormattedString = GetStepHintFormattedString("N/A");
				}
				Device.BeginInvokeOnMainThread(() => {
					container.Children.Clear();
					container.Children.Add(
						new Label {
							FormattedText = stepHintFormattedString,
							VerticalOptions = LayoutOptions.Center,
							HorizontalOptions = LayoutOptions.End,
							HorizontalTextAlignment = TextAlignment.Center,
							LineBreakMode = LineBreakMode.WordWrap,
						}
					);
				});
			});
		}

		/// <summary>
		/// Runs on the hint task, which is why creation goes through the locked
		/// CreateNextPathwayStepBookingManager. If UseUnitIDList is set with a null list, every
		/// segment is filtered out and the result is the no-free-times text. A failed response
		/// gives "-".
		/// </summary>
		private async Task<FormattedString> GetStepHintForProductBookingWithBookingManager(
			PathwayProduct product, bool highlightAsLink
		) {
			CreateNextPathwayStepBookingManager(product);
			var timeSlotsResponse =
				(_bookingManager.UnitID != null) ?
					(await _bookingManager.GetTimeSlotsResponse(
						_bookingManager.UnitID,
						JSONHelper.DateToInt(DateTime.Now),
						null
					)) :
					(await _bookingManager.GetTimeSlotsResponse(
						null,
						JSONHelper.DateToInt(DateTime.Now),
						1
					));
			if (
				ServiceClient.IsOk(timeSlotsResponse) &&
				timeSlotsResponse.TimeSlotUnitSegmentResponseList != null
			) {
				var timeSlotUnitSegmentResponseList = timeSlotsResponse.TimeSlotUnitSegmentResponseList;
				if (product.UseUnitIDList) {
					var unitIDListInStep = product.UnitIDList ?? new List<int>();
					timeSlotUnitSegmentResponseList = timeSlotUnitSegmentResponseList.Where(
						m => unitIDListInStep.Contains(m.UnitID)
					).ToList();
				}
				return TextForNextTime(
					timeSlotUnitSegmentResponseList,
					_bookingManager.UnitID,
					highlightAsLink
				);
			}
			return GetStepHintFormattedString("-");
		}

		/// <summary>
		/// Builds the unit filter in this order: a preselected unit gives one filter, otherwise
		/// UseUnitIDList gives one filter per listed unit, otherwise no filter. All filters start
		/// from now, and only the first slot is requested.
		/// </summary>
		public static async Task<FormattedString> GetStepHintForProductBooking(
			PathwayProduct product, int? cameFromUnitID, bool highlightAsLink
		) {
			var preSelectedUnitID = PathwayHelper.GetPreSelectedUnitID(cameFromUnitID, product);
			var now = JSONHelper.DateToInt(DateTime.Now);
			List<UnitTimeSlotFilter> unitTimeSlotFilterList = null;
			if (preSelectedUnitID != null) {
				unitTimeSlotFilterList = new List<UnitTimeSlotFilter>() {
					new UnitTimeSlotFilter() {
						UnitID = (int)preSelectedUnitID,
						FromDate = now
					}
				};
			} else if (product.UseUnitIDList) {
				unitTimeSlotFilterList = product.UnitIDList?.Select(m => new UnitTimeSlotFilter() {
					UnitID = m,
					FromDate = now,
				}).ToList();
			}
			var getUnitTimeSlotsRequest = new GetUnitTimeSlotsRequest() {
				ProductID = product.ProductID,
				TakeFirstCount = 1,
				UnitTimeSlotFilterList = unitTimeSlotFilterList
			};
			var getUnitTimeSlotsResponse =
				await ServiceClient.Post<GetUnitTimeSlotsResponse, GetUnitTimeSlotsRequest>(
					"GetUnitTimeSlots",
					getUnitTimeSlotsRequest
				);
			if (
				ServiceClient.IsOk(getUnitTimeSlotsResponse) &&
				getUnitTimeSlotsResponse.TimeSlotUnitSegmentResponseList != null
			) {
				return TextForNextTime(
					getUnitTimeSlotsResponse.TimeSlotUnitSegmentResponseList,
					preSelectedUnitID,
					highlightAsLink
				);
			}
			return GetStepHintFormattedString("-");
		}

		/// <summary>
		/// Keeps segments that have slots, narrows them to unitID when given, and takes the
		/// earliest start time over all of them. With slots at 14:30 today and 09:00 tomorrow the
		/// result is "14:30"; if the earliest is tomorrow, the tomorrow word is shown; any later
		/// slot shows its date. If nothing remains, a two-line no-free-times text is returned.
		/// </summary>
		public static FormattedString TextForNextTime(
			List<TimeSlotUnitSegmentResponse> timeslots, int? unitID, bool highlightAsLink
		) {
			IEnumerable<TimeSlotUnitSegmentResponse> tusrsWithTimeSlotsState =
				timeslots.Where(m => (m.TimeSlotList != null && m.TimeSlotList.Count() > 0));
			if (unitID != null) {
				tusrsWithTimeSlotsState = tusrsWithTimeSlotsState.Where(
					m => (m.UnitID == unitID)
				).ToList();
			}
			if (tusrsWithTimeSlotsState.Count() > 0) {
				var nextTime = tusrsWithTimeSlotsState.SelectMany(m => m.TimeSlotList).Min(m => m.StartTime);
				string dateString = "";
				if (nextTime.Date == DateTime.Now.Date) {
					dateString = nextTime.ToString("HH:mm");
				} else if (nextTime.Date == DateTime.Now.AddDays(1).Date) {
					dateString = "Imorgon";
				} else {
					dateString = nextTime.ToString("yyyy-MM-dd");
				}
				return GetStepHintFormattedString(
					dateString, "Nästa tid", highlightAsLink
				);
			}
			return GetStepHintFormattedString(
				"Inga\nlediga tider"
			);
		}

		/// <summary>
		/// Asks for queue info, using the preselected unit when there is one, and keeps only open
		/// queues, narrowed to the product's units when UseUnitIDList is set (a null list keeps
		/// none). The minimum wait is shown with a "&lt;" prefix unless it is zero: waits of 15 and
		/// 5 give "&lt;5 min", and a zero wait gives "0 min".
		/// </summary>
		public static async Task<FormattedString> GetStepHintForProductDropIn(
			PathwayProduct product, int? cameFromUnitID, bool highlightAsLink
		) {
			var preSelectedUnitID = PathwayHelper.GetPreSelectedUnitID(cameFromUnitID, product);
			var getDropInQueueInfoRequest = new GetDropInQueueInfoRequest() {
				UnitID = preSelectedUnitID,
				UseCache = true,
			};
			var getDropInQueueInfoResponse =
				await ServiceClient.Post<GetDropInQueueInfoResponse, GetDropInQueueInfoRequest>(
					"GetDropInQueueInfo",
					getDropInQueueInfoRequest
				);
			if (ServiceClient.IsOk(getDropInQueueInfoResponse)) {
				var dropInQueueInfoListKnownState = getDropInQueueInfoResponse.DropInQueueInfoList.Where(
					m => m.IsOpen
				).ToList();
				if (product.UseUnitIDList) {
					dropInQueueInfoListKnownState = dropInQueueInfoListKnownState.Where(
						m => product.UnitIDList?.Contains(m.UnitID) ?? false
					).ToList();
				}
				if (dropInQueueInfoListKnownState.Count() > 0) {
					var minWaitingTime = dropInQueueInfoListKnownState.Min(m => m.ExpectedWaitingTimeInMinutes);
					return GetStepHintFormattedString(
						(minWaitingTime == 0 ? "" : "<") + minWaitingTime.ToString() + " min",
						"Väntetid",
						highlightAsLink
					);
				}
				return GetStepHintFormattedString(
					"Kön är\nstängd"
				);
			}
			return GetStepHintFormattedString("-");
		}

		/// <summary>
		/// The first row uses the micro font size, in the Primary colour when highlightAsLink is
		/// set and in MediumTextColor otherwise. A non-blank second row follows on a new line at
		/// size 8 in MediumTextColor.
		/// </summary>
		static FormattedString GetStepHintFormattedString(
			string row1, string row2 = null, bool highlightAsLink = false
		) {
			var fontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
			var smallerFontSize = 8;
			var textColor = (Color)App.Current.Resources["MediumTextColor"];
			var linkColor = highlightAsLink ? (Color)App.Current.Resources["Primary"] : textColor;
			var formattedString = new FormattedString();
			formattedString.Spans.Add(
				new Span { Text = row1, FontSize = fontSize, TextColor = linkColor }
			);
			if (!String.IsNullOrWhiteSpace(row2)) {
				formattedString.Spans.Add(
					new Span { Text = Environment.NewLine, FontSize = fontSize }
				);
				formattedString.Spans.Add(
					new Span { Text = row2, FontSize = smallerFontSize, TextColor = textColor }
				);
			}
			return formattedString;
		}

		/// <summary>
		/// Passes whatever managers InitializeBeforeNavigateToNextStep or the booking hint has
		/// created. No control item is given, so no row indicator is toggled.
		/// </summary>
		public async Task OpenNextStep() {
			if (nextPathwayStep == null) {
				return;
			}
			if (!_ProcessingNavigation) {
				await PathwayHelper.OpenPathwayStep(
					Navigation,
					nextPathwayStep, pathway, issue, header,
					offerMiniViewModel, _cameFromUnitID,									// Common information
					SetProcessingNavigation,												// Callback when _ProcessingNavigation state changes
					null, null,																	// Related to PathwayControlItem
					_formManager, _bookingManager,											// Passed for next step creation
					contractManager: _contractManager
				);
			}
		}

		/// <summary>
		/// ReadOnly always uses BallReadOnly. Otherwise two solid balls give BallActive, and one
		/// solid ball gives BallDone if the other step has status 2 or 3, else BallInactive. With
		/// no solid ball, BallDone requires both steps to be done; for example, a solid ball next
		/// to a status 3 step gives BallDone.
		/// </summary>
		Color LinkColorGet(PathwayControlItem pathwayControlItem1, PathwayControlItem pathwayControlItem2) {
			Color color;
			var doneStatusses = new List<int>() { 2, 3 };
			bool ballIsSolid1 = pathwayControlItem1.BallIsSolid;
			bool ballIsSolid2 = pathwayControlItem2.BallIsSolid;
			bool stepIsDone1 = doneStatusses.Contains(pathwayControlItem1.PathwayStep.StepStatus);
			bool stepIsDone2 = doneStatusses.Contains(pathwayControlItem2.PathwayStep.StepStatus);
			if (PathwayControlMode != PathwayControlMode.ReadOnly) {
				if (ballIsSolid1 && ballIsSolid2) {
					color = (Color)App.Current.Resources["BallActive"];
				} else if (ballIsSolid1) {
					if (stepIsDone2) {
						color = (Color)App.Current.Resources["BallDone"];
					} else {
						color = (Color)App.Current.Resources["BallInactive"];
					}
				} else if (ballIsSolid2) {
					if (stepIsDone1) {
						color = (Color)App.Current.Resources["BallDone"];
					} else {
						color = (Color)App.Current.Resources["BallInactive"];
					}
				} else {
					if (stepIsDone1 && stepIsDone2) {
						color = (Color)App.Current.Resources["BallDone"];
					} else {
						color = (Color)App.Current.Resources["BallInactive"];
					}
				}
			} else { // PathwayControlMode.ReadOnly
				color = (Color)App.Current.Resources["BallReadOnly"];
			}
			return color;
		}

		/// <summary>
		/// A bar of linkWidth, centred and filling the whole height, carries the line through link
		/// and separator rows in column 0.
		/// </summary>
		AbsoluteLayout MiddleLinkGet(Color color) {
			var absoluteLayout = new AbsoluteLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};
			var boxView = new BoxView {
				BackgroundColor = color,
			};
			absoluteLayout.Children.Add(boxView);
			AbsoluteLayout.SetLayoutBounds(
				boxView,
				new Rectangle(
					x: 0.5,
					y: 0,
					width: linkWidth,
					height: 1
				)
			);
			AbsoluteLayout.SetLayoutFlags(
				boxView,
				(AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.HeightProportional)
			);
			return absoluteLayout;
		}

		/// <summary>
		/// Gives false in ReadOnly and for the next step in Proceed mode; otherwise the step's own
		/// CanBeOpened decides. These are the same conditions that gate the arrow in UpdatePathway.
		/// </summary>
		bool CanBeOpened(PathwayStep pathwayStep) {
			if (PathwayControlMode == PathwayControlMode.ReadOnly) {
				return false;
			}
			if (PathwayControlMode == PathwayControlMode.Proceed && (pathwayStep == nextPathwayStep)) {
				return false;
			}
			return (
				(pathwayStep.CanBeOpened && PathwayControlMode != PathwayControlMode.ReadOnly) ||
				(PathwayControlMode == PathwayControlMode.ReadOnly && pathwayStep == nextPathwayStep)
			);
		}

		/// <summary>
		/// async void fits its use as the chat grid's callback. The chat is fetched first, and
		/// nothing is opened if the response reports a logout. An error goes to the general error
		/// handler and clears the guard, while success pushes a ChatPage.
		/// </summary>
		async void OpenChat(ChatViewModel chatViewModel) {
			if (isOpeningChat) {
				return;
			}
			isOpeningChat = true;
			var chatManager = new ChatManager(chatViewModel);
			var resp = await chatManager.GetChatResponse();
			if (await ServiceClient.IsLoggedOut(resp)) {
				return;
			}
			if (!ServiceClient.IsOk(resp)) {
				await ServiceClient.HandleGeneralError(resp.Result);
				isOpeningChat = false;
				return;
			}
			var chatPage = new ChatPage(chatManager.ChatViewModel);
			await Navigation.PushAsync(chatPage);
			isOpeningChat = false;
		}
	}
}
