/*
 * Holds the application-wide settings and maps them to and from XML by hand through
 * IXmlSerializable. ReadXml walks the reader until the closing tag of the element it started on.
 * It remembers the last element name so the next text node can be assigned to the matching
 * property, and hands AppConfiguration and UserService subtrees to their own ReadXml. WriteXml
 * emits each setting as an element preceded by a localized comment, so the written file explains
 * itself. GetCustomClone copies the settings into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace CommonUtilities.Configuration
{
    public class GlobalConfiguration : IXmlSerializable
    {
        public string AppRootPath { get; set; }
        public string UploadRootPath { get; set; }
        public string CookieKey { get; set; }
        public string CookieSecurityKey { get; set; }

        public string DataOperationLogPath { get; set; }
        /// <summary>
        /// Computed from GlobalConfigurationManager on each read; it has no setter and neither
        /// ReadXml nor WriteXml touches it, so it never appears in the XML.
        /// </summary>
        public string DefaultDataOperationLogPath => GlobalConfigurationManager.DefaultDataOperationLogPath;
        public string DefaultApp { get; set; }
        public int AutoDisconnectTimeout { get; set; }

        public string XFrameOptions { get; set; }
        public string AllowUrlReferrer { get; set; }

        public List<AppConfiguration> Apps { get; set; }
        public UserServiceConfiguration UserService { get; set; }
        /// <summary>
        /// DataOperationLogPath and DefaultApp stay null and AutoDisconnectTimeout stays 0 here;
        /// the other strings start empty, so XML that omits their elements leaves them empty rather
        /// than null.
        /// </summary>
        public GlobalConfiguration()
        {
            AppRootPath = string.Empty;
            UploadRootPath = string.Empty;
            CookieKey = string.Empty;
            CookieSecurityKey = string.Empty;
            XFrameOptions = String.Empty;
            AllowUrlReferrer = String.Empty;
            Apps = new List<AppConfiguration>();
            UserService = new UserServiceConfiguration();
        }

        /// <summary>
        /// Returning null is the usual answer for IXmlSerializable; the XML shape is defined only
        /// by ReadXml and WriteXml.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The reader is expected to sit on this object's own start element; its name marks
            // where reading stops.
            string parentNode = reader.LocalName;

            // Holds the name of the last simple element seen, so the text node that follows it can
            // be routed to the right property.
            string currentNode = parentNode;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case nameof(Apps):
                            // Meeting the Apps element discards any list already loaded, so items
                            // read afterwards replace earlier ones rather than extend them.
                            Apps = new List<AppConfiguration>();
                            break;
                        case nameof(AppConfiguration):
                            var configuration = new AppConfiguration();
                            // Each AppConfiguration element is parsed by its own ReadXml and
                            // appended in document order.
                            configuration.ReadXml(reader);
                            Apps?.Add(configuration);
                            break;
                        case nameof(UserService):
                            UserService = new UserServiceConfiguration();
                            UserService.ReadXml(reader);
                            break;
                        default:
                            // Any other element name becomes the target for the next text node;
                            // text under a name that matches no case below is dropped.
                            currentNode = reader.LocalName;
                            break;
                    }
                }
                else
                {
                    // An empty element such as <CookieKey/> produces no text node, so its property
                    // keeps its previous value.
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        switch (currentNode)
                        {
                            case nameof(AppRootPath):
                                AppRootPath = reader.Value;
                                break;
                            case nameof(UploadRootPath):
                                UploadRootPath = reader.Value;
                                break;
                            case nameof(CookieKey):
                                CookieKey = reader.Value;
                                break;
                            case nameof(CookieSecurityKey):
                                CookieSecurityKey = reader.Value;
                                break;
                            case nameof(DataOperationLogPath):
                                DataOperationLogPath = reader.Value;
                                break;
                            case nameof(DefaultApp):
                                DefaultApp = reader.Value;
                                break;
                            case nameof(AutoDisconnectTimeout):
                                // Text that is not an integer, e.g. "abc" or a number beyond int
                                // range, makes int.Parse throw; the exception is caught and the
                                // previous value, 0 by default, stays.
                                try
                                {
                                    AutoDisconnectTimeout = int.Parse(reader.Value);
                                }
                                catch (Exception)
                                {
                                }
                                break;
                            case nameof(XFrameOptions):
                                XFrameOptions = reader.Value;
                                break;
                            case nameof(AllowUrlReferrer):
                                AllowUrlReferrer = reader.Value;
                                break;
                        }

                    }
                    else if (reader.NodeType == XmlNodeType.EndElement
                        && reader.LocalName == parentNode)
                    {
                        // Reaching the closing tag of the starting element ends the loop, leaving
                        // the reader on that end tag for the caller.
                        break;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Picks the Unix or the other resource text for the AppRootPath comment according to
            // the running OS.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_LinuxAppRootPath);
            }
            else
            {
                writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_AppRootPath);
            }

            writer.WriteElement(nameof(AppRootPath), AppRootPath);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_UploadRootPath1);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_UploadRootPath2);
            writer.WriteElement(nameof(UploadRootPath), UploadRootPath);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_CookieKey);
            writer.WriteElement(nameof(CookieKey), CookieKey);
            writer.WriteElement(nameof(CookieSecurityKey), CookieSecurityKey);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_DataOperationLogPath);
            writer.WriteElement(nameof(DataOperationLogPath), DataOperationLogPath);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_DefaultApp);
            writer.WriteElement(nameof(DefaultApp), DefaultApp);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_AutoDisconnectTimeout);
            writer.WriteElement(nameof(AutoDisconnectTimeout), AutoDisconnectTimeout.ToString());
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_XFrameOptions);
            writer.WriteElement(nameof(XFrameOptions), XFrameOptions);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_AllowUrlReferrer);
            writer.WriteElement(nameof(AllowUrlReferrer), AllowUrlReferrer);
            writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_Apps);
            // Apps is written as a container whose children are named AppConfiguration, the same
            // names ReadXml switches on.
            writer.WriteStartElement(nameof(Apps));
            if (Apps != null && Apps.Count > 0)
            {
                foreach (var item in Apps)
                {
                    writer.WriteElement(nameof(AppConfiguration), item);
                }
            }
            else
            {
                // With no apps, an example entry is written after a comment; reading that file
                // back yields one AppConfiguration built from the example element rather than an
                // empty list.
                writer.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_AppConfiguration_Example);
                writer.WriteElement(nameof(AppConfiguration), new AppConfiguration("application_name"));
            }

            writer.WriteEndElement();
            writer.WriteElement(nameof(UserService), UserService);
        }

        /// <summary>
        /// Apps becomes a new list holding the same AppConfiguration objects, while UserService is
        /// copied through its own GetCustomClone.
        /// </summary>
        public object GetCustomClone()
        {
            return new GlobalConfiguration
            {
                AppRootPath = this.AppRootPath,
                AutoDisconnectTimeout = this.AutoDisconnectTimeout,
                Apps = this.Apps?.ToList(),
                DefaultApp = this.DefaultApp,
                CookieKey = this.CookieKey,
                CookieSecurityKey = this.CookieSecurityKey,
                DataOperationLogPath = this.DataOperationLogPath,
                UploadRootPath = this.UploadRootPath,
                AllowUrlReferrer = this.AllowUrlReferrer,
                XFrameOptions = this.XFrameOptions,
                UserService = UserService.GetCustomClone() as UserServiceConfiguration
            };
        }
    }
}
