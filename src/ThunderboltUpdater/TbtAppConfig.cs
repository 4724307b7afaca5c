/*
 * Reads update settings from config/app.config, an XML file whose root holds host, dock and
 * engineering elements, each with an enable attribute, a version attribute and a title child
 * element. The single shared instance loads the file once on first use, and the three getters read
 * from that parsed document.
 */
using System;
using System.Xml;
namespace ThunderboltUpdater
{
    public class TbtAppConfig
    {
        private XmlDocument m_document = new XmlDocument();

        static TbtAppConfig sm_instance = null;
        /// <summary>
        /// Creates the instance on first access. If the constructor throws, the field stays null,
        /// so the next access tries the load again.
        /// </summary>
        public static TbtAppConfig Instance
        {
            get
            {
                if ( sm_instance == null)
                {
                    sm_instance = new TbtAppConfig();
                }
                return sm_instance;
            }
        }

        public TbtAppConfig ()
        {
            // With no resolver, external DTDs and entities are not fetched while loading. The
            // relative path is resolved against the current directory.
            m_document.XmlResolver = null;
            m_document.Load("config/app.config");
        }

        /// <summary>
        /// Sets enable from the host element. Version and title are written only when enable is
        /// true; otherwise the caller's values stay as they were.
        /// </summary>
        public void GetHostConfig(ref string version, ref bool enable, ref string title)
        {
            // A missing host element leaves node null and makes the next GetAttribute call throw.
            XmlNode node = m_document.DocumentElement.SelectSingleNode("host");
            XmlElement element = (XmlElement)node;

            // Convert.ToBoolean accepts "true" or "false" in any case and throws FormatException
            // for anything else, including the empty string returned for a missing attribute.
            enable = Convert.ToBoolean(element.GetAttribute("enable"));
            if (enable)
            {
                version = element.GetAttribute("version");
                title = element["title"].InnerText;
            }
        }
        /// <summary>
        /// Follows the same rules as GetHostConfig, reading from the dock element.
        /// </summary>
        public void GetDockConfig(ref string version, ref bool enable, ref string title)
        {
            XmlNode node = m_document.DocumentElement.SelectSingleNode("dock");
            XmlElement element = (XmlElement)node;

            enable = Convert.ToBoolean(element.GetAttribute("enable"));
            if (enable)
            {
                version = element.GetAttribute("version");
                title = element["title"].InnerText;
            }

        }
        /// <summary>
        /// Follows the same rules as GetHostConfig, reading from the engineering element.
        /// </summary>
        public void GetEngrConfig(ref string version, ref bool enable, ref string title)
        {
            XmlNode node = m_document.DocumentElement.SelectSingleNode("engineering");
            XmlElement element = (XmlElement)node;

            enable = Convert.ToBoolean(element.GetAttribute("enable"));
            if (enable)
            {
                version = element.GetAttribute("version");
                title = element["title"].InnerText;
            }

        }

    }
}
