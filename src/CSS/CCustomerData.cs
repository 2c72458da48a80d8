namespace CSS
{
    /// <summary>
    /// The seller that this build of the player is made for.
    /// </summary>
    public class CCustomerData
    {
        public string CustomerID { set; get; }
        public string CustomerCompany { set; get; }
        public string CustomerControlPanel { set; get; }
        public string CustomerPhone { set; get; }
        public string CustomerEMail { set; get; }
        public string CustomerASHHandler { set; get; }
    }
}
