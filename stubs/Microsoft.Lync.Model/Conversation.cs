// Stand-in for the conversation part of Microsoft.Lync.Model (see LyncClient.cs): conversations,
// their participants, and the audio/video and chat modalities, with their states and events.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Lync.Model.Conversation.AudioVideo;

namespace Microsoft.Lync.Model.Conversation
{
    public enum ConversationState { Inactive, Active, Terminated }

    public enum ConversationAction { AddParticipant }

    public enum ModalityTypes { AudioVideo, InstantMessage }

    public enum ModalityState { Disconnected, Connecting, Notified, Connected }

    public enum ModalityAction { Connect, SendInstantMessage }

    public enum InstantMessageContentType { PlainText }

    public class ConversationManager
    {
        private readonly LyncClient client;

        internal ConversationManager(LyncClient client)
        {
            this.client = client;
        }

        public event EventHandler<ConversationManagerEventArgs> ConversationAdded;

        /// <summary>An outgoing conversation: only ourselves in it, audio/video Disconnected.</summary>
        public Conversation AddConversation()
        {
            return Add(new Conversation(client.Uri, ModalityState.Disconnected, true), null);
        }

        /// <summary>A call arriving from the caller: it rings (Notified) until accepted.</summary>
        public Conversation IncomingCallArrives(string callerUri)
        {
            return Add(new Conversation(client.Uri, ModalityState.Notified, true), client.ContactManager.GetContactByUri(callerUri));
        }

        /// <summary>
        /// The conversation that a call queue opens when it overflows: it is already Connecting to
        /// the agent, and no participant can be added to it.
        /// </summary>
        public Conversation CallQueueOverflowArrives(string agentUri)
        {
            return Add(new Conversation(client.Uri, ModalityState.Connecting, false), client.ContactManager.GetContactByUri(agentUri));
        }

        private Conversation Add(Conversation conversation, Contact otherParty)
        {
            if (otherParty != null)
                conversation.Participants.Add(new Participant(conversation, otherParty, false));
            ClientThread.Post(() =>
            {
                if (ConversationAdded != null)
                    ConversationAdded(this, new ConversationManagerEventArgs(conversation));
            });
            return conversation;
        }
    }

    public class ConversationManagerEventArgs : EventArgs
    {
        internal ConversationManagerEventArgs(Conversation conversation)
        {
            Conversation = conversation;
        }

        public Conversation Conversation { get; private set; }
    }

    public class Conversation
    {
        private readonly bool canAddParticipants;

        internal Conversation(string selfUri, ModalityState audioVideoState, bool canAddParticipants)
        {
            this.canAddParticipants = canAddParticipants;
            Modalities = new Dictionary<ModalityTypes, Modality>
            {
                { ModalityTypes.AudioVideo, new AVModality(this, audioVideoState) },
                { ModalityTypes.InstantMessage, new InstantMessageModality(this) }
            };
            Participants = new List<Participant> { new Participant(this, new Contact(selfUri), true) };
        }

        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
        public IList<Participant> Participants { get; private set; }
        public ConversationState State { get; internal set; }

        public event EventHandler<ParticipantCollectionChangedEventArgs> ParticipantAdded;

        /// <summary>
        /// The action argument is ignored in this stub, and the answer depends only on whether
        /// participants may be added and the conversation is not terminated. The real SDK answers
        /// for each action separately.
        /// </summary>
        public bool CanInvoke(ConversationAction action)
        {
            return canAddParticipants && State != ConversationState.Terminated;
        }

        public void AddParticipant(Contact contact)
        {
            var participant = new Participant(this, contact, false);
            ClientThread.Post(() =>
            {
                Participants.Add(participant);
                if (ParticipantAdded != null)
                    ParticipantAdded(this, new ParticipantCollectionChangedEventArgs(participant));
            });
        }

