/*
 * Drives a drop-in queue page from two sources: the resident's own queue entry
 * (IssueItemDropInViewModel) and queue-wide DropInQueueInfo. It combines these, plus the
 * ResidentAlreadyInQueue flag, into one DropInPageState, and that state decides most visibility
 * flags and texts. Whenever the entry raises a change, PropagateChanges recomputes a fixed row of
 * queue boxes and refreshes every binding. Most setters raise OnPropertyChanged(null), which makes
 * bindings re-read all properties. The commands are assigned from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using MvvmHelpers;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
	public class DropInViewModel : BaseViewModel
	{
		private IssueItemDropInViewModel _issueItemDropInViewModel;
		private DropInQueueInfo _dropInQueueInfo;
		private ICommand _startMeetingCommand;
		private ICommand _joinQueueCommand;
		private ICommand _unitInfoCommand;
		private ICommand _leaveQueueCommand;
		private bool _isBusy = false;
		private List<BoxPosition> _boxPositionList;
		private Unit _unit;
		private readonly bool _isComingFromIssue;
		private ChatViewModel _chatViewModel;
		private bool _residentAlreadyInQueue = false;

		/// <summary>
		/// Fixed box count; the constructor creates exactly this many, and UpdateBoxPositionList
		/// indexes them from 0 to totNoOfBoxes - 1.
		/// </summary>
		int totNoOfBoxes = 7;
		double sideMargin = 10;

		private bool _pageIsLoading = true;

		/// <summary>
		/// The boxes start with PositionInQueue 0 to 6 and none marked; UpdateBoxPositionList
		/// decides their real positions and whether content is shown.
		/// </summary>
		public DropInViewModel(bool isComingFromIssue)
		{
			_isComingFromIssue = isComingFromIssue;

			_boxPositionList = new List<BoxPosition>();
			for (int i = 0; i < totNoOfBoxes; i++)
				_boxPositionList.Add(new BoxPosition(sideMargin, totNoOfBoxes, BoxPositionListSpacing)
				{
					IsPartOfQueue = false,
					IsUsersPosition = false,
					PositionInQueue = i
				});
		}

		public Thickness BoxPositionListMargin
		{
			get
			{
				return new Thickness(sideMargin, 0, sideMargin, 0);
			}
		}

		public double BoxPositionListSpacing => 6;

		public DropInQueueInfo DropInQueueInfo
		{
			get => _dropInQueueInfo;
			set
			{
				_dropInQueueInfo = value;
				// Passing null reports every property as changed. This setter does not rebuild the
				// box list, so a new queue length reaches the boxes only at the next
				// PropagateChanges.
				OnPropertyChanged(null);
			}
		}

		public Unit Unit
		{
			get => _unit;
			set
			{
				_unit = value;
				OnPropertyChanged(null);
			}
		}

		public string UnitName => _unit?.UnitName ?? "";

		public IssueItemDropInViewModel IssueItemDropInViewModel
		{
			get => _issueItemDropInViewModel;
			set
			{
				_issueItemDropInViewModel = value;
				// The value must not be null, since its UnitID is read straight away to resolve
				// the unit.
				_unit = AppHelper.GetUnit(IssueItemDropInViewModel.UnitID);

				// Subscribes to the new entry so that any property change on it reruns the box
				// layout and refreshes all bindings.
				_issueItemDropInViewModel.PropertyChanged += (x, y) => PropagateChanges();

				PropagateChanges();
			}
		}

		public ChatViewModel ChatViewModel
		{
			get => _chatViewModel;
			set
			{
				_chatViewModel = value;

				if (value != null)
				{
					// Any change inside the chat view model is reported as a change of
					// ChatViewModel itself, so bindings to its sub-properties refresh. Assigning
					// null clears the field without notifying.
					_chatViewModel.PropertyChanged += (x, y) => OnPropertyChanged("ChatViewModel");
					OnPropertyChanged("ChatViewModel");
				}
			}
		}

		public List<BoxPosition> BoxPositionList => _boxPositionList;

		public string PositionInQueueAsString => _issueItemDropInViewModel?.PositionInQueue != null ?
				_issueItemDropInViewModel.PositionInQueue.Value.ToString() :
				"Okänd";

		public string VoiceOverPositionInQueue => "Din plats i kön är: " + PositionInQueueAsString;


		/// <summary>
		/// Has three branches: the meeting start time when it is known, the closed-queue text in
		/// QueueClosed, and otherwise a wait estimate. The estimate uses the queue-wide value when
		/// the resident is not in the queue and the resident's remaining time otherwise.
		/// </summary>
		public FormattedString PointInTimeAsFormattedString
		{
			get
			{
				var formattedString = new FormattedString();

				if (ShowMeetingStartedTime)
				{
					formattedString.Spans.Add(new Span
					{
						Text = "Mötet började ",
						TextColor = (Color)App.Current.Resources["DarkTextColor"],
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
					});

					formattedString.Spans.Add(new Span
					{
						Text = MeetingStartedTime,
						TextColor = Color.Black,
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						FontAttributes = FontAttributes.Bold
					});
				}
				else if (DropInPageState == DropInPageState.QueueClosed)
				{
					formattedString.Spans.Add(new Span
					{
						Text = "Kön är ",
						TextColor = (Color)App.Current.Resources["DarkTextColor"],
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
					});

					formattedString.Spans.Add(new Span
					{
						Text = "stängd",
						TextColor = (Color)App.Current.Resources["CancelTextColor"],
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						FontAttributes = FontAttributes.Bold
					});
				}
				else
				{
					int days = 0, hours = 0, minutes = 0;

					int? expectedWaitingTimeInMinutes = DropInPageState == DropInPageState.NotInQueue ?
						DropInQueueInfo?.ExpectedWaitingTimeInMinutes :
						_issueItemDropInViewModel?.TimeLeftInQueueMinutes;

					formattedString.Spans.Add(new Span
					{
						Text = "Beräknad kötid är ",
						TextColor = (Color)App.Current.Resources["DarkTextColor"],
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
					});

					if (expectedWaitingTimeInMinutes != null)
					{
						// Zero or negative minutes leave all parts at 0, which shows as 0 minutes.
						// For example, 1500 gives 1 day, 1 hour and 0 minutes, using the singular
						// day and hour words and the plural minute word.
						if (expectedWaitingTimeInMinutes > 0)
						{
							TimeSpan result = TimeSpan.FromMinutes(expectedWaitingTimeInMinutes.Value);
							days = result.Days;
							hours = result.Hours;
							minutes = result.Minutes;
						}

						if (days > 0)
						{
							string dayStrSuffix = days == 1 ? "dag" : "dagar";

							formattedString.Spans.Add(new Span
							{
								Text = days.ToString(),
								TextColor = Color.Black,
								FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
								FontAttributes = FontAttributes.Bold
							});

							formattedString.Spans.Add(new Span
							{
								Text = " " + dayStrSuffix + " ",
								TextColor = (Color)App.Current.Resources["DarkTextColor"],
								FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
							});
						}

						// Hours are also shown whenever days are shown, even when hours is 0, so
						// that 1440 minutes reads as 1 day 0 hours 0 minutes.
						if (hours > 0 || days > 0)
						{
							string hourStrSuffix = hours == 1 ? "timme" : "timmar";

							formattedString.Spans.Add(new Span
							{
								Text = hours.ToString(),
								TextColor = Color.Black,
								FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
								FontAttributes = FontAttributes.Bold
							});

							formattedString.Spans.Add(new Span
							{
								Text = " " + hourStrSuffix + " ",
								TextColor = (Color)App.Current.Resources["DarkTextColor"],
								FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
							});
						}

						string minuteStrSuffix = minutes == 1 ? "minut" : "minuter";

						formattedString.Spans.Add(new Span
						{
							Text = minutes.ToString(),
							TextColor = Color.Black,
							FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
							FontAttributes = FontAttributes.Bold
						});

						formattedString.Spans.Add(new Span
						{
							Text = " " + minuteStrSuffix,
							TextColor = (Color)App.Current.Resources["DarkTextColor"],
							FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
						});
					}
					else
					{
						formattedString.Spans.Add(new Span
						{
							Text = "?",
							TextColor = Color.Black,
							FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
							FontAttributes = FontAttributes.Bold
						});

						formattedString.Spans.Add(new Span
						{
							Text = " minuter",
							TextColor = (Color)App.Current.Resources["DarkTextColor"],
							FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
						});
					}
				}

				return formattedString;
			}
		}

		public FormattedString TimeSpentInQueueAsFormattedString
		{
			get
			{
				// With no entry or no creation time, the difference is zero and the text shows 0
				// minutes. An entry created 90 minutes ago gives 1 hour 30 minutes.
				var timeResult = DateTime.Now - (_issueItemDropInViewModel?.CreatedTimestamp ?? DateTime.Now);

				int days = timeResult.Days;
				int hours = timeResult.Hours;
				int minutes = timeResult.Minutes;

				// Past-tense wording is used once the meeting has started or been handled.
				string header = DropInPageState == DropInPageState.MeetingIsStarted ||
					DropInPageState == DropInPageState.MeetingIsHandled ?
					"Du väntade i" : "Du har väntat i";

				FormattedString formattedString = new FormattedString();

				formattedString.Spans.Add(new Span
				{
					Text = header + " ",
					TextColor = (Color)App.Current.Resources["DarkTextColor"],
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
				});

				if (days > 0)
				{
					string dayStrSuffix = days == 1 ? "dag" : "dagar";

					formattedString.Spans.Add(new Span
					{
						Text = days.ToString(),
						TextColor = Color.Black,
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						FontAttributes = FontAttributes.Bold
					});

					formattedString.Spans.Add(new Span
					{
						Text = " " + dayStrSuffix + " ",
						TextColor = (Color)App.Current.Resources["DarkTextColor"],
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
					});
				}

				if (hours > 0 || days > 0)
				{
					string hourStrSuffix = hours == 1 ? "timme" : "timmar";

					formattedString.Spans.Add(new Span
					{
						Text = hours.ToString(),
						TextColor = Color.Black,
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
						FontAttributes = FontAttributes.Bold
					});

					formattedString.Spans.Add(new Span
					{
						Text = " " + hourStrSuffix + " ",
						TextColor = (Color)App.Current.Resources["DarkTextColor"],
						FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
					});
				}

				string minuteStrSuffix = minutes == 1 ? "minut" : "minuter";

				formattedString.Spans.Add(new Span
				{
					Text = minutes.ToString(),
					TextColor = Color.Black,
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					FontAttributes = FontAttributes.Bold
				});

				formattedString.Spans.Add(new Span
				{
					Text = " " + minuteStrSuffix,
					TextColor = (Color)App.Current.Resources["DarkTextColor"],
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
				});

				return formattedString;
			}
		}

		public string CurrentQueueLength => _dropInQueueInfo?.QueueLength.ToString() ?? "?";

		private string MeetingStartedTime =>
			_issueItemDropInViewModel?.MeetingStartedDateTime != null ?
				AppHelper.FormatDateTimeBooking(_issueItemDropInViewModel.MeetingStartedDateTime.Value).ToLower() : "?";

		/// <summary>
		/// When _isComingFromIssue is false, this reads IssueItemID directly, so an entry must
		/// already be assigned.
		/// </summary>
		public bool UseBackButton => _isComingFromIssue || String.IsNullOrEmpty(_issueItemDropInViewModel.IssueItemID);

		public string ResourceName =>
			 String.IsNullOrWhiteSpace(_issueItemDropInViewModel?.MeetingResourceName) ?
			   "Du kommer att träffa <ännu ej bestämt>" :
			   _issueItemDropInViewModel?.MeetingResourceName;

		public string LeftQueueAtDateTimeAsStr =>
			AppHelper.FormatDateTimeBooking(_issueItemDropInViewModel.SavedTimestamp).ToLower();

		/// <summary>
		/// The order of checks decides precedence. AlreadyInQueue overrides everything, and a
		/// missing entry counts as a closed queue. Started and handled meetings come before
		/// waiting. A resident already waiting keeps WaitingInQueue even if the queue is closed,
		/// because the closed check comes after it. Missing queue info never counts as closed.
		/// </summary>
		public DropInPageState DropInPageState
		{
			get
			{
				if (_residentAlreadyInQueue)
					return DropInPageState.AlreadyInQueue;

				if (_issueItemDropInViewModel == null)
					return DropInPageState.QueueClosed;

				if (_issueItemDropInViewModel.DropInStatusIsMeetingStarted)
					return DropInPageState.MeetingIsStarted;

				if (_issueItemDropInViewModel.DropInStatusIsMeetingHandled)
					return DropInPageState.MeetingIsHandled;

				if (_issueItemDropInViewModel.ResidentIsInQueue)
					return DropInPageState.WaitingInQueue;

				if (_dropInQueueInfo?.IsOpen == false)
					return DropInPageState.QueueClosed;

				if (_issueItemDropInViewModel.DropInStatusIsCancelledByResident)
					return DropInPageState.CancelledByResident;

				return DropInPageState.NotInQueue;
			}
		}

		public bool ResidentAlreadyInQueue
		{
			get => _residentAlreadyInQueue;

			internal set
			{
				_residentAlreadyInQueue = value;

				OnPropertyChanged(null);
			}
		}


		/// <summary>
		/// Unlike most setters here, this one notifies only the three properties that depend on it.
		/// </summary>
		public bool PageIsLoading
		{
			get => _pageIsLoading;

			set
			{
				_pageIsLoading = value;

				OnPropertyChanged("PageIsLoading");
				OnPropertyChanged("LeaveQueueButtonIsVisible");
				OnPropertyChanged("LeaveQueueActivityIndicatorIsVisible");
			}
		}

		/// <summary>
		/// The leave-queue control appears only while waiting and not loading; IsBusy then chooses
		/// between the button and the activity indicator.
		/// </summary>
		bool LeaveQueueIsVisible => DropInPageState == DropInPageState.WaitingInQueue && !PageIsLoading;

		public bool LeaveQueueButtonIsVisible => LeaveQueueIsVisible && !IsBusy;

		public bool LeaveQueueActivityIndicatorIsVisible => LeaveQueueIsVisible && IsBusy;

		public bool IsNavigateBackVisible => UseBackButton && !IsBusy;

		public bool IsNavigateCloseVisible => !UseBackButton && !IsBusy;

		public ICommand StartMeetingCommand
		{
			get => _startMeetingCommand;
			set
			{
				_startMeetingCommand = value;
				OnPropertyChanged(null);
			}
		}

		public ICommand UnitInfoCommand
		{
			get => _unitInfoCommand;
			set
			{
				_unitInfoCommand = value;
				OnPropertyChanged(null);
			}
		}

		public ICommand LeaveQueueCommand
		{
			get => _leaveQueueCommand;
			set
			{
				_leaveQueueCommand = value;
				OnPropertyChanged(null);
			}
		}

		public ICommand JoinQueueCommand
		{
			get => _joinQueueCommand;
			set
			{
				_joinQueueCommand = value;
				OnPropertyChanged(null);
			}
		}

		public bool IsBusy
		{
			get => _isBusy;
			// Notifies all properties, since the back, close and leave-queue visibilities all
			// depend on this flag.
			set
			{
				_isBusy = value;
				OnPropertyChanged(null);
			}
		}

		public bool ShowCurrentQueueLength => DropInPageState == DropInPageState.NotInQueue ||
		  DropInPageState == DropInPageState.QueueClosed ||
		  DropInPageState == DropInPageState.AlreadyInQueue;

		public bool ShowPointInTime =>
			DropInPageState == DropInPageState.NotInQueue ||
			DropInPageState == DropInPageState.WaitingInQueue ||
			DropInPageState == DropInPageState.AlreadyInQueue ||
			DropInPageState == DropInPageState.QueueClosed ||
			ShowMeetingStartedTime;

		/// <summary>
		/// True only for WaitingInQueue, MeetingIsStarted and MeetingIsHandled.
		/// </summary>
		public bool ShowTimeSpentInQueue =>
			DropInPageState != DropInPageState.NotInQueue &&
			DropInPageState != DropInPageState.QueueClosed &&
			DropInPageState != DropInPageState.CancelledByResident &&
			DropInPageState != DropInPageState.AlreadyInQueue;

		public bool ShowResourceName =>
			DropInPageState == DropInPageState.MeetingIsStarted ||
			DropInPageState == DropInPageState.MeetingIsHandled;

		/// <summary>
		/// A known meeting start time also makes ShowPointInTime true and puts the start time first
		/// in PointInTimeAsFormattedString, whatever the page state.
		/// </summary>
		bool ShowMeetingStartedTime => _issueItemDropInViewModel?.MeetingStartedDateTime != null;

		public bool MeetingIsOngoing => _issueItemDropInViewModel?.DropInStatusIsMeetingStarted == true ||
									   _issueItemDropInViewModel?.DropInStatusIsMeetingHandled == true;

		public bool StartMeetingBadgeVisible => _issueItemDropInViewModel?.DropInStatusIsMeetingStarted == true;

		/// <summary>
		/// Rebuilds the boxes first, so the full refresh that follows already shows the updated
		/// row.
		/// </summary>
		public void PropagateChanges()
		{
			UpdateBoxPositionList();
			OnPropertyChanged(null);
		}

		/// <summary>
		/// Shows a window of the queue ending at position 1 in the last box. With the user at
		/// position 3 and a queue length of 5, boxes 0 to 6 get positions 7 down to 1, boxes 2 to 6
		/// are part of the queue, and box 4 is the user's. With the user at position 10, the window
		/// shifts to positions 10 down to 4, so box 0 is the user's. A missing or non-positive
		/// position hides content in all boxes.
		/// </summary>
		private void UpdateBoxPositionList()
		{
			if (_issueItemDropInViewModel?.PositionInQueue > 0)
			{
				int usersPositionInQueue = _issueItemDropInViewModel.PositionInQueue.Value;
				// The queue length falls back to the user's position and is raised to at least
				// that value, so the user's box is always marked as part of the queue.
				int totalQueueLength = (_dropInQueueInfo?.QueueLength) ?? usersPositionInQueue;

				totalQueueLength = Math.Max(totalQueueLength, usersPositionInQueue);

				for (int i = totNoOfBoxes - 1; i >= 0; i--)
				{
					var boxPosition = _boxPositionList[i];

					boxPosition.PositionInQueue = Math.Max(totNoOfBoxes, usersPositionInQueue) - i;
					boxPosition.IsPartOfQueue = boxPosition.PositionInQueue <= totalQueueLength;
					boxPosition.IsUsersPosition = boxPosition.PositionInQueue == usersPositionInQueue;
					boxPosition.ShowContent = true;
				}
			}
			else
				BoxPositionList.ForEach(x => x.ShowContent = false);
		}
	}


}
