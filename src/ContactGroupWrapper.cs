/*
 * Wraps a Lync contact group and turns the group's member-added and member-removed events into one
 * MembershipChanged event that passes this wrapper. It also gives a distribution-group view of the
 * group when the group's type says it is one. The constructor subscribes to both group events, and
 * nothing in this class unsubscribes.
 */
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Group;

namespace HelloDoor
{
    public class ContactGroupWrapper
    {
        private DistributionGroup _DistributionGroup;

        private Group _Group;

        public delegate void membershipChangedDelegate(ContactGroupWrapper thisGroup);
        public event membershipChangedDelegate MembershipChanged;
        /// <summary>
        /// The wrapper's display text is the group's name.
        /// </summary>
        public override string ToString()
        {
            return _Group.Name;
        }

        public Group LyncGroup
        {
            get { return _Group; }
        }

        public DistributionGroup DGroup
        {
            get { return _DistributionGroup; }
        }

        public ContactGroupWrapper(Group group)
        {
            _Group = group;
            _Group.ContactAdded += _Group_ContactAdded;
            this._Group.ContactRemoved += _Group_ContactRemoved;
            // DGroup stays null unless the group reports the distribution-group type, and the cast
            // depends on that type check.
            if (group.Type == GroupType.DistributionGroup)
            {
                _DistributionGroup = (DistributionGroup)group;
            }
        }

        private void _Group_ContactRemoved(object sender, GroupMemberChangedEventArgs e)
        {
            // Both handlers raise the same event without saying which member changed or whether it
            // was added or removed, so listeners get only this wrapper.
            if (MembershipChanged != null)
            {
                MembershipChanged(this);
            }
        }

        private void _Group_ContactAdded(object sender, GroupMemberChangedEventArgs e)
        {
            if (MembershipChanged != null)
            {
                MembershipChanged(this);
            }
        }
    }
}
