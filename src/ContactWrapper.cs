namespace HelloDoor
{
    /// <summary>
    /// A default contact, as searched by LyncManager.searchFromDefaultContacts.
    /// </summary>
    public class ContactWrapper
    {
        public string DisplayName { get; set; }
        public string FullName { get; set; }
        public string SipAddress { get; set; }
    }
}
