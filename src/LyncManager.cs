/*
 * Signs one account in to the Lync client, places outgoing audio or video calls, accepts or
 * rejects incoming ones, and turns instant messages received during a call into relay-open
 * requests. The constructor attaches client and conversation-manager handlers. IsLoggedIn starts
 * initialization or sign-in, and the StateChanged handler reports the outcome. StartVideoCall
 * creates an empty conversation, ConversationAdded adds the stored contact, and ParticipantAdded
 * starts video or connects audio. Video channel changes send a staff notice and raise events,
 * while a timer ends calls that stay unanswered. When a call-queue conversation arrives, it takes
 * over IM sending, IM receiving and timer stopping from ActiveConversation.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Lync.Model.Group;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;

namespace HelloDoor
{
    public class LyncManager
    {
        /// <summary>
        /// Raised from RaiseIMReceived with this instance as sender and the web service URL of the
        /// first relay whose open command matched the message.
        /// </summary>
        public delegate void LyncEventHandler(object sender, EventArgs e, string webserviceURL);

        /// <summary>
        /// The Boolean is true when the client reached SignedIn or a calendar-data credential was
        /// requested, and false for every failure, sign-out or shutdown notice.
        /// </summary>
        public delegate void SignInEventHandler(Boolean arg, LyncConnectEventArgs e);

        public delegate void LostNetworkEventHandler(LyncConnectEventArgs e);

        public delegate void CallCompletedEventHandler();

        public delegate void VideoCallConnectedEventHandler(object sender, ChannelStateChangedEventArgs e);

        public delegate void AudioCallConnectedEventHandler(object sender);

        /// <summary>
        /// Carries the contact held in activeContact when the video channel goes on hold, which may
        /// be null if stopCallTimer already ran.
        /// </summary>
        public delegate void IncomingcallConnectedEventHandler(object sender, ChannelStateChangedEventArgs e, VideoContact activeContact);
        public delegate void IncomingcallNotifiedEventHandler(object sender, Conversation c);
        public delegate void CanClickHangupHandler();

        public delegate void SearchResultDelegate(SearchResults searchResults);

        public delegate void SearchResultDefaultDelegate(IEnumerable<ContactWrapper> searchResults);

        /// <summary>
        /// When false, ConversationAdded rejects every incoming call before any other check runs.
        /// </summary>
        private Boolean isIncomingCallAccept;
        private LyncClient _LyncClient;
        private string userName;
        private string windowsUserName;
        private string password;
        /// <summary>
        /// Static, so the count is shared by all instances. It counts SignInDelayed events and
        /// drops back to zero each time the LostNetworkConnection event fires.
        /// </summary>
        private static int count_retry_login = 0;
        public bool ActiveCall = false;
        /// <summary>
        /// Set only once BeginInitialize in IsLoggedIn completes. ShutClientDown shuts the client
        /// down only when it is set, so a client this instance did not initialize is signed out but
        /// left running.
        /// </summary>
        private bool _thisProcessInitializedLync;

        //Timer is use as callTimer, when the designated time was ellapsed, the call was metered as rejected on the door station.
        private System.Timers.Timer callTimer;


        //Lync Client Objects
        private VideoChannel _VideoChannel;

        /// <summary>
        /// Set by StartVideoCall or by an accepted incoming call, and cleared by stopCallTimer.
        /// While its ActiveCall flag is true, new incoming calls are rejected.
        /// </summary>
        private VideoContact activeContact;
        public Conversation LyncActiveConversation { get { return ActiveConversation; } }
        /// <summary>
        /// The conversation of the current call, outgoing or incoming. Its AV modality drives
        /// LyncManager_ModalityStateChanged, and it receives IMs when no queue conversation exists.
        /// </summary>
        private Conversation ActiveConversation;
        public Conversation LyncCallQueueConversation { get { return CallQueueConversation; } }
        /// <summary>
        /// Holds the conversation that arrives when a call overflows to a queue. While it is set,
        /// IMs go through it, the active conversation's disconnect does not stop the timer, and the
        /// timer tick leaves the call alone.
        /// </summary>
        private Conversation CallQueueConversation;

        /// <summary>
        /// Each relay's OpenCommands are matched against incoming IM text, and its webservice.url
        /// is passed on through IMReceived.
        /// </summary>
        private List<OpenRelay> OpenRelays;

        /// <summary>
        /// Guards the announcement IM so it is sent at most once until StartVideoCall resets it.
        /// The incoming-call path does not reset it.
        /// </summary>
        private Boolean isSentTextToStaff = false;

        public event LyncEventHandler IMReceived;
        public event SignInEventHandler SignInCompleted;
        public event LostNetworkEventHandler LostNetworkConnection;
        public event CallCompletedEventHandler CallCompleted;
        public event VideoCallConnectedEventHandler VideoCallConnected;
        public event AudioCallConnectedEventHandler AudioCallConnected;
        public event IncomingcallConnectedEventHandler IncomingCallConnected;
        public event IncomingcallNotifiedEventHandler IncomingCallNotified;
        public event CanClickHangupHandler CanClickHangup;
        /// <summary>
        /// Each Raise helper invokes its event only when a handler is attached, so raising with no
        /// subscribers does nothing.
        /// </summary>
        protected virtual void RaiseIncomingCallConnected(object sender, ChannelStateChangedEventArgs e, VideoContact activeContact)
        {
            if (IncomingCallConnected != null)
                IncomingCallConnected(sender, e,activeContact);
        }

        protected virtual void RaiseIncomingCallNotified(object sender,Conversation c)
        {
            if (IncomingCallNotified != null)
                IncomingCallNotified(sender, c);
        }

        public Boolean ThisProcessInitializedLync { get { return _thisProcessInitializedLync; } }
        

        /// <summary>
        /// The URL comes first in the parameter list here but last in the delegate, and the event
        /// passes this instance as sender.
        /// </summary>
        protected virtual void RaiseIMReceived(string url, EventArgs e)
        {
            if (IMReceived != null)
                IMReceived(this, e, url);
        }
        protected virtual void RaiseSignInCompleted(bool arg, LyncConnectEventArgs e)
        {
            if (SignInCompleted != null)
                SignInCompleted(arg, e);
        }

        protected virtual void RaiseLostNetworkConnection(LyncConnectEventArgs e)
        {
            if (LostNetworkConnection != null)
                LostNetworkConnection(e);
        }

        protected virtual void RaiseVideoCallConnected(object sender, ChannelStateChangedEventArgs e)
        {
            if (VideoCallConnected != null)
                VideoCallConnected(sender, e);
        }

        protected virtual void RaiseAudioCallConnected(object sender)
        {
            if (AudioCallConnected != null)
                AudioCallConnected(sender);
        }

        /// <summary>
        /// Chooses between the video path (starting the video channel) and the audio path
        /// (BeginConnect) in Conversation_ParticipantAdded and _AVModality_ModalityStateChanged.
        /// </summary>
        private bool isVideoCall = true;
        /// <summary>
        /// Written by StartVideoCall and read by ConversationAdded, which looks up this URI to add
        /// the callee to the newly created conversation.
        /// </summary>
        private string contactToCall = string.Empty;
        /// <summary>
        /// The 60000 default is always replaced by the constructor argument, and the value is read
        /// only when the timer is first created.
        /// </summary>
        private int CallTimeoutInMilliSeconds = 60000;
        /// <summary>
        /// GetClient obtains the client, and all client handlers are attached before any sign-in.
        /// This order matters because the Initializing-to-SignedOut transition must reach
        /// _LyncClient_StateChanged to continue the sign-in. Credentials start empty, and only
        /// IsLoggedIn fills them.
        /// </summary>
        public LyncManager(List<OpenRelay> OpenRelays, int callTimeoutInMilliSeconds, Boolean isIncomingCallAccept = false, bool isVideoCall = true)
        {
            userName = windowsUserName = password = "";
            this.OpenRelays = OpenRelays;
            this.CallTimeoutInMilliSeconds = callTimeoutInMilliSeconds;
            _LyncClient = LyncClient.GetClient();
            _LyncClient.ConversationManager.ConversationAdded += ConversationManager_ConversationAdded;
            _LyncClient.StateChanged += _LyncClient_StateChanged;
            _LyncClient.SignInDelayed += _LyncClient_SignInDelayed;
            _LyncClient.CredentialRequested += _LyncClient_CredentialRequested;
            this.isIncomingCallAccept = isIncomingCallAccept;
            this.isVideoCall = isVideoCall;
        }

        

        /// <summary>
        /// StateChanged is detached first, so the sign-out does not reach the SignedOut branch and
        /// raise a logoff failure. A single ShuttingDown notice is raised instead. Sign-out and
        /// shutdown run asynchronously, with shutdown chained inside the sign-out callback.
        /// </summary>
        public void ShutClientDown()
        {
            _LyncClient.StateChanged -= _LyncClient_StateChanged;

            if (_LyncClient.State == ClientState.SignedIn)
            {
                _LyncClient.BeginSignOut(ar =>
                {
                    _LyncClient.EndSignOut(ar);
                    // Shutdown is requested only when the client runs in suppressed mode and this
                    // instance initialized it.
                    if (_LyncClient.InSuppressedMode && this._thisProcessInitializedLync)
                    {
                        _LyncClient.BeginShutdown(ar2 =>
                        {
                            _LyncClient.EndShutdown(ar2);
                        }
                              , null);
                    }

                }, null);

            }
            else if (_LyncClient.State == ClientState.SignedOut && _LyncClient.InSuppressedMode && this._thisProcessInitializedLync)
            {
                _LyncClient.BeginShutdown(ar2 =>
                        {
                            _LyncClient.EndShutdown(ar2);
                        }
                              , null);
            }

            // Raised synchronously, before the asynchronous sign-out or shutdown has finished.
            RaiseSignInCompleted(false, new LyncConnectEventArgs(true, "HelloDoor is closed, Skype For Business is signed out. ", LyncEventCode.ShuttingDown));

        }

        /// <summary>
        /// A password request means the supplied credentials were rejected, so the client is signed
        /// out and the failure is reported only after EndSignOut returns. A calendar-data request
        /// is reported with true and its own code. Any other request type is reported as a failure
        /// without signing out.
        /// </summary>
        void _LyncClient_CredentialRequested(object sender, CredentialRequestedEventArgs e)
        {
            LyncConnectEventArgs args = new LyncConnectEventArgs(true);
            args.LyncEventMsg = "Incorrect user credentials are submitted. ";
            args.Code = LyncEventCode.IncorrectCredential;

            if (e.Type == CredentialRequestedType.Password)
            {
                try
                {
                    _LyncClient.BeginSignOut(ar =>
                    {
                        _LyncClient.EndSignOut(ar);
                        RaiseSignInCompleted(false, args);
                    }, null);
                }
                catch (Exception ex)
                {
                    // Exceptions from starting the sign-out are rethrown wrapped, with the
                    // original kept as the inner exception.
                    throw new CustomException("Exception on attempt to sign in, abandoning sign in => " + ex.Message, ex);
                }
            }
            else if (e.Type == CredentialRequestedType.CalendarData)
            {
                args.Code = LyncEventCode.IncorrectCredentialRequestCalendarData;
                RaiseSignInCompleted(true, args);
            }
            else
            {
                RaiseSignInCompleted(false, args);
            }
        }

        void _LyncClient_StateChanged(object sender, ClientStateChangedEventArgs e)
        {

            // Initializing-to-SignedOut means initialization has finished, so sign-in is started
            // with the credentials IsLoggedIn stored. SigningIn-to-SignedOut is a failed sign-in.
            // Any other move into SignedOut is reported as a logoff. Other states are only logged.
            switch (e.NewState)
            {
                case ClientState.SignedOut:

                    //Lync is initialized, sign in now.
                    if (e.OldState == ClientState.Initializing)
                    {
                        //recover the state.
                        IsLoggedIn(this.userName, this.windowsUserName, this.password);
                    }
                    else if (e.OldState == ClientState.SigningIn)
                        RaiseSignInCompleted(false, new LyncConnectEventArgs(true, string.Format("Skype For Business is signed out. Status code: {0} , Old state ={1}", e.StatusCode, e.OldState), LyncEventCode.UnableToSignIn));
                    else
                        RaiseSignInCompleted(false, new LyncConnectEventArgs(true, string.Format("Skype For Business is signed out. Status code: {0} , Old state ={1}", e.StatusCode, e.OldState), LyncEventCode.LogoffAndUnableToSignIn));


                    break;
                case ClientState.SignedIn:
                    // This is the only place a successful sign-in is reported, because
                    // SigninCallback reports failures only.
                    RaiseSignInCompleted(true, new LyncConnectEventArgs(true, "User: " + this.userName));
                    break;
                default:
                    LoggingManager.log.Info(string.Format("Skype for business StateChanged status {0}, old state = {1}", e.NewState, e.OldState));
                    break;
            }
        }

        /// <summary>
        /// Every delay raises a LostNetwork sign-in failure, but LostNetworkConnection fires only
        /// on every second delay. For example, with EstimatedStartDelay 20000 ms, the first event
        /// only increments the counter to 1. The second makes it 2, and 2 % 2 == 0, so the counter
        /// resets and the message shows 20000 × 0.001 × 2 = 40 secs.
        /// </summary>
        void _LyncClient_SignInDelayed(object sender, SignInDelayedEventArgs e)
        {
            RaiseSignInCompleted(false, new LyncConnectEventArgs(false, LyncEventCode.LostNetwork));

            //Raise the connectivity event only half as many times. 
            //When the connectivity is lost, sign in retry is suppressed for 20sec. * 2 = 40sec and the retry range set to 4-40 sec.
            //This means when the connection is lost for the first time the SignInDelayed is triggered twice with 20 sec. delay. 

            count_retry_login++;
            int raiseEventCountMod = 2;
            if (count_retry_login % raiseEventCountMod == 0)
            {
                count_retry_login = 0;
                LyncConnectEventArgs delayArgs = new LyncConnectEventArgs();
                // ToString("X") gives uppercase hex without a prefix, so "0x" is added to make the
                // format match the literal it is compared with.
                string statusCode = "0x" + e.StatusCode.ToString("X");
                double secondsDelayed = (e.EstimatedStartDelay * 0.001) * raiseEventCountMod;

                //The HReslt for host is unreachable is 80EE00BD.
                if (statusCode.Equals("0x80EE00BD"))
                {
                    delayArgs.LyncEventMsg = string.Format("Lost Network Connectivity : Retrying sign-in (Delay started at {0} secs.), Status Code: {1}", secondsDelayed.ToString(), statusCode);
                }
                else
                    delayArgs.LyncEventMsg = string.Format("Auto Recovery : Retrying sign-in (Delay started at {0} secs.), Status Code: {1}", secondsDelayed.ToString(), statusCode);

                RaiseLostNetworkConnection(delayArgs);
            }
        }

        /// <summary>
        /// Returns true only when the client is already signed in. In every other case the outcome
        /// arrives later through SignInCompleted. The arguments must not be null, because Trim is
        /// called on each, and whitespace-only values fail immediately without being stored.
        /// </summary>
        public bool IsLoggedIn(string userName, string windowsUserName, string password)
        {
            //Check the parameters.
            if (userName.Trim().Length == 0 || windowsUserName.Trim().Length == 0 || password.Trim().Length == 0)
            {
                LyncConnectEventArgs args = new LyncConnectEventArgs(true);
                args.LyncEventMsg = "None of log in credential arguments can be empty, Please verify it via web interface.";
                RaiseSignInCompleted(false, args);
                return false;
            }

            // Stored before any asynchronous work, so the StateChanged handler can sign in with
            // them once initialization finishes.
            this.userName = userName;
            this.windowsUserName = windowsUserName;
            this.password = password;
            bool isAlreadySignInSuccess = false;

            if (_LyncClient.State == ClientState.Uninitialized)
            {
                //initialize the client, the sign in follows once the client reports it is signed out.
                _LyncClient.BeginInitialize(ar =>
                {
                    _LyncClient.EndInitialize(ar);
                    this._thisProcessInitializedLync = true;
                }
                        , null);
            }
            else if (_LyncClient.State == ClientState.SignedOut)
            {
                try
                {
                    // SigninCallback casts element 0 of this array back to the client to call
                    // EndSignIn. The second element is not read in the code shown.
                    object[] asyncState = { _LyncClient, "" };
                    _LyncClient.BeginSignIn(userName, windowsUserName, password, new AsyncCallback(this.SigninCallback), asyncState);
                }
                catch (Exception ex)
                {
                    this.RaiseSignInCompleted(false, new LyncConnectEventArgs(true, "Exception on attempt to sign in : " + userName + ". " + ex.ToString(), LyncEventCode.UnableToSignIn));
                }
            }
            else if (_LyncClient.State == ClientState.SignedIn)
            {
                isAlreadySignInSuccess = true;
            }
            else
            {
                // Covers transitional states such as SigningIn or SigningOut, which are reported
                // as a failure rather than waited on.
                RaiseSignInCompleted(false, new LyncConnectEventArgs(true, string.Format("IsLoggedIn = false. Status code: {0}", _LyncClient.State), LyncEventCode.UnableToSignIn));
            }

            return isAlreadySignInSuccess;
        }

        /// <summary>
        /// EndSignIn surfaces a failed sign-in as an exception, which is caught and reported.
        /// Success is not reported here but by the SignedIn branch of _LyncClient_StateChanged.
        /// </summary>
        public void SigninCallback(IAsyncResult ar)
        {
            try
            {
                if (ar.IsCompleted)
                    ((LyncClient)((object[])ar.AsyncState)[0]).EndSignIn(ar);
                else
                {
                    this.RaiseSignInCompleted(false, new LyncConnectEventArgs(true, "Unable to sign in : " + userName, LyncEventCode.UnableToSignIn));
                }
            }
            catch (Exception ex)
            {
                this.RaiseSignInCompleted(false, new LyncConnectEventArgs(true, "Exception on attempt to sign in : " + userName + ". " + ex.Message, LyncEventCode.UnableToSignIn));
            }
        }

        /// <summary>
        /// Returns false, and raises a sign-in failure, when the client is not signed in. It throws
        /// when the target is the signed-in account itself. The check compares the client URI
        /// case-insensitively with "sip:" plus the address, so a URI "sip:ABC" and an address "abc"
        /// count as the same account.
        /// </summary>
        private Boolean CanMakeCall(string sipAddress)
        {
            //Do not make a call when the state is normal, or LYnc is not signed in.
            if (_LyncClient.State != ClientState.SignedIn)
            {
                RaiseSignInCompleted(false, new LyncConnectEventArgs(true, string.Format("Skype for business is not sign in, Could not make a call. Current status is : {0}", _LyncClient.State), LyncEventCode.LogoffAndUnableToSignIn));
                return false;
            }
            //Do not make a call to the logged in account.
            if (_LyncClient.Uri.ToLower() == "sip:" + sipAddress.ToLower())
            {
                throw new Exception("Could not make call to the logged in account => " + sipAddress.ToLower());
            }

            return true;

        }

        /// <summary>
        /// The timer is created once, so its interval comes from the timeout passed to the
        /// constructor. Later calls only restart it. activeContact must not be null.
        /// </summary>
        public void startCallTimer()
        {
            // Setting ActiveCall here is what makes ConversationAdded reject further incoming
            // calls while this call lasts.
            activeContact.ActiveCall = true;
            if (callTimer == null)
            {
                // AutoReset is left at its default of true, so Elapsed keeps firing every interval
                // until stopCallTimer stops the timer. Elapsed runs on a thread-pool thread.
                callTimer = new System.Timers.Timer();
                callTimer.Elapsed += CallTimer_Elapsed;
                callTimer.Interval = CallTimeoutInMilliSeconds;
            }
            callTimer.Enabled = true;
            callTimer.Start();
        }

        /// <summary>
        /// Acts only once the timer has been created. activeContact is cleared before CallCompleted
        /// is raised, so handlers already see no active contact. Any exception in the block is
        /// swallowed.
        /// </summary>
        public void stopCallTimer()
        {
            if (callTimer != null)
            {
                try
                {
                    activeContact = null;
                    CallCompleted();        //May get exceptions here.
                    callTimer.Stop();
                    callTimer.Enabled = false;
                    CallQueueConversation = null;
                }
                catch (Exception )
                {
                }
            }
        }




        /// <summary>
        /// Ends the call only when a conversation exists, it is not yet in Active state, and no
        /// queue conversation exists. With the 60000 ms default, a call not Active by the first
        /// tick is ended after 60 s. While a queue conversation is set, each tick does nothing and
        /// the timer keeps firing.
        /// </summary>
        private void CallTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if(ActiveConversation != null && ActiveConversation.State != ConversationState.Active)
            {
                try
                {
                    //If no CQ, end the call.
                    if (CallQueueConversation == null)
                    {
                        ActiveConversation.End();
                        this.stopCallTimer();
                    }
                }
                catch (Exception ) { }

            }

        }



        /// <summary>
        /// Clears the queue conversation and the announcement flag for a new call. If the client is
        /// not signed in, it returns false before any conversation exists, but activeContact stays
        /// set. AddConversation raises ConversationAdded, which adds the callee, so contactToCall
        /// must be stored first.
        /// </summary>
        public Boolean StartVideoCall(VideoContact contact)
        {
            CallQueueConversation = null;
            isSentTextToStaff = false;
            activeContact = contact;
            if (!CanMakeCall(contact.Sipaddress))
            {
                return false;
            }
            contactToCall = contact.Sipaddress;
            ActiveConversation = _LyncClient.ConversationManager.AddConversation();
            // Attaching this handler lets the conversation's AV disconnect end the call and stop
            // the timer.
            ActiveConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += LyncManager_ModalityStateChanged;
            
            startCallTimer();
            return true;
        }

        /// <summary>
        /// Leaving Disconnected for Connecting or Notified means a call is under way, so the hangup
        /// button may be enabled. Reaching Disconnected ends the conversation if it is still open.
        /// The timer is stopped here only when no queue conversation exists, because otherwise the
        /// queue handler stops it.
        /// </summary>
        private void LyncManager_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            LoggingManager.log.Debug(string.Format("enter LyncManager_ModalityStateChanged e.old={0}, e.new={1}", e.OldState, e.NewState));
            if (e.OldState == ModalityState.Disconnected)
            {
                if (e.NewState == ModalityState.Connecting || e.NewState== ModalityState.Notified)
                {
                    if (this.CanClickHangup != null)
                    {
                        this.CanClickHangup();
                    }
                }
            }

            if (e.NewState == ModalityState.Disconnected)
            {
                if (ActiveConversation.State != ConversationState.Terminated)
                    ActiveConversation.End();
                if (this.CallQueueConversation == null)
                {
                    this.stopCallTimer();
                }
            }

        }
        /// <summary>
        /// When the queue conversation disconnects, it is ended and the timer is stopped. When it
        /// connects, the video channel is started and IMs from its second participant are routed to
        /// LyncManager_InstantMessageReceived. The handler is detached before being attached, so
        /// repeated Connected transitions leave only one subscription.
        /// </summary>
        private void LyncManager_CallQueue_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            LoggingManager.log.Debug(string.Format("enter LyncManager_CallQueue_ModalityStateChanged e.old={0}, e.new={1}", e.OldState, e.NewState));
            if (e.NewState == ModalityState.Disconnected)
            {
                if (CallQueueConversation.State != ConversationState.Terminated)
                    CallQueueConversation.End();
                this.stopCallTimer();
            }

            if (e.NewState == ModalityState.Connected)
            {
                // Replaces the shared _VideoChannel field, so the earlier channel is no longer
                // referenced by the field although its StateChanged handler remains attached.
                _VideoChannel = ((AVModality)sender).VideoChannel;
                _VideoChannel.StateChanged += _VideoChannel_StateChanged;
                if (_VideoChannel.CanInvoke(ChannelAction.Start))
                {
                    this._VideoChannel.BeginStart(new AsyncCallback(this.MediaChannelCallback), _VideoChannel);

                }
                LoggingManager.log.Info("Before Adding Callqueue IM handler");
                if (CallQueueConversation.Modalities.ContainsKey(ModalityTypes.InstantMessage))
                {
                    //Moderator が IMを受け取ったら
                    ((InstantMessageModality)CallQueueConversation.Participants[1].Modalities[ModalityTypes.InstantMessage]).InstantMessageReceived -= LyncManager_InstantMessageReceived;
                    ((InstantMessageModality)CallQueueConversation.Participants[1].Modalities[ModalityTypes.InstantMessage]).InstantMessageReceived += LyncManager_InstantMessageReceived;
                    LoggingManager.log.Info("Add Callqueue IM handler participant : " + CallQueueConversation.Participants[1].Contact.Uri);
                }
            }

            

            
        }
        /// <summary>
        /// The AV modality state sorts each new conversation. Connecting without AddParticipant
        /// marks a queue overflow conversation. Any other state except Notified marks the
        /// conversation just created by StartVideoCall. Notified marks an incoming call.
        /// </summary>
        private void ConversationManager_ConversationAdded(object sender, ConversationManagerEventArgs e)
        {
            if (e.Conversation.Modalities[ModalityTypes.AudioVideo].State == ModalityState.Connecting && !e.Conversation.CanInvoke(ConversationAction.AddParticipant))
            {
                if (e.Conversation != null)
                {
                    //e.Conversation is added when there is max call queue overflow
                    LoggingManager.log.Info("Call queue conversation added - call queue overflow after reaching maximum number of call queue agent(s).");




                    // The handler is detached from the previous queue conversation before it is
                    // replaced, so only the current one can stop the timer.
                    if (this.CallQueueConversation != null)
                        this.CallQueueConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged -= LyncManager_CallQueue_ModalityStateChanged;
                    this.CallQueueConversation = e.Conversation;
                    this.CallQueueConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += LyncManager_CallQueue_ModalityStateChanged;
                    for (int i = 0; i < this.CallQueueConversation.Participants.Count; i++)
                    {
                        LoggingManager.log.Info(string.Format("Participants[{0}].Contact.Uri: ", i) + this.CallQueueConversation.Participants[i].Contact.Uri);
                    }
                }
            }
            else if (e.Conversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Notified)
            {
                // Adding the participant raises ParticipantAdded, where the AV connect or video
                // start happens.
                if (e.Conversation.CanInvoke(ConversationAction.AddParticipant))
                {
                    e.Conversation.ParticipantAdded += new EventHandler<ParticipantCollectionChangedEventArgs>(Conversation_ParticipantAdded);
                    e.Conversation.AddParticipant(_LyncClient.ContactManager.GetContactByUri(contactToCall));
                }
            }
            else
            {
                //Incoming call
                LoggingManager.log.Info("Notify incoming Call from " + e.Conversation.Participants[1].Contact.Uri);
                var conv = e.Conversation;
                // The incoming-call checks run in this order, and each rejection ends the
                // conversation: the feature is off, another call is active, there is no live AV
                // modality, or AV cannot be connected.
                if(!isIncomingCallAccept)
                {
                    LoggingManager.log.Info("Incoming call ::: No accept incoming call feature");
                    rejectIncomingCall(conv);
                    return;
                }
                if(activeContact != null && activeContact.ActiveCall)
                {
                    LoggingManager.log.Info("Incoming call ::: Rejecting incoming call because there is another active call.");
                    rejectIncomingCall(conv);
                    return;
                }
                if (!ContainsAVCall(conv))
                {
                    LoggingManager.log.Info("Incoming call ::: ContainsAVCall = false, exit 1");
                    rejectIncomingCall(conv);
                    return;
                }
                if (!conv.Modalities[ModalityTypes.AudioVideo].CanInvoke(ModalityAction.Connect))
                {
                    LoggingManager.log.Info("Incoming call ::: Cannot invoke audio video, exit 1");
                    rejectIncomingCall(conv);
                    return ;
                }
                // An accepted incoming call takes the same active-conversation path as an outgoing
                // one, so its disconnect also ends it and stops the timer.
                this.ActiveConversation = conv;
                this.ActiveConversation.Modalities[ModalityTypes.AudioVideo].ModalityStateChanged += LyncManager_ModalityStateChanged;
                this.activeContact = new VideoContact()
                {
                    Sipaddress = conv.Participants[1].Contact.Uri,
                    ActiveCall = true,
                    IsIncomingCall = true
                };
                // The timer starts before Accept, so a call that is accepted but never becomes
                // Active is still ended by the timeout.
                this.startCallTimer();
                this.acceptIncomingCall(conv);                
            }
        }

        /// <summary>
        /// Ends the conversation unless it is already terminated, then logs the second
        /// participant's URI, so the conversation must have at least two participants.
        /// </summary>
        private void rejectIncomingCall(Conversation c)
        {
            if (c.State != ConversationState.Terminated)
                c.End();
            LoggingManager.log.Info("Rejected incoming call from " + c.Participants[1].Contact.Uri);

        }
        /// <summary>
        /// Accept answers the AV modality, and _AVModality_ModalityStateChanged is attached
        /// afterwards to react when the call connects. Exceptions are logged, not rethrown, so
        /// callers get no failure signal.
        /// </summary>
        public void acceptIncomingCall(Conversation c)
        {
            try
            {
                var avModality = (AVModality)c.Modalities[ModalityTypes.AudioVideo];
                avModality.Accept();
                LoggingManager.log.Info("----------------------------------------------------------");
                LoggingManager.log.Info("Accepted incoming video call from account" + c.Participants[1].Contact.Uri);

                avModality.ModalityStateChanged += _AVModality_ModalityStateChanged;

            }
            catch (Exception exc)
            {
                LoggingManager.log.Error("Cannot connect video incoming call :" + exc.ToString());
            }

        }




        private bool ContainsAVCall(Conversation c)
        {
            // ContainsKey is evaluated first, so the indexer is reached only when the AV modality
            // exists. A Disconnected modality counts as having no call.
            return c.Modalities.ContainsKey(ModalityTypes.AudioVideo) && c.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected;
        }



        /// <summary>
        /// Ignores the local participant. For a remote one, it starts the video channel when
        /// isVideoCall is set, or otherwise connects AV asynchronously. IMs from that participant
        /// are routed to the IM handler whenever the conversation has an IM modality, even if AV
        /// could not connect.
        /// </summary>
        void Conversation_ParticipantAdded(object source, ParticipantCollectionChangedEventArgs data)
        {
            if (!data.Participant.IsSelf)
            {
                LoggingManager.log.Info("Conversation_ParticipantAdded (direct call/call queue agent), data.Participant.IsSelf is false ; data.Participant: " + data.Participant.Contact.Uri);
                //If No call queue, 1 moderator, data participants 1
                Modality avModality = ((Conversation)source).Modalities[ModalityTypes.AudioVideo];
                if (avModality.CanInvoke(ModalityAction.Connect))
                {
                    // The "CONNECT" tag tells ModalityCallback to call EndConnect on element 0.
                    object[] state = { avModality, "CONNECT" };
                    try
                    {
                        if (isVideoCall)
                        {
                            _VideoChannel = ((AVModality)avModality).VideoChannel;
                            _VideoChannel.StateChanged += new EventHandler<ChannelStateChangedEventArgs>(_VideoChannel_StateChanged);
                            if (_VideoChannel.CanInvoke(ChannelAction.Start))
                            {
                                this._VideoChannel.BeginStart(new AsyncCallback(this.MediaChannelCallback), _VideoChannel);

                            }
                        }
                        else
                        {
                            avModality.ModalityStateChanged += _AVModality_ModalityStateChanged;
                            avModality.BeginConnect(new AsyncCallback(this.ModalityCallback), state);
                        }

                    }
                    catch (Exception exc)
                    {
                        // Failures from starting video or connecting are rethrown wrapped, with
                        // the original kept as the inner exception.
                        throw new CustomException("Lync Platform Exception on BeginConnect: " + exc.Message, exc);

                    }
            }
                if (((Conversation)source).Modalities.ContainsKey(ModalityTypes.InstantMessage))
                {
                //Moderator が IMを受け取ったら
                    ((InstantMessageModality)data.Participant.Modalities[ModalityTypes.InstantMessage]).InstantMessageReceived += LyncManager_InstantMessageReceived;
                }
            }
        }

        /// <summary>
        /// Matches exact, case-sensitive text against every relay's commands, unlike the trimmed,
        /// lower-cased comparison in LyncManager_InstantMessageReceived.
        /// </summary>
        private Boolean IsOpenCommand(string message)
        {
            var matchingRelays = OpenRelays.Where(x => x.OpenCommands.Where(y => y == message).Count() > 0);
            return (matchingRelays.Count() > 0);

        }
        /// <summary>
        /// Acts only while the call's AV modality is not Disconnected. That is the queue
        /// conversation's when one exists, otherwise the active one's. The confirmation IM is sent
        /// for any message, before matching. Matching trims and lower-cases both sides, so "  OPEN
        /// " matches a command "Open" and raises that relay's URL. Only the first matching relay
        /// fires.
        /// </summary>
        void LyncManager_InstantMessageReceived(object sender, MessageSentEventArgs e)
        {            
            LoggingManager.log.Info("HelloDoor IM Received : " + e.Text);
            //Notify the staff that announcement is succesful.
            if ((CallQueueConversation != null && CallQueueConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected) ||
                (CallQueueConversation == null && ActiveConversation.Modalities[ModalityTypes.AudioVideo].State != ModalityState.Disconnected))
            {
                LoggingManager.log.Info("HelloDoor IM Received during the call, sending IM confirmation");
                // Reads the file on every message, and a missing or unreadable file just skips the
                // confirmation.
                var textToStaff = getTextToIMStaff("DoorCommandAnswer.txt");
                if (textToStaff != null)
                    SendIMMessageToStaff(textToStaff);



                //Raise to open the door.
                var msg = e.Text.ToLower().Trim();
                foreach (var relay in OpenRelays)
                {
                    var matchCount = relay.OpenCommands.Where(x => x.ToLower().Trim() == msg).Count();

                    if (matchCount >= 1)
                    {
                        RaiseIMReceived(relay.webservice.url, EventArgs.Empty);
                        break;
                    }
                }
            }


        }





        /// <summary>
        /// The string at element 1 of the state selects which End method finishes the operation on
        /// the modality at element 0. An unknown tag completes nothing, and exceptions are only
        /// written to the console.
        /// </summary>
        private void ModalityCallback(IAsyncResult ar)
        {
            object[] asyncState = (object[])ar.AsyncState;
            try
            {
                if (ar.IsCompleted)
                {
                    
                    Console.WriteLine("Modality" + asyncState[1].ToString());
                    if (asyncState[1].ToString() == "RETRIEVE")
                    {
                        ((AVModality)asyncState[0]).EndRetrieve(ar);
                    }
                    if (asyncState[1].ToString() == "HOLD")
                    {
                        ((AVModality)asyncState[0]).EndHold(ar);
                    }
                    if (asyncState[1].ToString() == "CONNECT")
                    {
                        ((AVModality)asyncState[0]).EndConnect(ar);
                    }
                    if (asyncState[1].ToString() == "FORWARD")
                    {
                        ((AVModality)asyncState[0]).EndForward(ar);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception in Modality callback" + ex.Message);
            }
        }

        /// <summary>
        /// On Connected, a video call attaches the video channel state handler to the modality's
        /// own channel. An audio call raises AudioCallConnected so the hangup can be shown. Other
        /// transitions are only logged.
        /// </summary>
        private void _AVModality_ModalityStateChanged(object sender, ModalityStateChangedEventArgs e)
        {
            LoggingManager.log.Debug(string.Format("_AVModality_ModalityStateChanged : old/new state = {0}/{1}", e.OldState, e.NewState));

            // A local, not the field, so the field is not replaced here. The check below always
            // sees null.
            VideoChannel videoChannel = null;


            if (e.NewState == ModalityState.Connected)
            {
                if (videoChannel == null && this.isVideoCall)
                {
                    videoChannel = ((AVModality)sender).VideoChannel;
                    videoChannel.StateChanged += _VideoChannel_StateChanged;
                }
                else if (!this.isVideoCall)
                {
                    LoggingManager.log.Debug(string.Format("Audiocall connected : old/new state = {0}/{1}", e.OldState, e.NewState));
                    // connect, show hangup 
                    RaiseAudioCallConnected(sender);
                }
            }
        }

        /// <summary>
        /// AsyncState must be the VideoChannel whose stop was begun, because EndStop is called on
        /// it.
        /// </summary>
        private void MediaChannelEndCallback(IAsyncResult ar)
        {
            ((VideoChannel)ar.AsyncState).EndStop(ar);
            
        }
        /// <summary>
        /// AsyncState must be the VideoChannel that BeginStart was called on. EndStart exceptions
        /// are not caught here.
        /// </summary>
        private void MediaChannelCallback(IAsyncResult ar)
        {
            ((VideoChannel)ar.AsyncState).EndStart(ar);
        }

        /// <summary>
        /// Connected or Sending sends the announcement IM once per outgoing call, before
        /// VideoCallConnected is raised, and the event fires on every such transition. OnHold
        /// restarts this side's video when allowed and raises IncomingCallConnected with the
        /// current activeContact.
        /// </summary>
        private void _VideoChannel_StateChanged(object sender, ChannelStateChangedEventArgs e)
        {
            LoggingManager.log.Debug(string.Format("Enter videochannel statechange old/new state = {0}/{1}", e.OldState, e.NewState));
            if (e.NewState == ChannelState.Connected || e.NewState == ChannelState.Sending)
            {
                if (!isSentTextToStaff)
                {
                    //Send message prior to handling videochannel connected state changed.
                    var textToStaff = getTextToIMStaff("DoorCommandAnnounce.txt");
                    if(textToStaff != null)
                        SendIMMessageToStaff(textToStaff);
                    else LoggingManager.log.Debug("Message to staff is empty");
                    // Set even when no announcement file was found, so a missing file is not
                    // retried later in the same call.
                    isSentTextToStaff = true;   //Send text to staff only once.
                }
                
                LoggingManager.log.Debug(string.Format("RaiseVideoCallConnected old/new state = {0}/{1}", e.OldState, e.NewState));
                RaiseVideoCallConnected(sender, e);
            }
            else if (e.NewState == ChannelState.OnHold)
            {
                var videoChannel = (VideoChannel)sender;
                if (videoChannel.CanInvoke(ChannelAction.Start))
                {
                    videoChannel.BeginStart(new AsyncCallback(this.MediaChannelCallback), videoChannel);
                }
                else
                {
                    LoggingManager.log.Error("Cannot invoke own video!");
                }

                RaiseIncomingCallConnected(sender, e,activeContact);
            }
        }
        #region Send IM message
        /// <summary>
        /// Builds CommonApplicationData\&lt;appName setting&gt;\fileName and returns the whole file
        /// text. It returns null when the file is missing or unreadable. The appName setting must
        /// exist, because Path.Combine throws on a null part.
        /// </summary>
        private string getTextToIMStaff(string fileName)
        {
            var commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            var fullPath = System.IO.Path.Combine(System.IO.Path.Combine(commonPath, ConfigurationManager.AppSettings["appName"]), fileName);
            if (System.IO.File.Exists(fullPath))
            {
                try
                {
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(fullPath))
                    {
                        return sr.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    LoggingManager.log.Error("Can't read " + fullPath + " " + ex.ToString());

                    return null;
                }
            }
            LoggingManager.log.Info("Can't find " + fullPath + " ");
            return null;

        }
        /// <summary>
        /// Wraps the text as plain-text content and sends it on the queue conversation when one
        /// exists, otherwise on the active conversation. Nothing is sent if that modality cannot
        /// send. Every exception is logged and swallowed, so callers never see a failure.
        /// </summary>
        private void SendIMMessageToStaff(string messageToSend)
        {
            try
            {
                // The same dictionary is also passed as the async state, although
                // SendMessageCallback does not read it.
                IDictionary<InstantMessageContentType, string> formattedMessage = new Dictionary<InstantMessageContentType, string>();
                formattedMessage.Add(InstantMessageContentType.PlainText, messageToSend);

                if (CallQueueConversation == null)
                {
                    if (ActiveConversation.Modalities[ModalityTypes.InstantMessage].CanInvoke(ModalityAction.SendInstantMessage))
                    {
                        (ActiveConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).BeginSendMessage(formattedMessage, new AsyncCallback(this.SendMessageCallback), formattedMessage);
                        LoggingManager.log.Info("HelloDoor sent IM to " + ActiveConversation.Participants[1].Contact.Uri + ", Text = " + messageToSend);
                    }
                }
                else
                {
                        if (CallQueueConversation.Modalities[ModalityTypes.InstantMessage].CanInvoke(ModalityAction.SendInstantMessage))
                        {
                            (CallQueueConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).BeginSendMessage(formattedMessage, new AsyncCallback(this.SendMessageCallback), formattedMessage);
                            LoggingManager.log.Info("HelloDoor sent IM to " + CallQueueConversation.Participants[1].Contact.Uri + ", Text = " + messageToSend);
                        }
                }

            }
            catch(Exception ex)
            {
                LoggingManager.log.Info("Cannot send IM to staff" +ex.ToString());
            }
        }

        /// <summary>
        /// EndSendMessage is called on the modality that sent the message: the queue
        /// conversation's when one exists, otherwise the active conversation's. LyncClientException
        /// is swallowed.
        /// </summary>
        private void SendMessageCallback(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                try
                {
                    if (CallQueueConversation == null)
                        (ActiveConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).EndSendMessage(ar);
                    else
                        (CallQueueConversation.Modalities[ModalityTypes.InstantMessage] as InstantMessageModality).EndSendMessage(ar);
                }
                catch (LyncClientException)
                {
                }
            }
        }
        #endregion
        void myInstantMessageModality_ComposingChanged(object source, IsTypingChangedEventArgs data)
        {
        }

        /// <summary>
        /// Raised from the SDK search callback with the raw results.
        /// </summary>
        public event SearchResultDelegate SearchResultContacts;
        /// <summary>
        /// Raised synchronously by searchFromDefaultContacts with its filtered sequence.
        /// </summary>
        public event SearchResultDefaultDelegate SearchResultDefaultContacts;
        /// <summary>
        /// Wraps each group of the signed-in contact list in the order the client enumerates them,
        /// and builds a new list on every call.
        /// </summary>
        public List<ContactGroupWrapper> LoadContactGroup()
        {
            List<ContactGroupWrapper> lst = new List<ContactGroupWrapper>();
            foreach (Group group in _LyncClient.ContactManager.Groups)
            {
                lst.Add(new ContactGroupWrapper(group));
            }

            return lst;
        }

        /// <summary>
        /// Returns a new subscription on each call, so the caller keeps track of its own
        /// subscriptions.
        /// </summary>
        public ContactSubscription getContactSubscription()
        {
            return _LyncClient.ContactManager.CreateSubscription();
        }
        // Search with condition keyword
        public void searchContacts(string searchKey)
        {
            // EndSearch runs in the SDK callback, so the event is raised on that thread. A search
            // failure surfaces there as an exception, not to the caller of searchContacts.
            _LyncClient.ContactManager.BeginSearch(searchKey, ar =>
            {
                SearchResults searchResults = _LyncClient.ContactManager.EndSearch(ar);
                if (this.SearchResultContacts != null)
                    this.SearchResultContacts(searchResults);
            }, null);
        }

        /// <summary>
        /// Matches a case-insensitive substring in the display name, full name or SIP address, so
        /// the key "door" matches a display name "Front Door". The Where is lazy, so filtering runs
        /// each time the handler enumerates the result. A null field throws at that point.
        /// </summary>
        public void searchFromDefaultContacts(string searchKey, IEnumerable<ContactWrapper> DefaultContacts)
        {
            string searchKeyToLower = searchKey.ToLower();
            IEnumerable<ContactWrapper> lst = DefaultContacts.Where(d => d.DisplayName.ToLower().Contains(searchKeyToLower) ||
                d.FullName.ToLower().Contains(searchKeyToLower) ||
                d.SipAddress.ToLower().Contains(searchKeyToLower));


            if (this.SearchResultDefaultContacts != null)
                this.SearchResultDefaultContacts(lst);


        }
    }
}
