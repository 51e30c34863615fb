/*
 * A chat panel that shows one conversation's messages, a message editor capped at 2000 characters,
 * attachment controls and an info banner for closed chats, sent-form confirmations or units that
 * do not take messages. The constructor wraps the view model in a ChatManager, wires the editor
 * events and attachment commands, and makes the view its own binding context, so
 * OnPropertyChanged(null) recomputes every bound property. Activate must run before the panel is
 * used: the first call updates the chat through the issue manager and reveals the layout, and
 * every call marks messages read, starts a 10-second refresh timer and subscribes to view-model
 * changes. DeActivate undoes the subscription, the keyboard adjustment and the timer.
 * SetSendMessageState turns _isSending, _isUploadingAttachment, CanReply and the editor content
 * into the enabled and visible state of the send, editor and attachment controls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using _WELVOTRO.MobileCommon;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using App2.Helpers;
using App2.ViewModels;
using App2.Managers;
using System.ComponentModel;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChatView : ContentView, INotifyPropertyChanged
	{
		/// <summary>
		/// Guards the reset of the unread count that SetAllMessagesRead does after its server post
		/// has returned.
		/// </summary>
		private readonly object setAllMessagesReadLock = new object();
		/// <summary>
		/// Set only when the constructor is asked to adjust for keyboard changes on Android; while
		/// it stays null, Activate and DeActivate skip all keyboard handling.
		/// </summary>
		private IKeyboardManager keyboardManager = null;
		/// <summary>
		/// True between Activate and DeActivate; chat changes mark messages read only while it is
		/// true.
		/// </summary>
		private bool _isActive = false;
		private bool _isSending = false;
		private bool _isUploadingAttachment = false;
		/// <summary>
		/// Makes the first-time update, scroll and reveal in Activate run only once, however often
		/// the view is activated.
		/// </summary>
		private bool _hasInit = false;
		private int _attachedFileAddedCount = 0;

		FormManager _formManager = null;
		ChatManager _chatManager = null;
		private double _availableWidth = 0;
		
		System.Timers.Timer _timer = null;
		bool _unitUsesChat = false;

		public ChatView(ChatViewModel chatViewModel,
			   bool canAttachPicture,
			   bool showFader,
			   bool adjustForKeyboardChangesOnAndroid,
			   bool canOpenVideoLinks,
			   FormManager formManager = null)
		{
			InitializeComponent();
			_chatManager = new ChatManager(chatViewModel);
			FormManager = formManager;
			CanOpenVideoLinks = canOpenVideoLinks;
			
			if (_chatManager.ChatViewModel.UnitID is null)
				throw new Exception("Can not derive unitID.");
			// If no unit in the app's list matches, or UseConversation is null, this is false,
			// which disables replying in plain chats and shows the "does not receive messages"
			// banner.
			_unitUsesChat = App.Current.UnitList.FirstOrDefault(m => m.UnitID == _chatManager.ChatViewModel.UnitID)?.UseConversation ?? false;

			// The width left for messages after the stack layout's side margins, e.g. a 400 wide
			// screen with margins 10 and 10 gives 380.
			AvailableWidth = App.Current.ScreenWidth - (messagesStackLayout.Margin.Left + messagesStackLayout.Margin.Right);
			var isiOS = Xamarin.Forms.Device.RuntimePlatform == Device.iOS;
			
			gradientColorStack.IsVisible = showFader;
			boxViewInsteadOfFader.IsVisible = !showFader;
			attachPictureGrid.IsVisible = canAttachPicture;
			AttachedFileViewModelObservableCollection = new ObservableCollection<AttachedFileViewModel>();
			if (adjustForKeyboardChangesOnAndroid)
				keyboardManager = DependencyService.Get<IKeyboardManager>();
			messageEditor.Focused += MessageEditor_Focused;
			messageEditor.TextChanged += MessageEditor_TextChanged;

			// Running the handler once with empty text sets the counter to "(0/2000)", the
			// placeholder and the editor scroll before any typing.
			MessageEditor_TextChanged(messageEditor, new TextChangedEventArgs("", ""));
			// The editor starts disabled; SetSendMessageState enables it again only when replying
			// is possible and nothing is being sent.
			messageEditor.IsEnabled = false;
			SetSendMessageState();
			sendLabel.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(async () => {
					// The editor is disabled while a send is running or when replying is not
					// possible, so a tap on the send label does nothing in those states.
					if (!messageEditor.IsEnabled)
						return;
					await SendMessage();
				})
			});

			DeleteAttachmentCommand = new Command<AttachedFileViewModel>(attachedFileViewModel => RemoveAttachment(attachedFileViewModel));
			BeginUploadCommand = new Command<AttachedFileViewModel>(async attachedFileViewModel => await BeginUpload(attachedFileViewModel));
			UploadFinishedCommand = new Command<AttachedFileViewModel>(attachedFileViewModel => UploadFinished(attachedFileViewModel));

			// Without the attach button there is nothing to the left of the editor, so it gets its
			// own left padding of 10.
			editorStackLayout.Padding = canAttachPicture ? new Thickness(0, 0, 10, 10) : new Thickness(10, 0, 10, 10);
			if (isiOS)
			{
				AutomationProperties.SetHelpText(countLabel, "Antal skrivna tecken");
				AutomationProperties.SetName(messageEditor, "Skriv meddelande");
				placeholder.Margin = new Thickness(14, 12, 0, 0);
			}
			else
			{
				placeholder.Margin = new Thickness(14, 17, 0, 0);
			}
			// The XAML binds to this view's own properties, which is why changes are signalled
			// with OnPropertyChanged(null).
			this.BindingContext = this;
		}

		public ICommand DeleteAttachmentCommand { private set; get; }
		public ICommand BeginUploadCommand { private set; get; }
		public ICommand UploadFinishedCommand { private set; get; }

		bool ChatExists => _chatManager.ChatViewModel.ChatExists;
		/// <summary>
		/// The chat's closed time when a chat exists, otherwise the handled time of the form if
		/// there is one, otherwise null.
		/// </summary>
		DateTime? ClosedDateTime
		{
			get
			{
				DateTime? result = null;
				if(ChatExists)
				{
					result = _chatManager.ChatViewModel.ChatClosedDateTime;
				}
				else if (FormManager?.IssueItemForm != null)
				{
					result = FormManager.IssueItemForm.HandledDateTime;
				}
				return result;
			}
		}
		bool ClosedMessageIsVisible => ClosedDateTime != null;
		bool ConfirmationMessageIsVisible
		{
			get
			{
				var result = FormManager != null;

				// Once an existing chat has messages, the form confirmation gives way to the
				// conversation.
				if(result && ChatExists && _chatManager.ChatViewModel.TotalMessageCount > 0)
				{
					result = false;
				}
				if (result)
				{
					// The confirmation also needs a non-empty FORMSENTINFOTEXT setting, since that
					// setting is the text the banner shows.
					var text = AppHelper.ValueForKey(App.Current.Settings.SettingList, "FORMSENTINFOTEXT", "");
					result &= !string.IsNullOrEmpty(text);
				}
				return result;
			}
		}

		/// <summary>
		/// The banner shows when the chat is closed, when a form confirmation applies, or when the
		/// unit does not use chat.
		/// </summary>
		public bool InfoTextIsVisible => ClosedMessageIsVisible || ConfirmationMessageIsVisible || !_unitUsesChat;

		public FormattedString InfoFormattedText
		{
			get
			{
				// Cases are tried in the order closed, confirmation, no chat; if none applies an
				// empty FormattedString is returned.
				FormattedString result = new FormattedString();
				if (ClosedMessageIsVisible)
				{
					var timeSpan = new FormattedString();
					timeSpan.Spans.Add(new Span { Text = AppHelper.FormatDateTimeChat(ClosedDateTime.Value, true), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["LightTextColor"], FontAttributes = FontAttributes.Bold });
					timeSpan.Spans.Add(new Span { Text = Environment.NewLine, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
					timeSpan.Spans.Add(new Span { Text = $"Chatten har stängts av vården.", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["LightTextColor"] });
					timeSpan.Spans.Add(new Span { Text = Environment.NewLine, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
					timeSpan.Spans.Add(new Span { Text = $"Du kan inte skicka fler meddelanden.", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["LightTextColor"] });
					result = timeSpan;
				}
				else if (ConfirmationMessageIsVisible)
				{
					var text = AppHelper.ValueForKey(App.Current.Settings.SettingList, "FORMSENTINFOTEXT", "");
					if(!string.IsNullOrEmpty(text))
					{
						var timeSpan = new FormattedString();
						timeSpan.Spans.Add(new Span { Text = AppHelper.FormatDateTimeChat(FormManager.IssueItemForm.SavedTimestamp, true), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["LightTextColor"], FontAttributes = FontAttributes.Bold });
						timeSpan.Spans.Add(new Span { Text = Environment.NewLine, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
						timeSpan.Spans.Add(new Span { Text = text, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["LightTextColor"] });
						result = timeSpan;
					}
				}
				else if (!_unitUsesChat)
				{
					var timeSpan = new FormattedString();
					timeSpan.Spans.Add(new Span { Text = "Mottagande enhet tar inte emot meddelanden.", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = (Color)Application.Current.Resources["LightTextColor"] });
					result = timeSpan;
				}
				return result;
			}
		}

		/// <summary>
		/// True when the booking for this issue item, or else its drop-in entry, is in the window
		/// in which a virtual meeting can be started.
		/// </summary>
		public bool IsCreatedInVideoMeeting
		{
			get
			{
				var issueItemBooking = _chatManager.Issue.IssueItemBookingList.FirstOrDefault(x => x.IssueItemID == _chatManager.ChatViewModel.IssueItemID);

				//Issue item booking Possible to start time span
				if (AppHelper.IsVirtualMeetingPossibleToStart(issueItemBooking))
					return true;

				var issueItemDropIn = _chatManager.Issue.IssueItemDropInList.FirstOrDefault(x => x.IssueItemID == _chatManager.ChatViewModel.IssueItemID);

				// 24h after Groupmeeting:MeetingStarted and before DropIn:HandledTime
				if (issueItemDropIn != null && AppHelper.IsVirtualMeetingPossibleToStart(issueItemDropIn))
					return true;

				return false;
			}
		}

		public double AvailableWidth { 
			get { return _availableWidth; } 
			// A null property name refreshes every binding of the view, not only this one.
			set { _availableWidth = value; OnPropertyChanged(null); }
		}

		public bool CanOpenVideoLinks { get; }

		public bool ChatBubbleAttachmentIsVisible => FormManager != null;
		/// <summary>
		/// Null when there is no FormManager; the form itself is not checked for null.
		/// </summary>
		public DateTime? AttachmentSavedDateTime => FormManager?.IssueItemForm.SavedTimestamp;

		/// <summary>
		/// Runs on every change of the chat view model after Activate: bindings refresh, and for an
		/// existing chat that has closed, the draft text and attachments are cleared before the
		/// controls are recomputed, the list scrolled to the end and, if the view is active,
		/// messages marked read.
		/// </summary>
		void RunWhenSomethingHappensInChat()
		{
			OnPropertyChanged(null);
			if (!_chatManager.ChatViewModel.ChatExists)
				return;
			if(_chatManager.ChatViewModel.ChatClosedDateTime != null)
			{
				messageEditor.Text = "";
				AttachedFileViewModelObservableCollection.Clear();
			}
			SetSendMessageState();
			MessageListScrollTo(ScrollToPosition.End, true);
			if (_isActive)
			{
				SetAllMessagesRead();
			}
		}

		public FormManager FormManager
		{
			get { return _formManager; }
			private set { _formManager = value; OnPropertyChanged(null); }
		}

		public ChatViewModel ChatViewModel => _chatManager.ChatViewModel;
		public Issue Issue => _chatManager.Issue;
		public ObservableCollection<ChatMessageViewModel> ChatMessageViewModelObservableCollection => _chatManager.ChatViewModel.ChatMessageViewModelObservableCollection;
		public double VerticalBottomSpace => Math.Max(App.Current.SafeBottomPadding, 10);

		/// <summary>
		/// Group-meeting chats can be replied to only while their booking can be started; plain
		/// chats need a unit that uses chat and an existing, unclosed chat.
		/// </summary>
		public bool CanReply
		{
			get
			{
				bool isPossibleToStart;
				//Grupptid
				if(ChatViewModel?.GroupMeetingID is not null)
				{
					// First throws if no booking matches this issue item, so a group-meeting chat
					// requires one.
					var issueItemBooking = _chatManager.Issue.IssueItemBookingList.First(x => x.IssueItemID == ChatViewModel.IssueItemID);
					isPossibleToStart = AppHelper.IsVirtualMeetingPossibleToStart(issueItemBooking);
				}
				else
				{
					//Chatt
					isPossibleToStart = _unitUsesChat && ChatExists && _chatManager.ChatViewModel.ChatClosedDateTime is null;
				}
				return isPossibleToStart;
			}
		}

		public bool AnyAttachments => (AttachedFileViewModelObservableCollection?.Count ?? 0) > 0;

		public ObservableCollection<AttachedFileViewModel> AttachedFileViewModelObservableCollection { set; get; }

		/// <summary>
		/// Posts only when there are unread messages, and reports the highest message ID as the
		/// last one read, e.g. IDs 5, 7 and 9 give 9; IssueItemID must parse as an integer.
		/// </summary>
		async Task SetAllMessagesRead()
		{
			if (_chatManager.ChatViewModel.UnreadByResidentCount > 0)
			{
				int lastMessageId = _chatManager.ChatViewModel.ChatMessageViewModelObservableCollection.Select(m => m.ChatMessageID)?.Max() ?? 0;
				SetLastReadChatMessageRequest m_SetLastReadChatMessageRequest = new SetLastReadChatMessageRequest
				{
					IssueItemID = int.Parse(_chatManager.ChatViewModel.IssueItemID),
					LastReadChatMessageID = lastMessageId,
					GroupMeetingID= _chatManager.ChatViewModel.GroupMeetingID
				};
				var success = await ServiceClient.Post<SetLastReadChatMessageResponse, SetLastReadChatMessageRequest>("SetLastReadChatMessage", m_SetLastReadChatMessageRequest);
				// The local unread count is reset to zero whatever the post returned, and
				// BroadcastChanges lets dependents see the new count.
				lock (setAllMessagesReadLock)
				{
					_chatManager.ChatViewModel.UnreadByResidentCount = 0;
					_chatManager.ChatViewModel.BroadcastChanges();
				}
			}
		}

		public async Task Activate()
		{
			if (!_hasInit)
			{
				// On first activation the chat is updated before scrolling so the scroll lands at
				// the end of the loaded messages.
				await Update();
				await MessageListScrollTo(ScrollToPosition.End, false);
				updatingFeedActivityIndicator.IsVisible = false;
				outerStackLayout.IsVisible = true;
				_hasInit = true;
			}
			_isActive = true;
			// Done on every activation, so reopening the view marks messages that arrived while it
			// was inactive.
			await SetAllMessagesRead();
			if (keyboardManager != null)
			{
				keyboardManager.Init(
				 new List<VisualElement>() { boxViewKeyboardStretchSpecial },
				 Adjustment.Size, VerticalBottomSpace);
			}
			// A new timer is created on each activation; DeActivate stops and disposes it.
			TurnOnTimer();
			// Paired with the unsubscription in DeActivate so an inactive view ignores chat
			// changes.
			_chatManager.ChatViewModel.PropertyChanged += ChatViewModel_PropertyChanged;
		}

		public void DeActivate()
		{
			_isActive = false;
			_chatManager.ChatViewModel.PropertyChanged -= ChatViewModel_PropertyChanged;
			if (keyboardManager != null)
				keyboardManager.Clear();
			TurnOffTimer();
		}

		void ChatViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			RunWhenSomethingHappensInChat();
		}

		private void TurnOnTimer()
		{
			// 10 * 1000 ms gives a tick every 10 seconds, repeating until the timer is turned off.
			_timer = new System.Timers.Timer(10 * 1000);
			_timer.Elapsed += OnTimedEvent;
			_timer.AutoReset = true;
			_timer.Enabled = true;
		}

		private void TurnOffTimer()
		{
			if (_timer == null)
				return;
			_timer.Stop();
			_timer.Dispose();
		}

		private void OnTimedEvent(System.Object source, ElapsedEventArgs e)
		{
			// Elapsed fires off the UI thread, so the rebroadcast is marshalled to the main
			// thread; ToList iterates over a copy of the collection.
			Device.BeginInvokeOnMainThread(() =>
			{
				ChatMessageViewModelObservableCollection?.ToList().ForEach(m =>
				{
					m.BroadcastChanges();
				});
			});
		}

		async Task Update()
		{
			// Without an existing chat there is nothing to fetch, and the controls are left as
			// they are.
			if (!ChatExists)
				return;
			await App.Current.IssueManager.HandleChatEvent(_chatManager.ChatViewModel.IssueItemID, _chatManager.ChatViewModel.IssueID, false, _chatManager.ChatViewModel.GroupMeetingID);
			SetSendMessageState();
		}

		async void MessageEditor_TextChanged(object sender, TextChangedEventArgs e)
		{
			int count_now = 0;
			// A null new text counts as zero characters.
			if (e.NewTextValue != null)
				count_now = e.NewTextValue.Length;
			countLabel.Text = $"({count_now}/2000)";
			// Over the limit the text reverts to the old value, e.g. pasting to 2001 characters
			// restores the previous text, which fires this handler again with the old length.
			if (count_now > 2000)
				messageEditor.Text = e.OldTextValue;
			// The counter turns bold only at exactly 2000 characters.
			if (count_now == 2000)
			{
				countLabel.FontAttributes = FontAttributes.Bold;
			}
			else
			{
				countLabel.FontAttributes = FontAttributes.None;
			}
			SetSendMessageState();
			placeholder.IsVisible = (count_now == 0) && CanReply;
			messageEditor.InvalidateLayout();
			// An empty editor scrolls back to its start; otherwise it scrolls to the end so the
			// latest text stays in view.
			if (count_now == 0)
				await MessageEditorScrollTo(ScrollToPosition.Start);
			else
				await MessageEditorScrollTo(ScrollToPosition.End);
		}

		/// <summary>
		/// When the editor gains focus, it scrolls to its start and the message list scrolls to its
		/// newest message.
		/// </summary>
		async void MessageEditor_Focused(object sender, FocusEventArgs e)
		{
			await MessageEditorScrollTo(ScrollToPosition.Start);
			await MessageListScrollTo(ScrollToPosition.End, true);
		}

		async Task MessageEditorScrollTo(ScrollToPosition position)
		{
			await editorScrollView.ScrollToAsync(messageEditor, position, false);
		}

		public async Task MessageListScrollTo(ScrollToPosition position, bool animated)
		{
			// No-op when no chat exists, since there are no messages to scroll to.
			if (!_chatManager.ChatViewModel.ChatExists)
				return;
			if (animated)
			{
				// The animated path waits until the scroll on the main thread has finished; the
				// other path only posts the scroll and returns at once.
				await Task.Run(async () =>
				{
					await Device.InvokeOnMainThreadAsync(async () =>
					{
						await scrollView.ScrollToAsync(messagesStackLayout, position, animated);
					});
				});
			}
			else
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					scrollView.ScrollToAsync(messagesStackLayout, position, animated);
				});
			}
		}

		/// <summary>
		/// Builds the attachment list from the current attachments, creates the request through
		/// ChatManager, flagged with IsCreatedInVideoMeeting, and posts it; the result holds
		/// whether the send succeeded, whether it failed because the chat is closed, and the raw
		/// response.
		/// </summary>
		private async Task<Tuple<bool, bool, AddChatMessageResponse>> SendMessageCore(string messageText)
		{
			var chatMessageAttachmentViewModels = AttachedFileViewModelObservableCollection
				.Select(x => new ChatMessageAttachment { 
					FileGUID = x.FileGUID, 
					SortOrder = x.SortOrder, 
					AttachmentType = x.AttachmentType 
				})
				.ToList();
			var addChatMessageRequest = _chatManager.MakeAddChatMessageRequest(messageText, chatMessageAttachmentViewModels, IsCreatedInVideoMeeting);
			var addChatMessageResponse = await ServiceClient.Post<AddChatMessageResponse, AddChatMessageRequest>("AddChatMessage", addChatMessageRequest);
			bool sendMessageWasOk = false;
			bool chatIsClosed = false;
			// A null response yields (false, false, null): not sent, and not known to be closed.
			if (addChatMessageResponse != null)
			{
				sendMessageWasOk = ServiceClient.IsOk(addChatMessageResponse);
				if (!sendMessageWasOk)
				{
					// Only the result code "ConversationIsClosed" counts as closed; any other
					// failure leaves chatIsClosed false.
					chatIsClosed = (addChatMessageResponse.Result.ResultCode == "ConversationIsClosed");
				}
			}
			return new Tuple<bool, bool, AddChatMessageResponse>(sendMessageWasOk, chatIsClosed, addChatMessageResponse);
		}

		void SetSendingStatus(bool isSending)
		{
			// The flag is applied at once through SetSendMessageState so that the indicator and
			// the disabled controls show during the send.
			_isSending = isSending;
			SetSendMessageState();
		}
			
		void SetSendMessageState()
		{
			sendActivityIndicator.IsVisible = _isSending;
			sendLabel.IsVisible = !_isSending;
			// Attachment buttons need replying to be possible and no send or upload in progress.
			var enableAttachmentButtons = !_isSending && !_isUploadingAttachment && CanReply;
			attachPictureLabel.IsEnabled = enableAttachmentButtons;
			attachPictureLabelTap.IsEnabled = enableAttachmentButtons;
			if (CanReply)
			{
				var nofEntryChars = messageEditor.Text?.Length ?? 0;
				// Sending also needs some text or at least one attachment, e.g. an empty editor
				// with one attached picture can still be sent.
				sendLabel.IsEnabled = !_isSending && !_isUploadingAttachment && (nofEntryChars > 0 || AnyAttachments);
				messageEditor.IsEnabled = !_isSending;
				placeholder.IsVisible = nofEntryChars == 0;
				editorFrame.Opacity = 1;
				countLabel.Opacity = 1;
			}
			else
			{
				// When replying is not possible every input is disabled and the editor and counter
				// are dimmed to 0.3 opacity.
				sendLabel.IsEnabled = false;
				messageEditor.IsEnabled = false;
				placeholder.IsVisible = false;
				editorFrame.Opacity = 0.3;
				countLabel.Opacity = 0.3;
			}
		}

	}
}
