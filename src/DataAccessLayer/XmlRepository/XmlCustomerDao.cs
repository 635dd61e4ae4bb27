using System;
using System.Collections.Generic;
using System.Xml;
using TorriRix.DaoTraining.TransferObjects;
using TorriRix.DaoTraining.Common.Utilities;

namespace TorriRix.DaoTraining.DataAccessLayer.XmlRepository
{
   /// <summary>
   /// Customers live in one XML file whose root carries a LastGeneratedId attribute. Each write
   /// loads the whole file, changes it and saves it back while holding the lock that all XML DAOs
   /// share; reads take it to load the file.
   /// </summary>
   public class XmlCustomerDao:CustomerDao
   {
       private object thisLock = XmlDaoFactory.FilesLock;

       #region Create

      /// <summary>
      /// Creates a Customer in the database and returns the new generated id. All fields are mandatory.
      /// </summary>
      /// <param name="customer">The customer object to be added.</param>
      /// <returns>The id of the newly created Customer.</returns>
           public int CreateCustomer(Customer customer)
           {
               lock (thisLock)
               {
                   XmlDocument custXmlFile = new XmlDocument();
                   custXmlFile.Load(XmlDaoFactory.PathToCustomersFile);
                   XmlNode attribNode = custXmlFile.DocumentElement.Attributes.GetNamedItem("LastGeneratedId");
                   // The root attribute must exist and hold an integer. IDs come from this counter
                   // alone, so a deleted ID is never handed out again; e.g. 41 becomes 42 and 42
                   // is saved back.
                   int genId = Convert.ToInt32(attribNode.Value) + 1;
                   attribNode.InnerText = genId.ToString();
                   // The ID is set on the caller's object before serialising, so the stored
                   // element carries it and the caller sees it too.
                   customer.CustomerID = genId;
                   XmlDocument xmlCu = Serialization.FillXmlDocFromObject(customer);
                   // ImportNode is needed because the serialized node belongs to another document,
                   // and AppendChild rejects a node from another document.
                   custXmlFile.DocumentElement.AppendChild(custXmlFile.ImportNode(xmlCu.DocumentElement, true));
                   custXmlFile.Save(XmlDaoFactory.PathToCustomersFile);
                   return genId;
               }
           }

       #endregion


       #region Delete
           /// <summary>
           /// Deletes a customer and all his orders. Returns if success.
           /// </summary>
           /// <param name="customerID">The customerID of the Customer to be deleted.</param>
           /// <returns>parameter to show whether the operation was executed.</returns>
           public bool DeleteCustomer(int customerID)
           {
               lock (thisLock)
               {
                   // Runs before the customer lookup, so orders for this ID are removed even when
                   // no customer matches. Its false result for "no orders" is ignored. The nested
                   // lock on the same object is re-entrant.
                   DeleteOrders(customerID); // we first delete all orders made by that customer.

                   XmlDocument custXmlFile = new XmlDocument();
                   custXmlFile.Load(XmlDaoFactory.PathToCustomersFile);
                   // The XPath compares the child CustomerID element numerically with the given
                   // ID.
                   XmlNode node = custXmlFile.DocumentElement.SelectSingleNode("Customer[CustomerID = " + customerID + "]");
                   if (node != null)
                   {
                       node.ParentNode.RemoveChild(node);
                       custXmlFile.Save(XmlDaoFactory.PathToCustomersFile);
                       return true;
                   }
                   return false;
               }
           }

           public bool DeleteOrders(int customerID)
           {
               lock (thisLock)
               {
                   XmlDocument orderXmlFile = new XmlDocument();
                   orderXmlFile.Load(XmlDaoFactory.PathToOrdersFile);
                   XmlNodeList orders = orderXmlFile.DocumentElement.SelectNodes("Order[CustomerID=" + customerID + "]");
                   // With no matching orders the file is left unsaved and false is returned.
                   if (orders.Count == 0) 
                       return false;
                   for (int i = 0; i < orders.Count; i++)
                   {
                       orders[i].ParentNode.RemoveChild(orders[i]);
                   }
                   orderXmlFile.Save(XmlDaoFactory.PathToOrdersFile);
                   return true;
               }
           }


       #endregion


       #region Update

           /// <summary>
           /// Updates a Customer in a database table. A warning - we need to serialize our customer object in case
           /// there are elements that are null. This can happen if the date is missing when we revieve it from xml,
           /// thus we store it and deserialize it later.
           /// </summary>
           /// <param name="customer">The customer to be updated.</param>
           public bool UpdateCustomer(Customer customer)
           {
               lock (thisLock)
               {
                   XmlDocument custXmlFile = new XmlDocument();
                   custXmlFile.Load(XmlDaoFactory.PathToCustomersFile);
                   XmlNode node = custXmlFile.DocumentElement.SelectSingleNode("Customer[CustomerID = " + customer.CustomerID + "]");
                   if (node != null)
                   {
                       // Update is remove-then-append, so the edited customer moves to the end of
                       // the file and GetCustomers returns it last.
                       node.ParentNode.RemoveChild(node);
                       XmlDocument xmlC = Serialization.FillXmlDocFromObject(customer);
                       custXmlFile.DocumentElement.AppendChild(custXmlFile.ImportNode(xmlC.DocumentElement, true));
                       custXmlFile.Save(XmlDaoFactory.PathToCustomersFile);
                       return true;
                   }
                   return false;
               }
           }


       #endregion


       #region GetCustomers

           /// <summary>
           /// Queries the DB for all the Customers' fields.
           /// </summary>
           /// <returns>A List of Customers</returns>
           public List<Customer> GetCustomers()
           {
               XmlDocument custXmlFile = new XmlDocument();
               lock (thisLock)
                   custXmlFile.Load(XmlDaoFactory.PathToCustomersFile);
               // Only direct children of the root named Customer are read. An empty file root
               // gives an empty list.
               XmlNodeList customers = custXmlFile.DocumentElement.SelectNodes("Customer");
               List<Customer> custCollection = new List<Customer>();

               for (int i = 0; i < customers.Count; i++)
               {
                   XmlDocument cst = new XmlDocument();
                   // Each element is copied into its own document because the deserializer reads a
                   // whole document rooted at Customer.
                   cst.LoadXml(customers[i].OuterXml);
                   Customer cus = Serialization.FillObjectFromXMLDoc<Customer>(cst);
                   custCollection.Add(cus);
               }
               return custCollection;
               
           }

       #endregion
   }
}
