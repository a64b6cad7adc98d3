/*
 * Holds per-application settings (cookie keys, domain, backup path, frame and referrer header
 * values, command log level, reverse proxy path) and moves them to and from XML through
 * IXmlSerializable. WriteXml emits each value as a child element preceded by a localized comment.
 * ReadXml walks the same element's children and assigns each text value to the property whose name
 * matches the element. Values absent from the XML keep what the constructor set.
 */
using CommonUtilities;
using System;
using System.Xml.Serialization;
using Forguncy.Properties;
using System.Xml;
using System.Xml.Schema;

namespace CommonUtilities.Configuration
{
    public class AppConfiguration : IXmlSerializable
    {
        /// <summary>
        /// Private setter: only ReadXml sets it, and the constructors leave it null.
        /// </summary>
        public string ReverseProxyPath { get; private set; }
        /// <summary>
        /// Chains to the named constructor with a null name, so AppName stays null until set or
        /// read by ReadXml.
        /// </summary>
        public AppConfiguration()
            : this(null)
        {
        }

        /// <summary>
        /// Sets the string settings to empty rather than null; ReverseProxyPath and
        /// ServerCommandLogLevel are not touched here.
        /// </summary>
        public AppConfiguration(string appName)
        {
            this.AppName = appName;
            this.CookieKey = string.Empty;
            this.CookieSecurityKey = string.Empty;
            this.DomainName = string.Empty;
            this.AutoBackUpPath = string.Empty;
            this.XFrameOptions = string.Empty;
            this.AllowUrlReferrer = string.Empty;
        }

        /// <summary>
        /// 配置xml文件中appName指定的application的名字
        /// </summary>
        public string AppName { get; set; }
        public string CookieKey { get; set; }

        /// <summary>
        /// cookie的可选加密Key
        /// </summary>
        public string CookieSecurityKey { get; set; }

        /// <summary>
        /// 服务器和客户端所在的域名
        /// </summary>
        public string DomainName
        {
            get;
            set;
        }

        /// <summary>
        /// 自动备份路径
        /// </summary>
        public string AutoBackUpPath { get; set; }

        public string XFrameOptions { get; set; }
		
        public string AllowUrlReferrer { get; set; }

        /// <summary>
        /// Defaults to 1 and keeps that value when the XML omits the element or holds text
        /// int.Parse rejects.
        /// </summary>
        public int ServerCommandLogLevel { get; set; } = 1;

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // The attribute is read before the loop moves on, so the reader must be positioned on
            // the start element when this is called.
            AppName = reader.GetAttribute("AppName");
            string tagName = reader.Name;
            string currentElement = tagName;
            // Tracks the latest start element's local name and applies the next text node to it,
            // stopping at the end tag named like the starting element. An empty element such as
            // <CookieKey></CookieKey> yields no text node, so that property keeps its previous
            // value.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currentElement = reader.LocalName;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    if (currentElement == null)
                    {
                        continue;
                    }
                    switch (currentElement)
                    {
                        case "CookieKey":
                            CookieKey = reader.Value;
                            break;
                        case "CookieSecurityKey":
                            CookieSecurityKey = reader.Value;
                            break;
                        case "DomainName":
                            DomainName = reader.Value;
                            break;
                        case "AutoBackUpPath":
                            AutoBackUpPath = reader.Value;
                            break;
                        case "XFrameOptions":
                            XFrameOptions = reader.Value;
                            break;
                        case "AllowUrlReferrer":
                            AllowUrlReferrer = reader.Value;
                            break;
                        case "ServerCommandLogLevel":
                            // A parse failure is logged through TraceHelper and swallowed, so text
                            // like "abc" leaves the level at its previous value, 1 by default.
                            try
                            {
                                ServerCommandLogLevel = int.Parse(reader.Value);
                            }
                            catch (Exception ex)
                            {
                                TraceHelper.TraceException(ex);
                            }
                            break;
                        case "ReverseProxyPath":
                            ReverseProxyPath = reader.Value;
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.LocalName == tagName)
                    {
                        break;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // The attribute goes first because XmlWriter only accepts attributes before any child
            // content of the start tag the caller opened.
            writer.WriteAttributeString("AppName", AppName);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_CookieKey);
            writer.WriteElement("CookieKey", CookieKey);
            writer.WriteElement("CookieSecurityKey", CookieSecurityKey);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_AppConfiguration_DomainName);
            writer.WriteElement("DomainName", DomainName);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_AppConfiguration_AutoBackupPath);
            writer.WriteElement("AutoBackUpPath", AutoBackUpPath);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_XFrameOptions);
            writer.WriteElement("XFrameOptions", XFrameOptions);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_AllowUrlReferrer);
            writer.WriteElement("AllowUrlReferrer", AllowUrlReferrer);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_ServerCommandLogLevel);
            writer.WriteElement("ServerCommandLogLevel", ServerCommandLogLevel.ToString());
            writer.WriteComment(Resources.GlobalConfiguration_Comments_ReverseProxyPath);
            // Null or empty values become empty elements, which ReadXml reads back as leaving the
            // property unchanged.
            writer.WriteElement("ReverseProxyPath", ReverseProxyPath);
        }

    }
}
