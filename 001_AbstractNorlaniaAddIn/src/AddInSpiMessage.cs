namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// One message between the page and the add-in: a request, its response ("R"), an error
    /// response ("F") or an event ("E").
    /// </summary>
    public class AddInSpiMessage
    {
        public int op { get; set; }
        public string refNo { get; set; }
        public object[] args { get; set; }
        public string status { get; set; }
        public string message { get; set; }
        public string version { get; set; }
    }
}
