using System.Xml;

namespace TorriRix.DaoTraining.DataAccessLayer.XmlRepository
{
    public class XmlDaoFactory: DaoFactory
    {
        /// <summary>
        /// Taken by every XML DAO while it loads or saves the files: each request gets DAOs of its
        /// own, so a lock per instance would let two requests use the same file at once.
        /// </summary>
        internal static readonly object FilesLock = new object();

        public static string PathToCustomersFile
        {
            get
            {
                // HttpContext.Current is null outside a request, so this path resolves only while
                // a request is running.
                string path = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/XmlRepository/Customers.xml");

                // First use creates an empty store with LastGeneratedId 0; Save fails if the
                // App_Data/XmlRepository folder does not exist.
                if (!System.IO.File.Exists(path))
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml("<Customers LastGeneratedId=\"0\" />");
                    document.Save(path);
                }

                return path;
            }
        }

        public static string PathToOrdersFile
        {
            get
            {
                string path = System.Web.HttpContext.Current.Server.MapPath("~/App_Data/XmlRepository/Orders.xml");

                if (!System.IO.File.Exists(path))
                {
                    XmlDocument document = new XmlDocument();
                    document.LoadXml("<Orders LastGeneratedId=\"0\" />");
                    document.Save(path);
                }

                return path;
            }
        }

        /// <summary>
        /// A new DAO on every call; shared file access is coordinated through FilesLock.
        /// </summary>
        public override CustomerDao GetCustomerDao()
        {
            return new XmlCustomerDao();
        }

        public override OrderDao GetOrderDao()
        {
            return new XmlOrderDao();
        }
    }
}
