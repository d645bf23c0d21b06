namespace HelloDoor
{
    /// <summary>
    /// A contact that the door station calls, or that calls it.
    /// </summary>
    public class VideoContact
    {
        public VideoContact()
        {
            // Read clears this on every address of a button but the last.
            IsLastIndexInCascadeList = true;
        }

        public string Sipaddress { get; set; }
        public string Label { get; set; }
        public string Detail { get; set; }
        public string ButtonImagePath { get; set; }
        public bool IsLastIndexInCascadeList { get; set; }
        public bool ActiveCall { get; set; }
        public bool IsIncomingCall { get; set; }
    }
}
