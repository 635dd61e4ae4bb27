using System;

namespace TorriRix.DaoTraining.TransferObjects
{
    /// <summary>
    /// An order as the services and the DAOs pass it. XmlSerializer and the web services need the
    /// parameterless constructor and the public read/write properties; the XML repository finds
    /// orders by the default element names (Order/OrderID, Order/CustomerID).
    /// </summary>
    public class Order
    {
        public int OrderID { get; set; }
        public int CustomerID { get; set; }
        public DateTime OrderDate { get; set; }
        public decimal Freight { get; set; }
        public string ShipName { get; set; }
        public string ShipAddress { get; set; }
        public string ShipCity { get; set; }
        public string ShipRegion { get; set; }
        public string ShipPostalCode { get; set; }
        public string ShipCountry { get; set; }

        public Order()
        {
        }

        public Order(int customerID, DateTime orderDate, decimal freight, string shipName, string shipAddress, string shipCity, string shipRegion, string shipPostalCode, string shipCountry)
        {
            CustomerID = customerID;
            OrderDate = orderDate;
            Freight = freight;
            ShipName = shipName;
            ShipAddress = shipAddress;
            ShipCity = shipCity;
            ShipRegion = shipRegion;
            ShipPostalCode = shipPostalCode;
            ShipCountry = shipCountry;
        }

        public Order(int orderID, int customerID, DateTime orderDate, decimal freight, string shipName, string shipAddress, string shipCity, string shipRegion, string shipPostalCode, string shipCountry)
            : this(customerID, orderDate, freight, shipName, shipAddress, shipCity, shipRegion, shipPostalCode, shipCountry)
        {
            OrderID = orderID;
        }
    }
}
