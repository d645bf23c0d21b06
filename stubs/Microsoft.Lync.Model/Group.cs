// Stand-in for the contact groups of Microsoft.Lync.Model (see LyncClient.cs): a group keeps its
// members and raises ContactAdded and ContactRemoved when they change.
using System;
using System.Collections.Generic;

namespace Microsoft.Lync.Model.Group
{
    public enum GroupType { CustomGroup, DistributionGroup }

    public class Group
    {
        /// <summary>
        /// Outside code can't read the members in this stub, unlike the Lync SDK, where a group
        /// enumerates its contacts.
        /// </summary>
        private readonly List<Contact> members = new List<Contact>();

        /// <summary>
        /// This stub lets code create a group with new; in the Lync SDK, groups come only from the
        /// client's ContactManager.Groups.
        /// </summary>
        public Group(string name) : this(name, GroupType.CustomGroup)
        {
        }

        protected Group(string name, GroupType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public GroupType Type { get; private set; }

        public event EventHandler<GroupMemberChangedEventArgs> ContactAdded;
        public event EventHandler<GroupMemberChangedEventArgs> ContactRemoved;

        /// <summary>The server adds the contact to this group.</summary>
        public void GainsMember(Contact contact)
        {
            ClientThread.Post(() =>
            {
                if (members.Contains(contact))
                    return;
                members.Add(contact);
                if (ContactAdded != null)
                    ContactAdded(this, new GroupMemberChangedEventArgs(contact));
            });
        }

        /// <summary>The server removes the contact from this group.</summary>
        public void LosesMember(Contact contact)
        {
            ClientThread.Post(() =>
            {
                if (members.Remove(contact) && ContactRemoved != null)
                    ContactRemoved(this, new GroupMemberChangedEventArgs(contact));
            });
        }
    }

    public class DistributionGroup : Group
    {
        public DistributionGroup(string name) : base(name, GroupType.DistributionGroup)
        {
        }
    }

    public class GroupMemberChangedEventArgs : EventArgs
    {
        internal GroupMemberChangedEventArgs(Contact contact)
        {
            Contact = contact;
        }

        public Contact Contact { get; private set; }
    }
}
