// Stand-in for Microsoft.Lync.Model, the client SDK of Skype for Business (Lync): a host program
// that signs in, places and answers calls and carries chat, and that can't run here. It keeps the
// states of the client, its conversations and groups, and raises their events after the call that
// causes them has returned, in order, on the client's own thread.
//
// What the other party or the server does comes only from these members, for tests and tries:
//   LyncClient.ServerRefusesPassword, LyncClient.ServerDelaysSignIn,
//   ConversationManager.IncomingCallArrives, ConversationManager.CallQueueOverflowArrives,
//   Conversation.OtherPartyAnswers, Conversation.OtherPartySends,
//   Group.GainsMember, Group.LosesMember.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Lync.Model
{
    public enum ClientState { Uninitialized, Initializing, SignedOut, SigningIn, SignedIn, SigningOut, ShuttingDown }

    public enum CredentialRequestedType { Password, CalendarData }

    /// <summary>
    /// One client at a time in a process, in suppressed mode. A client that has been shut down is
    /// finished; the next GetClient gives a new one, as when the client is started again.
    /// </summary>
    public class LyncClient
    {
        private static readonly object gate = new object();
        private static LyncClient current;
        private readonly HashSet<string> refusedPasswords = new HashSet<string>();

        public static LyncClient GetClient()
        {
            lock (gate)
            {
                if (current == null)
                    current = new LyncClient();
                return current;
            }
        }

        private LyncClient()
        {
            State = ClientState.Uninitialized;
            ConversationManager = new Conversation.ConversationManager(this);
            ContactManager = new ContactManager();
        }

        public ClientState State { get; private set; }
        public string Uri { get; private set; }
        public bool InSuppressedMode { get { return true; } }
        public Conversation.ConversationManager ConversationManager { get; private set; }
        public ContactManager ContactManager { get; private set; }

        public event EventHandler<ClientStateChangedEventArgs> StateChanged;
        public event EventHandler<SignInDelayedEventArgs> SignInDelayed;
        public event EventHandler<CredentialRequestedEventArgs> CredentialRequested;

        /// <summary>The server refuses every sign-in with this password and asks for credentials.</summary>
        public void ServerRefusesPassword(string password)
        {
            refusedPasswords.Add(password);
        }

        /// <summary>The server can't be reached and the client delays its sign-in.</summary>
        public void ServerDelaysSignIn(int statusCode, int estimatedStartDelayInMilliseconds)
        {
            ClientThread.Post(() =>
            {
                if (SignInDelayed != null)
                    SignInDelayed(this, new SignInDelayedEventArgs(statusCode, estimatedStartDelayInMilliseconds));
            });
        }

        public IAsyncResult BeginInitialize(AsyncCallback callback, object state)
        {
            return Operation.Run(this, callback, state, () =>
            {
                Change(ClientState.Initializing);
                Change(ClientState.SignedOut);
                return null;
            });
        }

        public void EndInitialize(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        public IAsyncResult BeginSignIn(string userUri, string domainAndUser, string password, AsyncCallback callback, object state)
        {
            return Operation.Run(this, callback, state, () =>
            {
                Change(ClientState.SigningIn);
                if (refusedPasswords.Contains(password))
                {
                    if (CredentialRequested != null)
                        CredentialRequested(this, new CredentialRequestedEventArgs(CredentialRequestedType.Password));
                }
                else
                {
                    Uri = "sip:" + userUri;
                    Change(ClientState.SignedIn);
                }
                return null;
            });
        }

        public void EndSignIn(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        public IAsyncResult BeginSignOut(AsyncCallback callback, object state)
        {
            return Operation.Run(this, callback, state, () =>
            {
                Change(ClientState.SigningOut);
                Uri = null;
                Change(ClientState.SignedOut);
                return null;
            });
        }

        public void EndSignOut(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        public IAsyncResult BeginShutdown(AsyncCallback callback, object state)
        {
            return Operation.Run(this, callback, state, () =>
            {
                Change(ClientState.ShuttingDown);
                Change(ClientState.Uninitialized);
                lock (gate)
                {
                    if (current == this)
                        current = null;
                }
                return null;
            });
        }

        public void EndShutdown(IAsyncResult ar)
        {
            Operation.End(ar, this);
        }

        private void Change(ClientState newState)
        {
            var oldState = State;
            State = newState;
            if (StateChanged != null)
                StateChanged(this, new ClientStateChangedEventArgs(oldState, newState, 0));
        }
    }

    public class ClientStateChangedEventArgs : EventArgs
    {
        internal ClientStateChangedEventArgs(ClientState oldState, ClientState newState, int statusCode)
        {
            OldState = oldState;
            NewState = newState;
            StatusCode = statusCode;
        }

        public ClientState OldState { get; private set; }
        public ClientState NewState { get; private set; }
        public int StatusCode { get; private set; }
    }

    public class SignInDelayedEventArgs : EventArgs
    {
        internal SignInDelayedEventArgs(int statusCode, int estimatedStartDelay)
        {
            StatusCode = statusCode;
            EstimatedStartDelay = estimatedStartDelay;
        }

        public int StatusCode { get; private set; }
        /// <summary>In milliseconds.</summary>
        public int EstimatedStartDelay { get; private set; }
    }

    public class CredentialRequestedEventArgs : EventArgs
    {
        internal CredentialRequestedEventArgs(CredentialRequestedType type)
        {
            Type = type;
        }

        public CredentialRequestedType Type { get; private set; }
    }

    public class Contact
    {
        internal Contact(string uri)
        {
            Uri = uri.StartsWith("sip:", StringComparison.OrdinalIgnoreCase) ? uri : "sip:" + uri;
        }

        public string Uri { get; private set; }
    }

    public class ContactSubscription
    {
    }

    public class SearchResults
    {
        internal SearchResults(IList<Contact> contacts)
        {
            Contacts = contacts;
        }

        public IList<Contact> Contacts { get; private set; }
    }

    /// <summary>
    /// Knows every contact asked for by URI, and holds the groups of the signed-in account.
    /// </summary>
    public class ContactManager
    {
        private readonly Dictionary<string, Contact> contacts = new Dictionary<string, Contact>(StringComparer.OrdinalIgnoreCase);

        internal ContactManager()
        {
            Groups = new List<Group.Group>();
        }

        public IList<Group.Group> Groups { get; private set; }

        public Contact GetContactByUri(string uri)
        {
            var contact = new Contact(uri);
            lock (contacts)
            {
                Contact known;
                if (contacts.TryGetValue(contact.Uri, out known))
                    return known;
                contacts.Add(contact.Uri, contact);
                return contact;
            }
        }

        public ContactSubscription CreateSubscription()
        {
            return new ContactSubscription();
        }

        /// <summary>Finds the known contacts whose URI contains the key, in any case.</summary>
        public IAsyncResult BeginSearch(string searchKey, AsyncCallback callback, object state)
        {
            return Operation.Run(this, callback, state, () =>
            {
                lock (contacts)
                {
                    return new SearchResults(contacts.Values.Where(c => c.Uri.IndexOf(searchKey, StringComparison.OrdinalIgnoreCase) >= 0).ToList());
                }
            });
        }

        public SearchResults EndSearch(IAsyncResult ar)
        {
            return (SearchResults)Operation.End(ar, this);
        }
    }

    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The client's own thread: every event and callback runs here, one after another.
    /// </summary>
    internal static class ClientThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static ClientThread()
        {
            var thread = new Thread(() =>
            {
                foreach (var action in work.GetConsumingEnumerable())
                    action();
            });
            thread.IsBackground = true;
            thread.Name = "Lync client";
            thread.Start();
        }

        internal static void Post(Action action)
        {
            work.Add(action);
        }

        /// <summary>Runs the action on the client's thread once a round trip to the server has passed.</summary>
        internal static void PostAfterRoundTrip(Action action)
        {
            Task.Delay(250).ContinueWith(t => Post(action));
        }
    }

    /// <summary>
    /// An asynchronous operation begun on one object; only that object's End method finishes it.
    /// </summary>
    internal class Operation : IAsyncResult
    {
        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private readonly object owner;
        private readonly AsyncCallback callback;
        private object result;

        private Operation(object owner, AsyncCallback callback, object state)
        {
            this.owner = owner;
            this.callback = callback;
            AsyncState = state;
        }

        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get { return done; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; private set; }

        internal static IAsyncResult Run(object owner, AsyncCallback callback, object state, Func<object> work)
        {
            var operation = new Operation(owner, callback, state);
            ClientThread.Post(() =>
            {
                operation.result = work();
                operation.IsCompleted = true;
                operation.done.Set();
                if (operation.callback != null)
                    operation.callback(operation);
            });
            return operation;
        }

        internal static object End(IAsyncResult ar, object owner)
        {
            var operation = ar as Operation;
            if (operation == null || operation.owner != owner)
                throw new LyncClientException("The operation was not begun on this object.");
            operation.done.WaitOne();
            return operation.result;
        }
    }
}