        /// <summary>Hangs up: the conversation is terminated and its audio/video disconnected.</summary>
        public void End()
        {
            ClientThread.Post(() =>
            {
                if (State == ConversationState.Terminated)
                    return;
                State = ConversationState.Terminated;
                Modalities[ModalityTypes.AudioVideo].Change(ModalityState.Disconnected);
            });
        }

        /// <summary>The other party answers a ringing call; our video, if started, is connected.</summary>
        public void OtherPartyAnswers()
        {
            ClientThread.Post(() =>
            {
                var audioVideo = (AVModality)Modalities[ModalityTypes.AudioVideo];
                if (audioVideo.State != ModalityState.Connecting)
                    return;
                State = ConversationState.Active;
                audioVideo.Change(ModalityState.Connected);
                if (audioVideo.VideoChannel.Started)
                    audioVideo.VideoChannel.Change(ChannelState.Connected);
            });
        }

        /// <summary>The other party sends a chat message, received by its participant's chat.</summary>
        public void OtherPartySends(string text)
        {
            ClientThread.Post(() =>
            {
                var otherParty = Participants.First(p => !p.IsSelf);
                ((InstantMessageModality)otherParty.Modalities[ModalityTypes.InstantMessage]).Receive(text);
            });
        }
    }

    public class Participant
    {
        internal Participant(Conversation conversation, Contact contact, bool isSelf)
        {
            Contact = contact;
            IsSelf = isSelf;
            Modalities = new Dictionary<ModalityTypes, Modality> { { ModalityTypes.InstantMessage, new InstantMessageModality(conversation) } };
        }

        public Contact Contact { get; private set; }
        public bool IsSelf { get; private set; }
        public IDictionary<ModalityTypes, Modality> Modalities { get; private set; }
    }

    public class ParticipantCollectionChangedEventArgs : EventArgs
    {
        internal ParticipantCollectionChangedEventArgs(Participant participant)
        {
            Participant = participant;
        }

        public Participant Participant { get; private set; }
    }

    public class Modality
    {
        internal Modality(Conversation conversation, ModalityState state)
        {
            Conversation = conversation;
            State = state;
        }

        internal Conversation Conversation { get; private set; }
        public ModalityState State { get; private set; }

        public event EventHandler<ModalityStateChangedEventArgs> ModalityStateChanged;

        /// <summary>
        /// Only Connect can answer true in this stub, while the real SDK also reports other
        /// modality actions.
        /// </summary>
        public virtual bool CanInvoke(ModalityAction action)
        {
            return action == ModalityAction.Connect && Conversation.State != ConversationState.Terminated
                && (State == ModalityState.Disconnected || State == ModalityState.Notified);
        }

        /// <summary>Rings the other party: Disconnected becomes Connecting until it answers.</summary>
        public IAsyncResult BeginConnect(AsyncCallback callback, object state)
        {
            return Operation.Run(this, callback, state, () =>
            {
                Ring();
                return null;
            });
        }

        /// <summary>The invitation reaches the other party after a round trip, and rings it.</summary>
        internal void Ring()
        {
            ClientThread.PostAfterRoundTrip(() =>
            {
                if (State == ModalityState.Disconnected && Conversation.State != ConversationState.Terminated)
                    Change(ModalityState.Connecting);
            });
        }

        public void EndConnect(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        internal void Change(ModalityState newState)
        {
            var oldState = State;
            if (oldState == newState)
                return;
            State = newState;
            if (ModalityStateChanged != null)
                ModalityStateChanged(this, new ModalityStateChangedEventArgs(oldState, newState));
        }
    }

    public class ModalityStateChangedEventArgs : EventArgs
    {
        internal ModalityStateChangedEventArgs(ModalityState oldState, ModalityState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ModalityState OldState { get; private set; }
        public ModalityState NewState { get; private set; }
    }

    public class InstantMessageModality : Modality
    {
        internal InstantMessageModality(Conversation conversation) : base(conversation, ModalityState.Disconnected)
        {
            SentMessages = new List<string>();
        }

