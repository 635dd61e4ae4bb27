/*
 * Picks the concrete data-access backend at run time. GetDaoFactory reads a type name from the
 * DaoFactory app setting, resolves it, checks that it derives from DaoFactory and instantiates it;
 * callers then get customer and order DAOs from that instance.
 */
using System;
using System.Configuration;
using TorriRix.DaoTraining.DataAccessLayer.MSSql;

namespace TorriRix.DaoTraining.DataAccessLayer
{
    public abstract class DaoFactory
    {
       public abstract CustomerDao GetCustomerDao();
       public abstract OrderDao GetOrderDao();

      public static DaoFactory GetDaoFactory()
      {

        string daoFactoryType = ConfigurationManager.AppSettings["DaoFactory"];

        if (string.IsNullOrEmpty(daoFactoryType))
          throw new NullReferenceException("DaoFactory type configuration is missing from your web.config.");

        Type dbType = Type.GetType(daoFactoryType);

        if (dbType == null)
          throw new NullReferenceException("DaoFactory type can not be found.");


        Type parentType = Type.GetType("TorriRix.DaoTraining.DataAccessLayer.DaoFactory");

        if (!parentType.IsAssignableFrom(dbType))
          throw new ArgumentException("DaoFactory type does not inherits from TorriRix.DaoTraining.DataAccessLayer.DaoFactory.");


        // Each call builds a new factory, which needs a public parameterless constructor.
        return (DaoFactory)Activator.CreateInstance(dbType);
      }

    }

}
