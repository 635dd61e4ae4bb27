using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using TorriRix.DaoTraining.TransferObjects;
using TorriRix.DaoTraining.Common.Utilities;

namespace TorriRix.DaoTraining.DataAccessLayer.XmlRepository
{
   /// <summary>
   /// Orders live in one XML file with a LastGeneratedId root attribute. Writes reload and save the
   /// whole file, and reads load it, under the lock that all XML DAOs share.
   /// </summary>
   public class XmlOrderDao:OrderDao
    {
       private object thisLock = XmlDaoFactory.FilesLock;

       #region Some Helper Functions

       /// <summary>
       /// True when the customers file has a Customer element whose CustomerID equals the given ID.
       /// </summary>
       private bool IsCustomerExist(int customerID)
       {
           XmlDocument custXmlFile = new XmlDocument();
           custXmlFile.Load(XmlDaoFactory.PathToCustomersFile);
           if (custXmlFile.DocumentElement.SelectSingleNode("Customer[CustomerID=" + customerID + "]") != null)
               return true;
           return false;
       }
     #endregion

       #region Create

           /// <summary>
           /// Creates a Order in the database. Returns the Order's generated ID. All fields are mandatory.
           /// </summary>
           /// <param name="order">The order to be added.</param>
           /// <returns>The new generated order ID.</returns>
           public int CreateOrder(Order order)
           {
               lock (thisLock)
               {
                   // Checked before the counter is touched, so a rejected order uses up no ID and
                   // leaves the file unchanged.
                   if (!IsCustomerExist(order.CustomerID))
                       throw new ArgumentException("The customerID is invalid.");

                   XmlDocument orderXmlFile = new XmlDocument();
                   orderXmlFile.Load(XmlDaoFactory.PathToOrdersFile);
                   XmlNode attribNode = orderXmlFile.DocumentElement.Attributes.GetNamedItem("LastGeneratedId");
                   // The counter is bumped and saved with the new element, e.g. 7 becomes 8 and
                   // the order gets ID 8.
                   int genId = Convert.ToInt32(attribNode.Value) + 1;
                   attribNode.InnerText = genId.ToString();
                   // The caller's order object receives the new ID.
                   order.OrderID = genId;

                   XmlDocument xmlOrd = Serialization.FillXmlDocFromObject(order);

                   orderXmlFile.DocumentElement.AppendChild(orderXmlFile.ImportNode(xmlOrd.DocumentElement, true));

                   orderXmlFile.Save(XmlDaoFactory.PathToOrdersFile);

                   return genId;
               }
           }

       #endregion

       #region Delete

           /// <summary>
           /// Deletes an Order from the database.
           /// </summary>
           /// <param name="orderID">The ID of the Order to be deleted.</param>
           /// <returns>parameter to show whether the operation was executed.</returns>
           public bool DeleteOrder(int orderID)
           {
               lock (thisLock)
               {
                   XmlDocument orderXmlFile = new XmlDocument();
                   orderXmlFile.Load(XmlDaoFactory.PathToOrdersFile);
                   // Matches on the child OrderID element numerically; only the first match is
                   // removed.
                   XmlNode node = orderXmlFile.DocumentElement.SelectSingleNode("Order[OrderID = " + orderID + "]");
                   if (node != null)
                   {
                       node.ParentNode.RemoveChild(node);
                       orderXmlFile.Save(XmlDaoFactory.PathToOrdersFile);
                       return true;
                   }
                   return false;
               }
           }

           /// <summary>
           /// We firstly Delete an Order from the database and add it modified.
           /// </summary>
           /// <param name="order">The order to be updated.</param>
           public bool UpdateOrder(Order order)
           {
               lock (thisLock)
               {
                    // Checked first, so an invalid customer throws before the stored order is
                    // removed.
                    if(!IsCustomerExist(order.CustomerID))
                     throw new ArgumentException("The customerID is invalid.");

                   // DeleteOrder saves the file and then the file is reloaded, so the update takes
                   // two saves, and the lock it takes is re-entrant. A missing OrderID returns
                   // false and appends nothing. The updated order moves to the end of the file.
                   if (DeleteOrder(order.OrderID))
                   {
                       XmlDocument xmlOrd = Serialization.FillXmlDocFromObject(order);
                       XmlDocument ordXmlFile = new XmlDocument();
                       ordXmlFile.Load(XmlDaoFactory.PathToOrdersFile);
                       ordXmlFile.DocumentElement.AppendChild(ordXmlFile.ImportNode(xmlOrd.DocumentElement, true));
                       ordXmlFile.Save(XmlDaoFactory.PathToOrdersFile);
                       return true;
                   }
                   return false;
               }
           }

       #endregion

       #region GetOrders

           /// <summary>
           /// Queries the DB for all the Orders' of one Customer fields.
           /// </summary>
           /// <param name="customerID">The Id of the customer</param>
           /// <returns>A list of Orders</returns>
           public List<Order> GetOrders(int customerID)
           {
               XmlDocument ordXmlFile = new XmlDocument();
               lock (thisLock)
                   ordXmlFile.Load(XmlDaoFactory.PathToOrdersFile);
               // An unknown customer ID gives an empty list.
               XmlNodeList orders = ordXmlFile.DocumentElement.SelectNodes("Order[CustomerID=" + customerID + "]");
               List<Order> ordCollection = new List<Order>();

               for (int i = 0; i < orders.Count; i++)
               {
                   XmlDocument ord = new XmlDocument();
                   ord.LoadXml(orders[i].OuterXml);
                   Order order = Serialization.FillObjectFromXMLDoc<Order>(ord);
                   ordCollection.Add(order);
               }
               return ordCollection;
           }


       #endregion
   }
}
