/*
 * Caches the current resident's issues from the service, builds chat and drop-in view models from
 * their items, and keeps both current as messaging events arrive. LoadIssues fetches the whole
 * list on a background task, repeats the request if the resident or agent type changed meanwhile,
 * and hands the result to UpdateAllIssues on the main thread, while GetIssueResponse refreshes one
 * issue through AddOrUpdateIssue. Both paths feed ViewModelsUpdateFromIssue, which fills the chat
 * dictionary keyed by issue item ID and the group-meeting index. Chat and drop-in events go to
 * HandleChatEvent and HandleDropInQueueEvent. IssuesVersion moves 30 minutes ahead on each change,
 * acting as both change stamp and expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmHelpers;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;
using App2.EventTypes;
using App2.ViewModels;

namespace App2.Managers
{
  public class IssueManager : ObservableObject
  {
    /// <summary>
    /// Resident whose data the caches currently hold. UpdateAllIssues sets it and ResetResident
    /// nulls it; while it is null, HandleChatEvent and HandleDropInQueueEvent return without doing
    /// anything.
    /// </summary>
    string residentPersonalNumber;

    /// <summary>
    /// Guards IssueList and the view model caches, which the UI thread, the background load and
    /// event handlers all touch. HandleChatEvent uses a separate lock on fetchingStatusDict for its
    /// per-item flags.
    /// </summary>
    private object                                                                  updateLock                       = new object( );

    #region Chat cache
    /// <summary>
    /// Per issue item ID flags that fold overlapping chat events into a single running fetch loop.
    /// Entries are added on first use and never removed.
    /// </summary>
    private          Dictionary<string, FetchingChatStatus>                         fetchingStatusDict               = new Dictionary<string, FetchingChatStatus>( );
    /// <summary>
    /// One ChatViewModel per issue item ID string. On later refreshes an existing instance is
    /// updated in place rather than replaced.
    /// </summary>
    private          Dictionary<string, ChatViewModel>                              chatViewModelDict                = new Dictionary<string, ChatViewModel>( );
    /// <summary>
    /// Maps a group meeting ID to the (issue, item) pairs whose chats belong to it, with no
    /// duplicate pairs. A GroupChatMessageCreated event uses it to refresh every chat of that
    /// meeting.
    /// </summary>
    private          Dictionary<int, List<GroupMeetingIssueItemInfo>>               groupMeetingIssueItemInfoListDict = new Dictionary<int, List<GroupMeetingIssueItemInfo>>( );
    /// <summary>
    /// Drop-in view models, found by a linear search on IssueItemID.
    /// </summary>
    private List<IssueItemDropInViewModel>                                          IssueItemDropInViewModelList     { get; set; } = new List<IssueItemDropInViewModel>( );
    #endregion

    public IssueManager( )
    {
      IssueList = new List<Issue>( );
      RegisterChatEventSubscriptions( );
    }

    /// <summary>
    /// Resident and agent type (next line) that the latest LoadIssues run was started for.
    /// GetIssueListResponse compares them with the current values to decide whether the cached
    /// response still applies.
    /// </summary>
    private string                                                                  LoadIssuesForPnr                 { get; set; }
    private AgentType?                                                              LoadIssuesAsAgentType            { get; set; }
    public  List<Issue>                                                             IssueList                        { get; private set; }
    /// <summary>
    /// Carries only the Result of the last finished list load. It is null before any load finishes,
    /// or when the last load found no resident.
    /// </summary>
    private Response                                                                IssueListResponse                { get; set; }
    /// <summary>
    /// The running or last list load. LoadIssues will not start a second load while this one is
    /// unfinished.
    /// </summary>
    private Task                                                                    IssuesTask                       { get; set; }
    public  DateTime?                                                               IssuesVersion                    { get; private set; }

    /// <summary>
    /// Flattens the contract items of every cached issue. The list is rebuilt on each access, so
    /// HasAnyContracts and ContractsCount rebuild it as well.
    /// </summary>
    public List<IssueItemContract>                                                  AllContractsList                 => IssueList.SelectMany(x => x.IssueItemContractList).ToList( );
    public bool                                                                     HasAnyContracts                  => AllContractsList.Count > 0;
    public string                                                                   ContractsCount
    {
      get
      {
        int contractsCount = AllContractsList.Count;
        // Returns an empty string instead of "0". For example, three contracts give "3" and none
        // give "".
        return contractsCount > 0 ? contractsCount.ToString( ) : "";
      }
    }


    public void UpdateIssuesVersion( )
    {
      // Pushes the stamp 30 minutes ahead of now. A change at 10:00 gives 10:30, and
      // NeedUpdateMyIssues treats the cache as expired once the clock passes that time.
      IssuesVersion = DateTime.Now.AddMinutes( 30 );
    }

    /// <summary>
    /// The caller passes the stamp it last saw. If the stored stamp is missing or already past,
    /// this starts a background reload and returns true. Otherwise it returns true only when the
    /// caller's stamp differs: a caller that saw 10:30, when an issue change has since moved it to
    /// 10:45, gets true.
    /// </summary>
    public bool NeedUpdateMyIssues( DateTime? issuesVersion )
    {
      if( IssuesVersion == null || IssuesVersion < DateTime.Now )
      {
        LoadIssues( );
        return true;
      }

      if( issuesVersion != IssuesVersion )
      {
        return true;
      }

      return false;
    }

    public void ResetResident( )
    {
      // Empties the list and caches and clears the resident under the same lock that updates take,
      // so a concurrent update cannot interleave with the reset.
      lock( updateLock )
      {
        IssueList = new List<Issue>( );
        ViewModelsClear( );
        residentPersonalNumber = null;
        UpdateIssuesVersion( );
        PropagateChanges();

      }
    }

    /// <summary>
    /// Raises change notifications only for the two computed contract properties. Bindings on
    /// IssueList itself get no notification from here.
    /// </summary>
    private void PropagateChanges( )
    {
      OnPropertyChanged(nameof( ContractsCount ));
      OnPropertyChanged(nameof( HasAnyContracts ));
    }

    /// <summary>
    /// Requests one issue for the current resident and, on an OK result, merges it into the cache
    /// through AddOrUpdateIssue. The response is returned whether or not it succeeded.
    /// </summary>
    public async Task<GetIssueResponse> GetIssueResponse( int issueID )
    {
      var getIssueRequest = new GetIssueRequest
      {
        PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
        IssueID        = issueID
      };
      var response = await ServiceClient.Post<GetIssueResponse, GetIssueRequest>( "GetIssue3", getIssueRequest );

      if( ServiceClient.IsOk( response ) )
      {
        AddOrUpdateIssue( response.Issue );
      }

      return response;
    }

    /// <summary>
    /// Returns at once while a load is running, so only one list load is in flight at a time. The
    /// task captures the resident and agent type, posts the request, and applies the result only if
    /// that identity still holds when the response arrives.
    /// </summary>
    public void LoadIssues( )
    {
      if( IssuesTask != null && !IssuesTask.IsCompleted )
      {
        return;
      }

      IssuesTask = Task.Run( async ( ) =>
      {
        string loadIssuesForPnr;
        AgentType? loadIssuesAsAgentType;

        GetIssueListResponse getIssueListResponse;
        // Repeats the request with a fresh identity until a response comes back for the resident
        // and agent type that are current at that moment.
        while( true )
        {
          loadIssuesForPnr     = App.Current.ResidentProfile?.PersonalNumber;
          LoadIssuesForPnr     = loadIssuesForPnr;
          loadIssuesAsAgentType = App.Current.AgentType;
          LoadIssuesAsAgentType = loadIssuesAsAgentType;

          // Stamping before the request means NeedUpdateMyIssues sees a fresh stamp while the
          // request is in flight.
          UpdateIssuesVersion();

          // With no resident there is nothing to load: the cached response is dropped, and the
          // list is left as it is.
          if( loadIssuesForPnr == null )
          {
            IssueListResponse = null;
            return;
          }

          getIssueListResponse = await ServiceClient.Post<GetIssueListResponse, string>( "GetIssueList3", loadIssuesForPnr );

          // trouble scenario 1: user x, start loading issues @ timestamp y, receive issues @ timestamp y + 1s, mid timestamp, user becomes user z, update user z's issues with user x's issues --> membership problem
          // trouble scenario 2: user x, start loading issues @ timestamp y + 1sec, mid timestamp, user becomes user z, start load user z's issues @ timestamp y + 2sec, receive user z's issues @ timestamp y + 3s, receive issues @ timestamp y + 4s, update user z's issues with user z's issues -->  same membership, but lose the update
          if( ( loadIssuesForPnr != App.Current.ResidentProfile?.PersonalNumber ) ||
              ( loadIssuesAsAgentType != App.Current.AgentType ) )
          {
            // scenario 1 and 2
            continue;
          }

          break;
        }

        // The result is recorded even on failure, so GetIssueListResponse can return the error to
        // its callers.
        IssueListResponse = new Response
        {
          Result = getIssueListResponse.Result
        };

        if( ServiceClient.IsOk( getIssueListResponse ) )
        {
          // The list is applied on the main thread because UpdateAllIssues updates view models and
          // raises property-changed notifications. The captured personal number is passed along so
          // UpdateAllIssues can detect a change of resident.
          await Device.InvokeOnMainThreadAsync( ( ) =>
          {
            UpdateAllIssues( getIssueListResponse.IssueList, loadIssuesForPnr );
          } );
        }
      } );
    }

    /// <summary>
    /// Returns (null, null) when there is no resident. It reloads when no response is cached, when
    /// the caller turns off the cache, or when the cache belongs to another resident or agent type;
    /// otherwise it awaits the existing task. The returned list is the manager's own IssueList, not
    /// a copy.
    /// </summary>
    public async Task<(Response response, List<Issue> issueList)> GetIssueListResponse( bool useCache = true )
    {
      if( App.Current.ResidentProfile == null )
      {
        return (response: null, issueList: null);
      }
      if( ( IssueListResponse == null ) || ( ( !useCache ) || ( LoadIssuesForPnr != App.Current.ResidentProfile.PersonalNumber ) || ( LoadIssuesAsAgentType != App.Current.AgentType ) ) )
      {
        LoadIssues( );
      }

      await IssuesTask;

      return (response: IssueListResponse, issueList: IssueList);
    }

    /// <summary>
    /// Works out the unit and cancelled flag by searching the owning issue's item lists in a fixed
    /// order, and the first list that contains the item wins. Only booking items supply a cancelled
    /// flag. If the issue is not cached, the unit stays null. The chat's view model is then updated
    /// or created, and its group meeting is indexed.
    /// </summary>
    public ChatViewModel AddOrUpdateChat( Chat chatIn )
    {
      lock( updateLock )
      {
        var         linkedBookingIsCancelled = false;
        Issue       issue                    = IssueList.FirstOrDefault( x => x.IssueID == chatIn.IssueID );
        int?        unitID                   = null;
        if( issue != null )
        {
          int index;
          if( ( index = issue.IssueItemBookingList.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID                   = issue.IssueItemBookingList[index].Booking.UnitID;
            linkedBookingIsCancelled = issue.IssueItemBookingList[index].IsCancelled;
          }
          else if( ( index = issue.IssueItemFormList.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID = issue.IssueItemFormList[index].UnitID;
          }
          else if( ( index = issue.IssueItemInvitationLetterList.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID = issue.IssueItemInvitationLetterList[index].UnitID;
          }
          else if( ( index = issue.IssueItemEPList.FindIndex( x => x.IssueItemID.ToString() == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID = issue.IssueItemEPList[index].UnitID;
          }
          else if( ( index = issue.IssueItemContractList.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID = issue.IssueItemContractList[index].UnitID;
          }
          else if( ( index = issue.IssueItemConversation2List.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID = issue.IssueItemConversation2List[index].UnitID;
          }
          else if( ( index = issue.IssueItemInformationList.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
          }
          else if( ( index = issue.IssueItemDropInList.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID = issue.IssueItemDropInList[index].UnitID;
          }
          else if( ( index = issue.IssueItemPregnancyList.FindIndex( x => x.IssueItemID == chatIn.IssueItemID ) ) >= 0 )
          {
            unitID = issue.IssueItemPregnancyList[index].UnitID;
          }
        }

        ChatViewModel result;
        if( chatViewModelDict.TryGetValue( chatIn.IssueItemID, out result ) )
        {
          result.Update( chatIn, unitID, linkedBookingIsCancelled );
        }
        else
        {
          result = new ChatViewModel( chatIn, unitID, linkedBookingIsCancelled );
          chatViewModelDict.Add( chatIn.IssueItemID, result );
        }

        if( chatIn.GroupMeetingID != null )
        {
          UpdateGroupMeetingIssueItemInfoDict( chatIn.GroupMeetingID.Value, chatIn.IssueID, chatIn.IssueItemID );
        }

        return result;
      }
    }

    /// <summary>
    /// Creates the meeting's list on first use and adds each (issue, item) pair once. All callers
    /// run it while holding updateLock.
    /// </summary>
    private void UpdateGroupMeetingIssueItemInfoDict( int groupMeetingID, int issueID, string issueItemID )
    {
      List<GroupMeetingIssueItemInfo> groupMeetingIssueItemInfoList = null;
      if( !groupMeetingIssueItemInfoListDict.TryGetValue( groupMeetingID, out groupMeetingIssueItemInfoList ) )
      {
        groupMeetingIssueItemInfoList = new List<GroupMeetingIssueItemInfo>( );
        groupMeetingIssueItemInfoListDict.Add( groupMeetingID, groupMeetingIssueItemInfoList );
      }

      if( !groupMeetingIssueItemInfoList.Any( x => x.IssueID == issueID && x.IssueItemID == issueItemID ) )
      {
        groupMeetingIssueItemInfoList.Add( new GroupMeetingIssueItemInfo( issueID, issueItemID ) );
      }
    }

    /// <summary>
    /// Returns null for an unknown meeting. The group chat handler treats null as a reason to
    /// reload the whole list.
    /// </summary>
    private List<GroupMeetingIssueItemInfo> GetGroupMeetingIssueItemInfoList( int groupMeetingID )
    {
      groupMeetingIssueItemInfoListDict.TryGetValue( groupMeetingID, out var result );
      return result;
    }

    /// <summary>
    /// Uses the indexer, so an unknown issue item ID throws KeyNotFoundException instead of
    /// returning null.
    /// </summary>
    public ChatViewModel GetChatViewModel( string issueItemID )
    {
      return chatViewModelDict[issueItemID];
    }

    /// <summary>
    /// Returns null when no drop-in view model exists for the item.
    /// </summary>
    public IssueItemDropInViewModel GetIssueItemDropInViewModel( string issueItemID )
    {
      return IssueItemDropInViewModelList.FirstOrDefault( x => x.IssueItemID == issueItemID );
    }

    /// <summary>
    /// If the resident differs from the cached one, every cache is emptied first so view models of
    /// different residents never mix. For the same resident, existing view models are updated in
    /// place and stay even if their item is missing from the new list. A null list counts as empty.
    /// </summary>
    public void UpdateAllIssues( List<Issue> issueListIn, string residentPersonalNumber )
    {
      lock( updateLock )
      {
        if( this.residentPersonalNumber != residentPersonalNumber )
        {
          ViewModelsClear( );
          IssueList?.Clear( );
          this.residentPersonalNumber = residentPersonalNumber;
        }

        IssueList = issueListIn ?? new List<Issue>( );
        IssueList.ForEach( x =>
        {
          ViewModelsUpdateFromIssue( x );
        } );

        UpdateIssuesVersion();
        PropagateChanges();

      }
    }

    /// <summary>
    /// Flattens the issue's nine item lists into ChatInfo records. Bookings take their unit from
    /// the booking and carry the cancelled flag; information items have no unit; pregnancy items
    /// have neither unit nor chat. Each record then updates or creates its chat view model, after
    /// which the drop-in view models are refreshed.
    /// </summary>
    private void ViewModelsUpdateFromIssue( Issue issue )
    {
      List<ChatInfo> chatInfoList = new List<ChatInfo>( );

      issue.IssueItemBookingList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, x.Booking.UnitID, x.Chat, x.IsCancelled ) );
      } );
      issue.IssueItemFormList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, x.UnitID, x.Chat ) );
      } );
      issue.IssueItemDropInList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, x.UnitID, x.Chat ) );
      } );
      issue.IssueItemInvitationLetterList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, x.UnitID, x.Chat ) );
      } );
      issue.IssueItemEPList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID.ToString(), x.UnitID, x.Chat ) );
      } );
      issue.IssueItemContractList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, x.UnitID, x.Chat ) );
      } );
      issue.IssueItemConversation2List.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, x.UnitID, x.Chat ) );
      } );
      issue.IssueItemInformationList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, null, x.Chat ) );
      } );
      issue.IssueItemPregnancyList.ForEach( x =>
      {
        chatInfoList.Add( new ChatInfo( issue.IssueID, x.IssueItemID, null, null ) );
      } );

      // An existing view model is updated only when the item has a chat, so an item without one
      // leaves that model unchanged. If two lists share an item ID, the second one finds the model
      // the first created.
      foreach( var chatInfo in chatInfoList )
      {
        ChatViewModel chatViewModel = null;
        if( chatViewModelDict.TryGetValue( chatInfo.IssueItemID, out chatViewModel ) )
        {
          if( chatInfo.Chat != null )
          {
            chatViewModel.Update( chatInfo.Chat, chatInfo.UnitID, chatInfo.LinkedBookingIsCancelled );
          }
        }
        else
        {
          if( chatInfo.Chat != null )
          {
            chatViewModel = new ChatViewModel( chatInfo.Chat, chatInfo.UnitID, chatInfo.LinkedBookingIsCancelled );
          }
          else
          {
            // With no chat, a placeholder view model is built from the IDs and unit alone, so that
            // GetChatViewModel still finds an entry for the item.
            chatViewModel = new ChatViewModel( chatInfo.IssueID, chatInfo.IssueItemID, chatInfo.UnitID );
          }
          chatViewModelDict.Add( chatInfo.IssueItemID, chatViewModel );
        }

        // Only items whose chat has a group meeting are indexed for group chat events.
        if( chatInfo.Chat?.GroupMeetingID != null )
        {
          UpdateGroupMeetingIssueItemInfoDict( chatInfo.Chat.GroupMeetingID.Value, chatInfo.IssueID, chatInfo.IssueItemID );
        }
      }

      // Drop-in items also get their own queue view models, which HandleDropInQueueEvent updates.
      foreach( var issueItemDropIn in issue.IssueItemDropInList )
      {
        IssueItemDropInViewModel issueItemDropInViewModel = IssueItemDropInViewModelList.FirstOrDefault( x => x.IssueItemID == issueItemDropIn.IssueItemID );
        if( issueItemDropInViewModel != null )
        {
          issueItemDropInViewModel.Update( issueItemDropIn );
        }
        else
        {
          issueItemDropInViewModel = new IssueItemDropInViewModel( issueItemDropIn );
          IssueItemDropInViewModelList.Add( issueItemDropInViewModel );
        }
      }
    }

    /// <summary>
    /// Empties the view model caches only. IssueList and fetchingStatusDict are left to the caller.
    /// </summary>
    private void ViewModelsClear( )
    {
      IssueItemDropInViewModelList.Clear();
      chatViewModelDict.Clear( );
      groupMeetingIssueItemInfoListDict.Clear();
    }

    /// <summary>
    /// Replaces the cached issue with the same IssueID or appends it, rebuilds view models for that
    /// issue alone, and bumps the version.
    /// </summary>
    private void AddOrUpdateIssue( Issue issueIn )
    {
      lock( updateLock )
      {
        var issueListIndex = IssueList.FindIndex( x => x.IssueID == issueIn.IssueID );
        if( issueListIndex >= 0 )
        {
          IssueList[issueListIndex] = issueIn;
        }
        else
        {
          IssueList.Add( issueIn );
        }

        ViewModelsUpdateFromIssue( issueIn );

        UpdateIssuesVersion();
        PropagateChanges();
      }
    }

    private void RegisterChatEventSubscriptions( )
    {
      // A known meeting has its linked chats refreshed one after another, with the meeting ID
      // passed to scope the fetch; an unknown meeting triggers a full list reload. The list is
      // copied first because AddOrUpdateChat can add to it during the awaits.
      MessagingCenterManager.Subscribe<GroupChatMessageCreated>( this, async ( GroupChatMessageCreated eventMsg ) =>
      {
        var groupMeetingID = int.Parse( eventMsg.GroupMeetingID );
        var groupMeetingIssueItemInfoList = GetGroupMeetingIssueItemInfoList( groupMeetingID );
        if( groupMeetingIssueItemInfoList != null )
        {
          foreach( var info in groupMeetingIssueItemInfoList.ToList( ) )
          {
            await HandleChatEvent( info.IssueItemID, info.IssueID, false, groupMeetingID );
          }
        }
        else
        {
          LoadIssues( );
        }
      } );

      // Messages for items with no view model are dropped. Closed and opened events (below) force
      // a full reload of the issue instead of a message fetch.
      MessagingCenterManager.Subscribe<ChatMessageCreated>( this, async ( ChatMessageCreated eventMsg ) =>
      {
        if( !chatViewModelDict.TryGetValue( eventMsg.IssueItemID, out var model ) )
        {
          // ignore it.. we are not supposed to see this chat
          return;
        }

        await HandleChatEvent( eventMsg.IssueItemID, int.Parse( eventMsg.IssueID ), false );
      } );

      MessagingCenterManager.Subscribe<ChatClosed>( this, async ( ChatClosed eventMsg ) =>
      {
        await HandleChatEvent( eventMsg.IssueItemID, int.Parse( eventMsg.IssueID ), true );
      } );

      MessagingCenterManager.Subscribe<ChatOpened>( this, async ( ChatOpened eventMsg ) =>
      {
        await HandleChatEvent( eventMsg.IssueItemID, int.Parse( eventMsg.IssueID ), true );
      } );

      // Drop-in queue updates are handled synchronously on the thread that delivers them.
      MessagingCenterManager.Subscribe<IssueItemDropInQueueUpdate>( this, ( IssueItemDropInQueueUpdate eventMsg ) =>
      {
        HandleDropInQueueEvent( eventMsg );
      } );
    }

    private void UnRegisterChatEventSubscriptions( )
    {
      MessagingCenterManager.Unsubscribe<ChatMessageCreated>( this );
      MessagingCenterManager.Unsubscribe<ChatClosed>( this );
      MessagingCenterManager.Unsubscribe<ChatOpened>( this );
      MessagingCenterManager.Unsubscribe<IssueItemDropInQueueUpdate>( this );
    }

    /// <summary>
    /// Does nothing without a resident. It copies the queue fields into the item's view model and
    /// records the local receive time. A change of drop-in state reloads the whole issue in the
    /// background; otherwise only a changed meeting-starts-soon time is patched into the cached
    /// item. Without a view model, the state counts as unchanged.
    /// </summary>
    public void HandleDropInQueueEvent( IssueItemDropInQueueUpdate issueItemDropInQueueUpdate )
    {
      if( residentPersonalNumber == null )
      {
        return;
      }

      bool dropInStatusChanged     = false;
      var  issueItemDropInViewModel = IssueItemDropInViewModelList.FirstOrDefault( x => x.IssueItemID == issueItemDropInQueueUpdate.IssueItemID );
      if( issueItemDropInViewModel != null )
      {
        issueItemDropInViewModel.TimeLeftInQueueMinutes               = issueItemDropInQueueUpdate.TimeLeftInQueueMinutes;
        issueItemDropInViewModel.PositionInQueue                      = issueItemDropInQueueUpdate.PositionInQueue;
        // Compared before the overwrite on the next line; otherwise the comparison would always
        // find the states equal.
        dropInStatusChanged                                           = ( issueItemDropInViewModel.DropInStatus != issueItemDropInQueueUpdate.DropInState );
        issueItemDropInViewModel.DropInStatus                         = issueItemDropInQueueUpdate.DropInState;
        issueItemDropInViewModel.MeetingResourceName                           = issueItemDropInQueueUpdate.MeetingResourceName;
        issueItemDropInViewModel.MeetingStartedDateTime                        = issueItemDropInQueueUpdate.MeetingStartedDateTime;
        issueItemDropInViewModel.MeetingStartsSoonNotificationDateTime         = issueItemDropInQueueUpdate.MeetingStartsSoonNotificationDateTime;
        issueItemDropInViewModel.DropInQueueUpdateTimestamp           = DateTime.Now;
      }

      if( dropInStatusChanged )
      {
        // Runs in the background, so the handler returns before the issue reload finishes.
        Task.Run( async ( ) =>
        {
          var issueID = int.Parse( issueItemDropInQueueUpdate.IssueID );
          var response = await GetIssueResponse( issueID );
          if( ServiceClient.IsOk( response ) )
          {
            UpdateIssuesVersion();
          }
        } );
      }
      else
      {
        // The event's issue ID is parsed inside the lambda, so a non-numeric ID throws
        // FormatException here.
        var issue = IssueList.FirstOrDefault( x => x.IssueID == int.Parse( issueItemDropInQueueUpdate.IssueID ) );
        if( issue != null )
        {
          var issueItemDropIn = issue.IssueItemDropInList?.FirstOrDefault( m => m.IssueItemID == issueItemDropInQueueUpdate.IssueItemID );
          if( issueItemDropIn != null )
          {
            if( issueItemDropIn.MeetingStartsSoonNotificationDateTime != issueItemDropInQueueUpdate.MeetingStartsSoonNotificationDateTime )
            {
              issueItemDropIn.MeetingStartsSoonNotificationDateTime = issueItemDropInQueueUpdate.MeetingStartsSoonNotificationDateTime;
              UpdateIssuesVersion( );
            }
          }
        }
      }
    }

    /// <summary>
    /// Coalesces chat events per item. The first caller marks the item as fetching; callers that
    /// arrive while it runs only set the signal and OR in the force flag, then return. The running
    /// caller repeats its pass while signals keep arriving. For example, if events B and C both
    /// arrive during A's fetch, A runs exactly one more pass, which covers both.
    /// </summary>
    public async Task HandleChatEvent( string issueItemID, int issueID, bool forceUpdateEntireIssue, int? groupMeetingID = null )
    {
      FetchingChatStatus fetchingChatStatus = null;
      lock( fetchingStatusDict )
      {
        if( !fetchingStatusDict.TryGetValue( issueItemID, out fetchingChatStatus ) )
        {
          fetchingChatStatus = new FetchingChatStatus
          {
            IsFetchingChat               = false,
            NewMessageSignalWhileFetching = false,
            ForceUpdateEntireIssue        = false
          };
          fetchingStatusDict.Add( issueItemID, fetchingChatStatus );
        }

        if( fetchingChatStatus.IsFetchingChat )
        {
          fetchingChatStatus.NewMessageSignalWhileFetching = true;
          fetchingChatStatus.ForceUpdateEntireIssue        |= forceUpdateEntireIssue;
          return;
        }

        fetchingChatStatus.IsFetchingChat         = true;
        fetchingChatStatus.ForceUpdateEntireIssue = forceUpdateEntireIssue;
      }

      // Without a resident, the flags taken above are released at once and nothing is fetched.
      if( residentPersonalNumber == null )
      {
        fetchingChatStatus.IsFetchingChat         = false;
        fetchingChatStatus.NewMessageSignalWhileFetching = false;
        fetchingChatStatus.ForceUpdateEntireIssue = false;
        return;
      }

      var issue = IssueList.FirstOrDefault( x => x.IssueID == issueID );
      try
      {
        // If the issue is not cached, only the issue itself is requested, so none of the per-pass
        // work below runs.
        if( issue != null )
        {
          bool loopFetchChat = false;
          do
          {
            if( fetchingChatStatus.ForceUpdateEntireIssue )
            {
              fetchingChatStatus.ForceUpdateEntireIssue = false;

              await GetIssueResponse( issue.IssueID );
            }
            else
            {
              // Stores the meeting ID on the model, overwriting any earlier value with null for
              // events that are not group events.
              var model = GetChatViewModel( issueItemID );
              model.GroupMeetingID = groupMeetingID;
              int lastFetchedChatMessageID = -1;
              if( ( model.ChatMessageViewModelObservableCollection != null ) && ( model.ChatMessageViewModelObservableCollection.Count > 0 ) )
              {
                // Only messages newer than the highest known ID are requested: known IDs 5, 9 and
                // 7 send 9, and an empty chat sends -1.
                lastFetchedChatMessageID = model.ChatMessageViewModelObservableCollection.Select( m => m.ChatMessageID ).Max( );
              }

              var chat = await FetchChat(issueItemID, issue.IssueID, lastFetchedChatMessageID, model.GroupMeetingID);
              if( chat != null )
              {
                AddOrUpdateChat( chat );
              }
            }

            // The signal is read and then cleared, so each later pass answers only the events that
            // arrived during the previous pass.
            loopFetchChat                                    =   fetchingChatStatus.NewMessageSignalWhileFetching;
            fetchingChatStatus.NewMessageSignalWhileFetching = false;
          } while( loopFetchChat );
        }
        else
        {
          // this is very strange.. why are we getting chat message for an issue item without an issue

          await GetIssueResponse( issueID );
        }
      }
      finally
      {
        // Resetting the flags here, even when a pass throws, keeps the item from staying marked as
        // fetching, which would make every later event for it return early.
        fetchingChatStatus.IsFetchingChat         = false;
        fetchingChatStatus.NewMessageSignalWhileFetching = false;
        fetchingChatStatus.ForceUpdateEntireIssue = false;
      }
    }

    /// <summary>
    /// Parsing the issue item ID happens outside the try, so a non-numeric ID throws to the caller.
    /// Service errors and exceptions during the request both yield null, which HandleChatEvent
    /// skips.
    /// </summary>
    private async Task<Chat> FetchChat( string issueItemID, int issueID, int lastFetchedChatMessageID, int? groupMeetingID )
    {
      Chat result = null;
      var  getChatRequest = new GetChatRequest
      {
        IssueItemID              = int.Parse(issueItemID),
        IssueID                  = issueID,
        LastFetchedChatMessageID = lastFetchedChatMessageID,
        GroupMeetingID           = groupMeetingID
      };
      try
      {
        var response = await ServiceClient.Post<GetChatResponse, GetChatRequest>( "GetChat", getChatRequest );
        if( ServiceClient.IsOk( response ) )
        {
          result = response.Chat;
        }
      }
      catch( Exception )
      {
      }

      return result;
    }

    /// <summary>
    /// Mutable per-item flags, shared between overlapping HandleChatEvent calls for the same item.
    /// </summary>
    private class FetchingChatStatus
    {
      public bool                                                                     IsFetchingChat                   { get; set; }
      public bool                                                                     NewMessageSignalWhileFetching    { get; set; }
      public bool                                                                     ForceUpdateEntireIssue           { get; set; }
    }

    /// <summary>
    /// One item of any kind, reduced to the fields needed to build or update its chat view model.
    /// LinkedBookingIsCancelled defaults to false and is passed in only for bookings.
    /// </summary>
    private class ChatInfo
    {
      public ChatInfo( int issueID, string issueItemID, int? unitID, Chat chat, bool linkedBookingIsCancelled = false )
      {
        IssueID                  = issueID;
        IssueItemID              = issueItemID;
        UnitID                   = unitID;
        Chat                     = chat;
        LinkedBookingIsCancelled = linkedBookingIsCancelled;
      }

      public int                                                                      IssueID                          { get; }
      public string                                                                   IssueItemID                      { get; }
      public int?                                                                     UnitID                           { get; }
      public Chat                                                                     Chat                             { get; }
      public bool                                                                     LinkedBookingIsCancelled         { get; }
    }
  }
}
