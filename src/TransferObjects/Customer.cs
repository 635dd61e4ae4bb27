namespace TorriRix.DaoTraining.TransferObjects
{
    /// <summary>
    /// A customer as the services and the DAOs pass it. XmlSerializer and the web services need the
    /// parameterless constructor and the public read/write properties; the XML repository finds
    /// customers by the default element names (Customer/CustomerID).
    /// </summary>
    public class Customer
    {
        public int CustomerID { get; set; }
        public string CompanyName { get; set; }
        public string ContactName { get; set; }
        public string ContactTitle { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }

        public Customer()
        {
        }

        public Customer(string companyName, string contactName, string contactTitle, string address, string city, string region, string postalCode, string country, string phone, string fax)
        {
            CompanyName = companyName;
            ContactName = contactName;
            ContactTitle = contactTitle;
            Address = address;
            City = city;
            Region = region;
            PostalCode = postalCode;
            Country = country;
            Phone = phone;
            Fax = fax;
        }

        public Customer(int customerID, string companyName, string contactName, string contactTitle, string address, string city, string region, string postalCode, string country, string phone, string fax)
            : this(companyName, contactName, contactTitle, address, city, region, postalCode, country, phone, fax)
        {
            CustomerID = customerID;
        }
    }
}
