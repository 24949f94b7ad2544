/*
 * Exposes a shared log4net logger and reads or rewrites the logging level held in
 * HDTApplication.exe.config in the current working directory. EnabledState maps the level text to
 * a LogState, and Enable writes a LogState name back into every level element. Both load the file
 * through GetXmlDocument, which turns any load failure into null.
 */
using System;
using log4net;
using System.Xml;
using System.Reflection;

namespace LANLETRA.HDT.Functions
{
    public class Logger
    {
        /// <summary>
        /// Names the logger after the declaring type, found once through reflection when the class
        /// is first used.
        /// </summary>
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(
            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


        public static LogState EnabledState
        {
            get
            {
                string enableLog = "";
                // Resolved against Environment.CurrentDirectory, not the executable's folder, so a
                // different working directory finds a different file or none.
                string path = System.Environment.CurrentDirectory + "\\HDTApplication.exe.config";
                XmlDocument xmlDocument = GetXmlDocument(path);
                if (xmlDocument == null)
                {
                    return LogState.OFF;
                }
                XmlNodeList elements = xmlDocument.GetElementsByTagName("level");
                // With several level elements the last one read wins; with none, enableLog stays
                // empty and falls through to the WARN default.
                foreach (XmlNode node in elements)
                {
                    enableLog = node.Attributes["value"].Value;
                }
                if (enableLog == "OFF")
                {
                    return LogState.OFF;
                }
                else if (enableLog == "FATAL")
                {
                    return LogState.FATAL;
                }
                else if (enableLog == "ERROR")
                {
                    return LogState.ERROR;
                }
                else if (enableLog == "WARN")
                {
                    return LogState.WARN;
                }
                else if (enableLog == "INFO")
                {
                    return LogState.INFO;
                }
                else if (enableLog == "DEBUG")
                {
                    return LogState.DEBUG;
                }
                else if (enableLog == "ALL")
                {
                    return LogState.ALL;
                }
                // Any other text, including the empty case or "Warn" (comparisons are
                // case-sensitive), is overwritten in the file with WARN before returning.
                Enable(LogState.WARN);
                return LogState.WARN;
            }
        }
        public static bool Enable(LogState state)
        {
            string path = System.Environment.CurrentDirectory + "\\HDTApplication.exe.config";
            XmlDocument xmlDocument = GetXmlDocument(path);
            if (xmlDocument == null)
            {
                return false;
            }
            XmlNodeList elements = xmlDocument.GetElementsByTagName("level");
            foreach (XmlNode node in elements)
            {
                // state.ToString() yields the enum member name, the same upper-case text
                // EnabledState compares against.
                node.Attributes["value"].Value = state.ToString();
            }
            xmlDocument.Save(path);
            return true;
        }
        private static XmlDocument GetXmlDocument(string path)
        {
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // With a null resolver, Load does not fetch external DTDs or entities referenced
                // by the file.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(path);
                return xmlDocument;
            }
            catch 
            {
                return null;
            }
        }
    }
}
