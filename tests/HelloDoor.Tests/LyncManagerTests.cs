/*
 * Drives LyncManager through sign-in, outgoing and incoming calls, chat commands, call-queue
 * overflow and contact searches on the process's LyncClient, whose ServerRefusesPassword,
 * ServerDelaysSignIn, OtherPartyAnswers and similar calls script the far side. Each test opens a
 * Session, which builds the manager with two door relays, records the events of manager and client
 * as text entries, and lets the test block until an entry with a given prefix has appeared a given
 * number of times. Disposing a session shuts the client down and waits for its Uninitialized
 * state, so sessions follow one another. The constructor writes the announce and answer texts that
 * the Sent checks expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Conversation.AudioVideo;
using Microsoft.Lync.Model.Group;
using Xunit;

namespace HelloDoor.Tests
{
    public class LyncManagerTests
    {
        /// <summary>
        /// A relay's URL shows up in the IMReceived entry when one of its commands arrives by chat.
        /// </summary>
        private const string Door1 = "http://localhost:8080/door1";
        private const string Door2 = "http://localhost:8080/door2";
        /// <summary>
        /// Expected as the first message sent in a call, with the answer following staff chat
        /// messages.
        /// </summary>
        private const string Announcement = "Type open to open the door.";
        private const string Answer = "The door station got your message.";

        /// <summary>
        /// xUnit builds a new instance for each test, so both texts are written to the data folder
        /// before every test.
        /// </summary>
        public LyncManagerTests()
        {
            DataFolder.Write("DoorCommandAnnounce.txt", Announcement);
            DataFolder.Write("DoorCommandAnswer.txt", Answer);
        }

        /// <summary>
        /// A LyncManager on the process's client, as the program joins them, with a log of what
        /// both report. Disposing shuts the client down, so the next session gets a fresh one.
        /// </summary>
        private sealed class Session : IDisposable
        {
            public const string User = "door@example.com";
            /// <summary>
            /// Filled by the event handlers, which may run on the client's thread, and read by the
            /// test thread; every access holds its lock.
            /// </summary>
            private readonly List<string> log = new List<string>();
            public readonly LyncClient Client = LyncClient.GetClient();
            public readonly LyncManager Manager;

            public Session(bool acceptIncomingCalls = false, bool videoCall = true, int callTimeout = 60000)
            {
                // Both relays know "open" in some case, so a chat "open" must pick one; the chat
                // test expects the first.
                var relays = new List<OpenRelay>
                {
                    new OpenRelay { webservice = new WebService { url = Door1 }, OpenCommands = new List<string> { "Open", "door 1" } },
                    new OpenRelay { webservice = new WebService { url = Door2 }, OpenCommands = new List<string> { "open", "door 2" } }
                };
                Manager = new LyncManager(relays, callTimeout, acceptIncomingCalls, videoCall);
                Client.StateChanged += (s, e) => Add("State " + e.NewState);
                // Entries read "SignIn True" or "SignIn False <Code>: <message>", the prefixes the
                // tests wait on.
                Manager.SignInCompleted += (ok, e) => Add("SignIn " + ok + " " + e.Code + ": " + e.LyncEventMsg);
                Manager.LostNetworkConnection += e => Add("LostNetwork: " + e.LyncEventMsg);
                Manager.CanClickHangup += () => Add("CanClickHangup");
                Manager.VideoCallConnected += (s, e) => Add("VideoCallConnected");
                Manager.AudioCallConnected += s => Add("AudioCallConnected");
                Manager.IncomingCallConnected += (s, e, contact) => Add("IncomingCallConnected " + contact.Sipaddress);
                Manager.CallCompleted += () => Add("CallCompleted");
                Manager.IMReceived += (s, e, url) => Add("IMReceived " + url);
            }

            private void Add(string entry)
            {
                lock (log)
                {
                    log.Add(entry);
                    // Wakes every Await blocked on the log, so each rechecks its own prefix.
                    Monitor.PulseAll(log);
                }
            }

            public string[] Entries(string prefix)
            {
                // Also called from Await while it already holds the lock, which Monitor allows
                // because its locks are re-entrant.
                lock (log)
                    return log.Where(e => e.StartsWith(prefix)).ToArray();
            }

            /// <summary>Waits for the count-th entry that starts with the prefix, and returns it.</summary>
            public string Await(string prefix, int count = 1)
            {
                // One 20-second deadline covers all wakes, so unrelated entries cannot stretch the
                // wait.
                DateTime deadline = DateTime.UtcNow.AddSeconds(20);
                lock (log)
                {
                    while (Entries(prefix).Length < count)
                    {
                        TimeSpan left = deadline - DateTime.UtcNow;
                        // Fails with the whole log once time is up; Monitor.Wait releases the
                        // lock, so Add can run meanwhile.
                        Assert.True(left > TimeSpan.Zero, "Waited in vain for " + prefix + " in: " + string.Join(" | ", log));
                        Monitor.Wait(log, left);
                    }
                    // count is one-based: count 2 returns the second matching entry.
                    return Entries(prefix)[count - 1];
                }
            }

            public Session SignIn()
            {
                // Passes User for both name arguments and returns this, so a test can write using
                // (session.SignIn()).
                Manager.IsLoggedIn(User, User, "pw");
                Await("SignIn True");
                return this;
            }

            public Conversation Call(string address)
            {
                // The client's thread runs in order: once a search begun now has ended, the
                // previous call's handlers have returned, its timer stopped included.
                Client.ContactManager.EndSearch(Client.ContactManager.BeginSearch("", null, null));
                // The number of earlier CanClickHangup entries plus one, so the wait is for this
                // call's entry; in a session's second call it waits for the second entry.
                int ringing = Entries("CanClickHangup").Length + 1;
                // Used in audio sessions too; the manager's own videoCall flag decides the kind of
                // call.
                Assert.True(Manager.StartVideoCall(new VideoContact { Sipaddress = address }));
                Await("CanClickHangup", ringing);
                return Manager.LyncActiveConversation;
            }

            public void Dispose()
            {
                Manager.ShutClientDown();
                // Await fails if the client has not reached Uninitialized within 20 seconds.
                Await("State Uninitialized");
            }
        }

        private static IList<string> Sent(Conversation conversation)
        {
            // The messages the manager sent into the call's chat, in order.
            return ((InstantMessageModality)conversation.Modalities[ModalityTypes.InstantMessage]).SentMessages;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Polls for up to 20 seconds for states that raise no log entry.
            Assert.True(SpinWait.SpinUntil(condition, 20000));
        }

        [Fact]
        public void SignInReportsEmptyAndRefusedCredentialsSuccessLostNetworkAndShutDown()
        {
            var session = new Session();
            // The session is kept outside the using, so its log can still be checked after
            // shutdown.
            using (session)
            {
                // An empty first argument fails at once, with the Normal code.
                Assert.False(session.Manager.IsLoggedIn("", Session.User, "pw"));
                Assert.Contains("None of log in credential arguments can be empty", session.Await("SignIn False Normal"));

                // From here the client refuses the password "wrong", which gives
                // IncorrectCredential.
                session.Client.ServerRefusesPassword("wrong");
                Assert.False(session.Manager.IsLoggedIn(Session.User, Session.User, "wrong"));
                Assert.Contains("Incorrect user credentials", session.Await("SignIn False IncorrectCredential"));

                session.SignIn();
                Assert.Equal("sip:door@example.com", session.Client.Uri);
                Assert.True(session.Manager.IsLoggedIn(Session.User, Session.User, "pw"));

                // Two delayed sign-ins with the same status code give two failed SignIn reports
                // but only one LostNetwork report, as checked after the block.
                session.Client.ServerDelaysSignIn(unchecked((int)0x80EE00BD), 20000);
                session.Client.ServerDelaysSignIn(unchecked((int)0x80EE00BD), 20000);
                Assert.Equal("LostNetwork: Lost Network Connectivity : Retrying sign-in (Delay started at 40 secs.), Status Code: 0x80EE00BD", session.Await("LostNetwork"));
                session.Await("SignIn False LostNetwork", 2);
            }

            Assert.Single(session.Entries("LostNetwork"));
            Assert.Single(session.Entries("SignIn False ShuttingDown"));
            // Only the last four states are compared, since the earlier ones come from signing in.
            Assert.Equal(new[] { "State SigningOut", "State SignedOut", "State ShuttingDown", "State Uninitialized" }, session.Entries("State").Skip(session.Entries("State").Length - 4));
        }

        [Fact]
        public void OutgoingVideoCallAnnouncesItselfToStaffAndCompletesOnHangUp()
        {
            var session = new Session();
            Conversation call;
            using (session.SignIn())
            {
                // Calling the signed-in user's own address throws, even when its case differs.
                Assert.Throws<Exception>(() => session.Manager.StartVideoCall(new VideoContact { Sipaddress = "DOOR@example.com" }));

                call = session.Call("reception@example.com");
                // Participant 1 is the callee, with sip: put in front of the address.
                Assert.Equal("sip:reception@example.com", call.Participants[1].Contact.Uri);
                call.OtherPartyAnswers();
                session.Await("VideoCallConnected");
                call.End();
                session.Await("CallCompleted");
            }

            // No staff message arrived, so the announcement is the only message sent.
            Assert.Equal(new[] { Announcement }, Sent(call));
            // After shutdown a call is refused, and the manager reports that it cannot sign in.
            Assert.False(session.Manager.StartVideoCall(new VideoContact { Sipaddress = "reception@example.com" }));
            Assert.Contains("not sign in", session.Await("SignIn False LogoffAndUnableToSignIn"));
        }

        [Fact]
        public void AudioCallConnectsOrEndsUnansweredAfterTheCallTimeout()
        {
            using (var session = new Session(videoCall: false, callTimeout: 2000).SignIn())
            {
                Conversation answered = session.Call("reception@example.com");
                answered.OtherPartyAnswers();
                session.Await("AudioCallConnected");
                answered.End();
                session.Await("CallCompleted");

                // Left unanswered, this call ends after the 2-second timeout, which gives the
                // second CallCompleted and terminates the conversation.
                Conversation unanswered = session.Call("reception@example.com");
                session.Await("CallCompleted", 2);
                WaitUntil(() => unanswered.State == ConversationState.Terminated);
                Assert.Empty(session.Entries("VideoCallConnected"));
            }
        }

        [Fact]
        public void IncomingCallIsAcceptedOnlyWhileNoOtherCallIsActive()
        {
            using (var session = new Session(acceptIncomingCalls: true).SignIn())
            {
                // With acceptIncomingCalls set, an incoming call is taken and its video connects.
                Conversation incoming = session.Client.ConversationManager.IncomingCallArrives("visitor@example.com");
                Assert.Equal("IncomingCallConnected sip:visitor@example.com", session.Await("IncomingCallConnected"));
                session.Await("VideoCallConnected");
                Assert.Equal(ChannelState.Connected, ((AVModality)incoming.Modalities[ModalityTypes.AudioVideo]).VideoChannel.State);

                // A second incoming call while one is active is ended without being taken.
                Conversation duringIncoming = session.Client.ConversationManager.IncomingCallArrives("second@example.com");
                WaitUntil(() => duringIncoming.State == ConversationState.Terminated);
                incoming.End();
                session.Await("CallCompleted");

                Conversation outgoing = session.Call("reception@example.com");
                // An incoming call during an outgoing one is ended too, while the outgoing call
                // goes on.
                Conversation duringOutgoing = session.Client.ConversationManager.IncomingCallArrives("third@example.com");
                WaitUntil(() => duringOutgoing.State == ConversationState.Terminated);
                Assert.NotEqual(ConversationState.Terminated, outgoing.State);
                Assert.Single(session.Entries("IncomingCallConnected"));
            }

            using (var session = new Session(acceptIncomingCalls: false).SignIn())
            {
                // With acceptIncomingCalls off, even a lone incoming call is ended.
                Conversation incoming = session.Client.ConversationManager.IncomingCallArrives("visitor@example.com");
                WaitUntil(() => incoming.State == ConversationState.Terminated);
            }
        }

        [Fact]
        public void StaffChatCommandDuringTheCallRaisesTheFirstMatchingRelay()
        {
            var session = new Session();
            Conversation call;
            using (session.SignIn())
            {
                call = session.Call("reception@example.com");
                call.OtherPartyAnswers();
                session.Await("VideoCallConnected");
                // "hello" matches no command; "  OPEN " matches despite case and spaces and raises
                // Door1, the first relay that knows it, though Door2 lists "open" too; "Door 2"
                // raises Door2.
                call.OtherPartySends("hello");
                call.OtherPartySends("  OPEN ");
                call.OtherPartySends("Door 2");
                session.Await("IMReceived", 2);
                call.End();
                session.Await("CallCompleted");
                // Sent after hang-up, this message must raise no relay.
                call.OtherPartySends("open");
            }

            Assert.Equal(new[] { "IMReceived " + Door1, "IMReceived " + Door2 }, session.Entries("IMReceived"));
            // The announcement and then three answers, for four messages of which two matched a
            // command.
            Assert.Equal(new[] { Announcement, Answer, Answer, Answer }, Sent(call));
        }

        [Fact]
        public void CallQueueOverflowConversationIsTakenOverUntilItsAgentHangsUp()
        {
            var session = new Session();
            Conversation overflow;
            using (session.SignIn())
            {
                // After a call to the queue address, the overflow conversation from the agent is
                // taken over as LyncCallQueueConversation.
                session.Call("queue@example.com");
                overflow = session.Client.ConversationManager.CallQueueOverflowArrives("agent@example.com");
                WaitUntil(() => session.Manager.LyncCallQueueConversation == overflow);
                overflow.OtherPartyAnswers();
                session.Await("VideoCallConnected");
                // Commands work in the taken-over conversation as in a direct call.
                overflow.OtherPartySends("door 1");
                Assert.Equal("IMReceived " + Door1, session.Await("IMReceived"));
                overflow.End();
                session.Await("CallCompleted");
                WaitUntil(() => session.Manager.LyncCallQueueConversation == null);
            }

            Assert.Equal(new[] { Announcement, Answer }, Sent(overflow));
        }

        [Fact]
        public void ContactGroupsReportMembershipChangesAndContactsAreSearched()
        {
            using (var session = new Session().SignIn())
            {
                var staff = new Group("Staff");
                var everyone = new DistributionGroup("Everyone");
                session.Client.ContactManager.Groups.Add(staff);
                session.Client.ContactManager.Groups.Add(everyone);

                // Groups come back in the order they were added, and only the distribution group
                // has a DGroup, the same object.
                List<ContactGroupWrapper> groups = session.Manager.LoadContactGroup();

                Assert.Equal(new[] { "Staff", "Everyone" }, groups.Select(g => g.ToString()));
                Assert.Null(groups[0].DGroup);
                Assert.Same(everyone, groups[1].DGroup);
                // Membership events may come on another thread, so a blocking collection hands
                // them to the test.
                var changes = new System.Collections.Concurrent.BlockingCollection<ContactGroupWrapper>();
                groups[0].MembershipChanged += changes.Add;
                Contact anna = session.Client.ContactManager.GetContactByUri("anna@example.com");
                staff.GainsMember(anna);
                staff.LosesMember(anna);
                ContactGroupWrapper changed;
                // Gaining and losing a member each raise MembershipChanged for the wrapper.
                Assert.True(changes.TryTake(out changed, 20000) && changed == groups[0]);
                Assert.True(changes.TryTake(out changed, 20000) && changed == groups[0]);

                // Bob is known to the client but must not match "ANNA", which finds Anna despite
                // the case.
                session.Client.ContactManager.GetContactByUri("bob@example.com");
                SearchResults results = null;
                var found = new ManualResetEventSlim();
                session.Manager.SearchResultContacts += r => { results = r; found.Set(); };
                session.Manager.searchContacts("ANNA");
                Assert.True(found.Wait(20000));
                Assert.Equal(new[] { "sip:anna@example.com" }, results.Contacts.Select(c => c.Uri));

                var defaults = new[]
                {
                    new ContactWrapper { DisplayName = "Reception", FullName = "Front Desk", SipAddress = "desk@example.com" },
                    new ContactWrapper { DisplayName = "Anna", FullName = "Anna Berg", SipAddress = "a.berg@example.com" },
                    new ContactWrapper { DisplayName = "Bob", FullName = "Bob Stone", SipAddress = "bob@example.com" }
                };
                var matches = new List<string>();
                session.Manager.SearchResultDefaultContacts += r => matches.Add(string.Join(",", r.Select(c => c.DisplayName)));
                // Keys match ignoring case: "RECEP" hits a display name, "desk" a full name and an
                // address of the same contact, and "A.BERG@" an address; "nobody" still raises the
                // event, with an empty list.
                foreach (string key in new[] { "RECEP", "desk", "A.BERG@", "nobody" })
                    session.Manager.searchFromDefaultContacts(key, defaults);
                Assert.Equal(new[] { "Reception", "Reception", "Anna", "" }, matches);
            }
        }
    }
}
