using System;
using System.Xml;
using System.Configuration;

namespace TorneVex.SimpleCms
{
	// **************************************************
    // Singleton Class that holds settings for the CMS
    // **************************************************
    public class CmsSettings
    {
        // member variables
        static CmsSettings _instance;
        /// <summary>
        /// Static, so the instance ConnectionString and StaticConnectionString read and write the
        /// same field.
        /// </summary>
        private static string _connectionString;
        private string _connectionStringName;
        private string _masterPage;
        private string _adminPage;
        private string _editPage;
        private string _defaultFileExtension;
        private string _theme;

        // constructor for singleton
        private CmsSettings()
        {
        }

        /// <summary>
        /// Required attributes are checked in this order: connectionStringName, masterPage,
        /// adminPage, editPage, defaultFileExtension, then the named connection string. The first
        /// one missing throws. An empty attribute value passes, and only theme is optional.
        /// </summary>
        private CmsSettings(XmlNode section)
        {
            // The leading slash makes the XPath absolute, so it is matched from the root of the
            // section's owner document, not below section.
            XmlNode settings = section.SelectSingleNode("/" + Resources.ConfigSection);
            if (settings != null)
            {
                if (settings.Attributes["connectionStringName"] != null)
                {
                    this.ConnectionStringName = settings.Attributes["connectionStringName"].InnerText;                       
                }
                else
                {
                    throw new CmsConfigException(new Exception(), ExceptionType.ConnectionStringName);
                }
                
                if (settings.Attributes["masterPage"] != null)
                {
                    this.MasterPage = settings.Attributes["masterPage"].InnerText;
                }
                else
                {
                    throw new CmsConfigException(new Exception(), ExceptionType.ConfigMasterPage);
                }

                if (settings.Attributes["adminPage"] != null)
                {
                    this.AdminPage = settings.Attributes["adminPage"].InnerText;
                }
                else
                {
                    throw new CmsConfigException(new Exception(), ExceptionType.AdminPage);
                }
                
                if (settings.Attributes["editPage"] != null)
                {
                    this.EditPage = settings.Attributes["editPage"].InnerText;
                }
                else
                {
                    throw new CmsConfigException(new Exception(), ExceptionType.EditPage);
                }
                
                if (settings.Attributes["defaultFileExtension"] != null)
                {
                    this.DefaultFileExtension = settings.Attributes["defaultFileExtension"].InnerText;
                }
                else
                {
                    throw new CmsConfigException(new Exception("Default File Extension not specified in Cms Configuration"), ExceptionType.Base);
                }

                // connection string comes from the connection strings section, get the specified names
                // and retrieve the connection string for this connection.
                if (ConfigurationManager.ConnectionStrings[this.ConnectionStringName] != null)
                {
                    // The name is looked up in the connectionStrings section; an unknown name
                    // throws below.
                    this.ConnectionString = ConfigurationManager.ConnectionStrings[this.ConnectionStringName].ConnectionString;
                }
                else
                {
                    throw new CmsConfigException(new Exception(), ExceptionType.ConnectionString);
                }

                // optional Theme parameter in configuration
                if (settings.Attributes["theme"] != null)
                {
                    this.Theme = settings.Attributes["theme"].InnerText;
                }
                else
                {
                    // default to blank, or no theme
                    this.Theme = string.Empty;
                }
            }
            else
            {
                throw new CmsConfigException(new Exception("CMS Config Section Not Specified."), ExceptionType.Base);
            }
        }

        ////// Properties to hold configuration settings until read //////

        /// <summary>
        /// Get the singleton instance of this class
        /// </summary>
        /// <param name="section">The XmlNode passed from the config section handler object when creating this custom config
        /// section in web.config</param>
        /// <returns>The singleton object of this class</returns>
        public static CmsSettings getSettings(XmlNode section)
        {
            // The first section passed is the one used; later calls ignore their argument. If the
            // constructor throws, _instance stays null and the next call tries again.
            if (_instance == null)
            {
                _instance = new CmsSettings(section);
            }
            return _instance;
        }

        /// <summary>
        /// Connection string assigned in web.config configuration file for the Simple CMS
        /// </summary>
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// For callers without an instance; null until getSettings has succeeded.
        /// </summary>
        public static string StaticConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }

        /// <summary>
        /// Connection string name
        /// </summary>
        public string ConnectionStringName
        {
            get { return _connectionStringName; }
            set { _connectionStringName = value; }
        }

        /// <summary>
        /// Get the master page path specified in the config file.
        /// This master page will be applied to all CMS driven pages.
        /// </summary>
        public string MasterPage
        {
            get { return _masterPage; }
            set { _masterPage = value; }
        }

        /// <summary>
        /// Get the admin page url specified in the config file. This is used
        /// to call the admin page from various locations and set correct paths.
        /// </summary>
        public string AdminPage
        {
            get { return _adminPage; }
            set { _adminPage = value; }
        }

        /// <summary>
        /// Get the edit page url specified in the config file. This is used
        /// to call the edit page from various locations and set correct paths.
        /// </summary>
        public string EditPage
        {
            get { return _editPage; }
            set { _editPage = value; }
        }

        /// <summary>
        /// Get the default file extension for pages CmsPages, for example ".aspx"
        /// </summary>
        public string DefaultFileExtension
        {
            get { return _defaultFileExtension; }
            set { _defaultFileExtension = value; }
        }

        /// <summary>
        /// Get the Theme if any is specified in the config file.
        /// </summary>
        public string Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }
    }
}