        /// <summary>The messages sent in this chat, in order.</summary>
        public IList<string> SentMessages { get; private set; }

        public event EventHandler<MessageSentEventArgs> InstantMessageReceived;

        public override bool CanInvoke(ModalityAction action)
        {
            return action == ModalityAction.SendInstantMessage && Conversation.State != ConversationState.Terminated;
        }

        public IAsyncResult BeginSendMessage(IDictionary<InstantMessageContentType, string> message, AsyncCallback callback, object state)
        {
            return Operation.Run(this, callback, state, () =>
            {
                // Sending here only records the text in SentMessages, a list the real SDK lacks,
                // and no participant receives it.
                SentMessages.Add(message[InstantMessageContentType.PlainText]);
                return null;
            });
        }

        public void EndSendMessage(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        internal void Receive(string text)
        {
            if (InstantMessageReceived != null)
                InstantMessageReceived(this, new MessageSentEventArgs(text));
        }
    }

    public class MessageSentEventArgs : EventArgs
    {
        internal MessageSentEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }

    /// <summary>
    /// Empty in this stub, whereas the real class carries whether the participant is typing.
    /// </summary>
    public class IsTypingChangedEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Lync.Model.Conversation.AudioVideo
{
    public enum ChannelState { None, OnHold, Sending, Connected }

    public enum ChannelAction { Start }

    public class AVModality : Modality
    {
        internal AVModality(Conversation conversation, ModalityState state) : base(conversation, state)
        {
            VideoChannel = new VideoChannel(this);
        }

        public VideoChannel VideoChannel { get; private set; }

        /// <summary>Answers a ringing incoming call; our video then stands on hold until started.</summary>
        public void Accept()
        {
            ClientThread.Post(() =>
            {
                if (State != ModalityState.Notified)
                    return;
                Conversation.State = ConversationState.Active;
                Change(ModalityState.Connected);
                VideoChannel.Change(ChannelState.OnHold);
            });
        }

        /// <summary>
        /// This stub has no BeginHold, BeginRetrieve or BeginForward, unlike the real AVModality.
        /// These End methods therefore accept only an operation begun on this same modality, such
        /// as one from BeginConnect, and throw LyncClientException for anything else.
        /// </summary>
        public void EndHold(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        public void EndRetrieve(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        public void EndForward(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }
    }

    public class VideoChannel
    {
        private readonly AVModality modality;

        internal VideoChannel(AVModality modality)
        {
            this.modality = modality;
        }

        internal bool Started { get; private set; }
        public ChannelState State { get; private set; }

        public event EventHandler<ChannelStateChangedEventArgs> StateChanged;

        public bool CanInvoke(ChannelAction action)
        {
            return !Started && modality.Conversation.State != ConversationState.Terminated;
        }

        /// <summary>
        /// Starts our video. On a call not yet placed it rings the other party; on a connected call
        /// the video is connected at once.
        /// </summary>
        public IAsyncResult BeginStart(AsyncCallback callback, object state)
        {
            Started = true;
            return Operation.Run(this, callback, state, () =>
            {
                if (modality.State == ModalityState.Disconnected)
                    modality.Ring();
                else if (modality.State == ModalityState.Connected)
                    Change(ChannelState.Connected);
                return null;
            });
        }

        public void EndStart(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        /// <summary>
        /// No BeginStop exists here, unlike the real VideoChannel. EndStop finishes only an
        /// operation begun on this channel, such as one from BeginStart, and throws
        /// LyncClientException otherwise.
        /// </summary>
        public void EndStop(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        internal void Change(ChannelState newState)
        {
            var oldState = State;
            State = newState;
            if (StateChanged != null)
                StateChanged(this, new ChannelStateChangedEventArgs(oldState, newState));
        }
    }

    public class ChannelStateChangedEventArgs : EventArgs
    {
        internal ChannelStateChangedEventArgs(ChannelState oldState, ChannelState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public ChannelState OldState { get; private set; }
        public ChannelState NewState { get; private set; }
    }
}
