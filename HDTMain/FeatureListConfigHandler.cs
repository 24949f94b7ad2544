/*
 * Builds a table of the application's available features, keyed by feature name, once per process.
 * The static constructor of HDTFeatures reads the FeatureList configuration section, which
 * SelectionFeatureListConfigSectionHandler parses into SelectionFeatureListConfigMembers records
 * wrapped in a SelectionFeatureListConfigSection. It keeps each record allowed by the connected
 * device type or by the lowest RevKey among the platform's nodes, and stores it as a FeatureInfo.
 * It then adds features described by XML files in a CustomFeatures folder beside the executable.
 * For config-file features, UpdateFeatureNames copies the configured name into a FeatureNames
 * field chosen by the entry's Guid.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Serialization;

using LANLETRA.HDT.Functions;
using LANLETRA.HDT.Functions.JTAG;
using LANLETRA.HDT.Functions.PCB;

namespace LANLETRA.HDT.HDTMain
{
	/// <summary>
	/// Holds the process-wide feature table; all of it is filled in the static constructor, so the
	/// table is complete before any other use of this class.
	/// </summary>
	public class HDTFeatures
	{
        /// <summary>
        /// Maps a feature name (string) to its FeatureInfo; Hashtable.Add rejects a second entry
        /// with the same name, so the first config or XML entry using a name wins and the later one
        /// is logged and dropped.
        /// </summary>
        public static Hashtable featureList;
		
		/// <summary>
		/// Runs once, on the first access to HDTFeatures; config-file entries are loaded before the
		/// CustomFeatures XML files, which matters when both use the same feature name.
		/// </summary>
		static HDTFeatures()
		{
            featureList = new Hashtable();

            FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
            string myVersion = string.Format("{0}",myFileVersionInfo.FileVersion);

            // Finds the smallest RevKey across all nodes, starting from node 0; e.g. nodes with
            // keys 4, 2, 6 give 2. Features are then enabled only if their revision range covers
            // this lowest value, so every node must support them.
            Platform platform = Platform.Current;
            Node node0 = platform[0];
            int lowestRevKey = node0.RevKey;
            foreach (Node node in platform.NodeList) 
            { 
                if (node.RevKey < lowestRevKey)
                {
                    lowestRevKey = node.RevKey;
                }
            }

            // Covers section loading and the folder scan; if this outer block fails, for example
            // because the section came back null, the XML scan below is skipped as well.
            try
            {
                NameValueCollection myAppSettings = ConfigurationSettings.AppSettings;
                object myListSectionObject = ConfigurationSettings.GetConfig("FeatureList");
                // The cast expects the object produced for the "FeatureList" section, which
                // SelectionFeatureListConfigSectionHandler.Create returns as a
                // SelectionFeatureListConfigSection, or null after a parse error.
                SelectionFeatureListConfigSection myListSection = (SelectionFeatureListConfigSection)System.Configuration.ConfigurationSettings.GetConfig("FeatureList");
                for (int i = 0; i < myListSection.featuresAL.Count; i++)
                {
                    // Each entry has its own try, so a failed assembly load or a duplicate feature
                    // name only skips that entry and the loop continues.
                    try
                    {
                    SelectionFeatureListConfigMembers m = (SelectionFeatureListConfigMembers)myListSection.featuresAL[i];
                    // Loads the assembly by display name before the filters below run, so an entry
                    // that would be filtered out still fails and logs if its assembly cannot be
                    // found.
                    Assembly myAssembly = Assembly.Load(m.Assembly);

                    // Entries from this assembly ignore the revision range and depend only on the
                    // JTAG device type reported by JTagLib.
                    if (m.Assembly == "SherlockFeatures")
                    {
                        if (JTagLib.Current.GetDeviceType() == DEVTYPE.SHERLOCK_USB_1 ||
                            JTagLib.Current.GetDeviceType() == DEVTYPE.SHERLOCK_USB_2)
                        {
                            // Assembly.GetType returns null when the named type is not in the
                            // assembly, so a misspelled Form or Controller name still adds an
                            // entry, with a null type.
                            featureList.Add(m.FeatureName, new FeatureInfo(m.GroupName, myAssembly.GetType(m.FormName), myAssembly.GetType(m.ControllerName), m.ImageIndex, m.Selector, m.Guid));
                            UpdateFeatureNames(m.Guid, m.FeatureName);
                        }
                    }
                    else if (lowestRevKey >= m.LowKeyRevision && lowestRevKey <= m.HighKeyRevision)
                    {
                        // Both range bounds are inclusive: with lowestRevKey 3, an entry with
                        // LowKeyRev 2 and HighKeyRev 5 is added, while HighKeyRev 2 skips it
                        // silently.
                        featureList.Add(m.FeatureName, new FeatureInfo(m.GroupName, myAssembly.GetType(m.FormName), myAssembly.GetType(m.ControllerName), m.ImageIndex, m.Selector, m.Guid));
                            UpdateFeatureNames(m.Guid, m.FeatureName);
                    }
                   }
                   catch (Exception x)
                   {
                       // Only the message is logged; the feature is simply absent from featureList
                       // afterward.
                       Logger.log.Error(x.Message);
                   }
                }

                //Look for xml files
                {
                    // The folder is looked up relative to the executable's directory, not the
                    // current working directory; if it is missing, no custom features are added.
                    DirectoryInfo dirInfo = new DirectoryInfo(Application.StartupPath + "\\CustomFeatures");
                    if (dirInfo != null && dirInfo.Exists)
                    {
                        FileInfo[] Files = dirInfo.GetFiles("*.xml");
                        foreach (FileInfo file in Files)
                        {
                            try
                            {
                                // Each XML file is expected to hold a FeatureRoot whose Data
                                // property carries the same fields as a config-file entry.
                                XmlSerializer mySerializer = new XmlSerializer(typeof(FeatureRoot));
                                FileStream myFileStream = file.OpenRead();

                                XmlReaderSettings readerSettings = new XmlReaderSettings();
                                // DTD processing is prohibited and no resolver is set, so the
                                // reader will not expand DTD entities or fetch external resources
                                // while parsing these files.
                                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                                readerSettings.XmlResolver = null;
                                FeatureRoot fr = mySerializer.Deserialize(XmlReader.Create(myFileStream, readerSettings)) as FeatureRoot;
                                // Custom features are not checked against the RevKey range or the
                                // device type; every file that parses is added.
                                SelectionFeatureListConfigMembers m = fr.Data;
                                string xmlFile = file.DirectoryName + "\\" + file.Name;

                                Assembly myAssembly = Assembly.Load(m.Assembly);
                                // The seven-argument constructor records the source file path in
                                // m_xmlFile. UpdateFeatureNames is not called here, so custom
                                // features never change FeatureNames.
                                featureList.Add(m.FeatureName, new FeatureInfo(m.GroupName, myAssembly.GetType(m.FormName), myAssembly.GetType(m.ControllerName), m.ImageIndex, m.Selector, m.Guid, xmlFile));

                                myFileStream.Close();
                            }
                            catch (Exception x)
                            {
                                Logger.log.Error(x.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Catches failures outside the per-entry handlers, such as a null section or a
                // missing featuresAL list, leaving featureList with whatever was added before the
                // failure.
                Logger.log.Error(x.Message);
            }
        }

        /// <summary>
        /// Maps a feature's Guid to a static FeatureNames field and stores the configured display
        /// name there, so other code can refer to that feature by its configured name. The match is
        /// exact and case-sensitive.
        /// </summary>
        private static void UpdateFeatureNames(string guid, string name)
        {
            switch(guid)
            {
                case "F0B880F5-9784-402c-8EBA-195C7CC4F87A":
                    FeatureNames.DisassemblyForm = name;
                    break;
                case "98AF39AB-FAED-4c0f-B9DD-5AD3274A096E":
                    FeatureNames.PCIRegistersForm = name;
                    break;
                case "3C8E56E6-2DD0-46f7-BBDF-327C8758BCCD":
                    // Cases that only break mark identifiers as known without setting a field;
                    // they exist so these entries do not reach the default case and log an error.
                    break;
                case "AB8A380C-C0CD-4c64-A03C-2878B2DF6C22":
                    break;
                case "679E0587-6C0C-4791-A703-FC6B6E66B47B":
                    break;
                case "5CEFB823-426F-4abf-AF57-F82E391E982D":
                    break;
                case "5870FF0F-B214-4a60-B8E3-AB44BA47D54E":
                    break;
                case "CEFE6610-B95D-41c6-B1FF-01D4DF2EFBA0":
                    break;
                case "F31E7576-9885-498e-B3E4-765FF3E64F3C":
                    break;
                case "295F7754-6A03-4a1d-A2F7-3F31E22D18FA":
                    break;
                case "07DA1C51-14C2-4183-82C3-6886E4D87A00":
                    break;
                case "D011504F-093B-4cde-A9B3-19E7BF91F353":
                    break;
                case "7A091117-7BCB-479d-BBBC-655D8A93144D":
                    break;
                case "340F7560-0017-460f-BEAF-8A362F99EEAF":
                    break;
                case "86488437-B3FF-4469-9D75-CCCCB59C37FE":
                    break;
                case "FA0701C0-2085-458d-9386-11290D00B15C":
                    break;
                case "8A41DC5F-FFA4-4b93-89E3-3E7B4ABD0C3B":
                    break;
                case "C820CB71-9742-4ce6-B276-5DB0544469E5":
                    break;
                case "78FF996B-D1D1-4c44-89F1-FACF4408D055":
                    break;
                case "4A81281A-D796-436d-A666-2AC2071CC4E3":
                    break;
                case "7E9C0281-598C-4a2a-982C-1160E2662083":
                    break;
                case "A9FCEBF0-E047-4322-80EA-46600E24EE2A":
                    break;
                case "B1164FF8-E888-4249-9500-724D54E82327":
                    break;
                case "1D0CD3EF-3AA6-44c6-ABF7-569204672549":
                    break;
                case "58FC9E0C-4914-4d9b-B16B-605CDBB19B81":
                    break;
                case "8CAF8723-8FD8-4d57-B1DA-6841AD021715":
                    break;
                case "D27721D8-FA9C-4010-9713-931D03680EC9":
                    break;
                case "FC208632-8046-4c8c-B5B3-18755CE32FC5":
                    break;
                case "3DD0C299-11B2-4615-A3B9-A23C5E8026F9":
                    break;
                case "38E6030D-FFC6-4337-AFB7-F31617D6D75A":
                    break;
                case "4ABE0940-EDA9-4bc0-BDF2-66BC0D73AC5E":
                    break;
                case "0058C456-D657-4f80-9D06-639E0BE9AA00":
                    break;
                case "9884F893-F6D7-429c-9D5F-4F7C7FDB7AB3":
                    break;
                case "BF503F45-20DD-455d-9041-A261E3C62882":
                    break;
                case "D2B48CEA-5E69-422b-AA6C-E262A7268B50":
                    break;
                case "BAE5DF18-3058-4231-81F2-EDA0E3D9D934":
                    break;
                case "B9C2886A-CAA5-426e-A1C8-F7F1772A22DF":
                    break;
                case "74CE10E9-33EF-42cd-A828-5DD73888444F":
                    break;
                case "CEF149FF-238D-4afb-9CAB-51E52CA4AEE5":
                    break;
                case "68C9AAA2-3BF1-42b4-97CF-0C33C34079FD":
                    FeatureNames.HTTDefinitionForm = name;
                    break;
                case "90CADAC7-1E5C-41cf-A7E9-E6AB9EDF7AD1":
                    break;
                case "1C4C08F9-C2DA-4e35-833A-451E4E4F43EB":
                    FeatureNames.PCIDeviceSearchForm = name;
                    break;
                case "A72C4091-1A96-476b-8224-EC2259B47E5D":
                    FeatureNames.BreakpointsForm = name;
                    break;
                case "AC0F5E32-94C4-44a6-93F2-89E3385DBCAA":
                    FeatureNames.SingleMSR = name;
                    break;
                case "C3DC5065-8F4B-4ddf-8F06-5DEB382872C3":
                    FeatureNames.MemoryDumpForm = name;
                    break;
                case "B3AB5E29-DBD9-4258-9945-801C20D2CD02":
                    FeatureNames.BTHBControlForm = name;
                    break;
                case "336768CC-A30A-40d0-B87F-002FE108BD8B":
                    FeatureNames.EventTriggerForm = name;
                    break;
                case "EED4E5A5-97AC-4a22-962D-3F7A757F467F":
                    FeatureNames.SaveTextReportsForm = name;
                    break;
                case "D47C8988-D409-4078-B89D-C303F5AB6EC7":
                    FeatureNames.ScriptConsoleForm = name;
                    break;
                case "F5C3AC8A-8ADF-4a7b-80D7-161ECD7EE80B":
                    FeatureNames.CPURegistersForm = name;
                    break;
                case "39CA30CD-2C41-425c-A41B-9863300D1D21":
                    FeatureNames.PerfRegistersForm = name;
                    break;
                case "FD7E9096-611F-436e-B088-A45404B9401D":
                    FeatureNames.SSERegistersForm = name;
                    break;
                case "AF7DCAF3-DB20-4c8b-887A-E133D10058B0":
                    FeatureNames.MSRRegistersForm = name;
                    break;
                case "70255443-7EC3-432d-BE89-1C8560E9A461":
                    FeatureNames.SegmentRegistersForm = name;
                    break;
                case "82D5FF71-685B-45ae-A0DD-2A8272997B36":
                    FeatureNames.LastBranchRegistersForm = name;
                    break;
                case "BA8C556E-0D07-432a-A968-71D608F95A6D":
                    FeatureNames.TRSMMRegistersForm = name;
                    break;
                case "49ABCEEB-DF07-4cfe-9E87-77949E5044CE":
                    FeatureNames.SVMRegistersForm = name;
                    break;
                case "CF73A70E-09ED-411b-AD83-6FD5BCDC6AAE":
                    FeatureNames.MTRRRegistersForm = name;
                    break;
                case "85F7CFA1-488C-4c52-8A85-602DCCFC4971":
                    FeatureNames.DebugRegistersForm = name;
                    break;
                case "D6B0F482-CB5F-44e7-B8F5-3FD866492FCE":
                    FeatureNames.MCARegistersForm = name;
                    break;
                case "AC63EA7D-75C0-49e1-B5E8-38305A426CBE":
                    FeatureNames.EmemRegistersForm = name;
                    break;
                case "F69DB08E-5E71-49b4-8078-CAE05AAED660":
                    FeatureNames.FPURegistersForm = name;
                    break;
                case "81BF557E-F7FB-4a32-884F-CBBBF6F7D028":
                    FeatureNames.LocalAPICRegistersForm = name;
                    break;
                case "0E824AEE-A0EE-4130-940B-24AFCCCA8616":
                    FeatureNames.IOAPICRegistersForm = name;
                    break;
                case "7336AB07-F66D-4ec2-AC08-534BF6EE8706":
                    break;
                case "3A2BB05F-A116-4f57-A368-A095B6714557":
                    FeatureNames.PCIConfigSpaceForm = name;
                    break;
                case "BCB583A4-AF83-4f95-9BA7-6DD7876393C7":
                    break;
                case "52D3BF4C-7164-4d01-958C-21EFAA5A575C":
                    break;
                case "B2ECE1FF-C43B-495d-AABA-B18FD11638D8":
                    break;
                case "E4905C4A-6378-4a47-AB73-FFE995564F8E":
                    FeatureNames.TargetMemorySearchForm = name;
                    break;
                case "E4905C4A-6378-4a47-AB73-FFE995564F8F":
                    break;
                case "2D0388A3-5796-4281-AF07-E9D99793E6CD":
                    break;
                case "93A38FE5-0040-44ec-96D9-53CC92CD644E":
                    FeatureNames.HTTraceRegistersForm = name;
                    break;
                case "273E6DD9-0C14-4dc3-B051-BB86DAA3F04E":
                    FeatureNames.HTTraceAnalyzerForm = name;
                    break;
                case "5021DA36-B010-47c6-B77A-8EFAC88F83BC":
                    FeatureNames.ProgramRegistersForm = name;
                    break;
                case "E4905C4A-6378-4a47-AB73-DDE995564F9F":
                    FeatureNames.DCacheLineTransForm = name;
                    break;
                case "E4905C4A-6378-4a47-AB73-FFE995564F9F":
                    FeatureNames.ICacheLineTransForm = name;
                    break;
                case "E4905C4A-6378-4a47-AB73-LLE995564F9F":
                    FeatureNames.L2CacheLineTransForm = name;
                    break;
                case "E4905C4A-6378-4a47-AB73-AAE995564F9F":
                    break;
                case "C52E6E38-8619-4dc2-A552-8E0F64591678":
                    break;
                case "F7B9E2E3-6565-438c-8FE8-40ED1318796A":
                    FeatureNames.CustomRegisters = name;
                    break;
                case "C31E2745-810F-4d10-B886-DD473FAAFE11":
                    FeatureNames.CustomAction = name;
                    break;
                case "17752FAC-DD68-4b1e-B92A-8E5203584056":
                    break;
                case "55C91E46-79B6-44d9-8E71-72F42253B1A3":
                    break;
                case "B88D0055-7CA3-474b-89E1-EF383247945C":
                    break;
                case "B5E9DA17-F859-4892-9B9F-CCEBD3BCF21E":
                    break;
                case "371B7716-24F0-4675-ABAE-0F9C53474653":
                    break;
                case "BC7F39FA-E033-44a4-AC91-7B795C4E9229":
                    break;
                case "AEEF2526-A7DA-4288-9B44-96038D48F267":
                    break;
                // An identifier not listed above, including a known one in different letter case,
                // only logs an error; the feature itself stays in featureList.
                default:
                    Logger.log.Error("Invalid Feature ID for: " + name);
                    break;
            }
        }
    }

    /// <summary>
    /// Describes one loaded feature: its menu group, the form and controller types to create, an
    /// image index, a selector, and its identifier.
    /// </summary>
    public class FeatureInfo
    {
        public string featureGroup;
        public Type featureType;
        public Type controllerType;
        public int imageIndex;
        public SelectorType BaseSelector;
        public string m_guid;
        /// <summary>
        /// Empty for features from the configuration file; set to the full path of the source XML
        /// file for CustomFeatures entries, which lets callers tell the two kinds apart.
        /// </summary>
        public string m_xmlFile = "";

        /// <summary>
        /// Used for configuration-file features; m_xmlFile keeps its "" default.
        /// </summary>
        public FeatureInfo(string group, Type t, Type c, int i, SelectorType Selector, string guid)
        {
            featureGroup = group;
            featureType = t;
            controllerType = c;
            imageIndex = i;
            BaseSelector = Selector;
            m_guid = guid;
        }

        /// <summary>
        /// Used for CustomFeatures XML entries; xmlFile is the directory name and file name joined
        /// with a backslash.
        /// </summary>
        public FeatureInfo(string group, Type t, Type c, int i, SelectorType Selector, string guid, string xmlFile)
        {
            featureGroup = group;
            featureType = t;
            controllerType = c;
            imageIndex = i;
            BaseSelector = Selector;
            m_guid = guid;
            m_xmlFile = xmlFile;
        }
    }

    /// <summary>
    /// Wraps the parsed list of SelectionFeatureListConfigMembers so the configuration system can
    /// return it as one object.
    /// </summary>
    public class SelectionFeatureListConfigSection
    {
        public ArrayList featuresAL = new ArrayList();
        /// <summary>
        /// Stores the caller's list itself rather than a copy, replacing the empty list created by
        /// the field initializer.
        /// </summary>
        public SelectionFeatureListConfigSection(ArrayList _featureAL)
        {
            try
            {
                featuresAL = _featureAL;
            }
            catch (Exception x)
            {
                Logger.log.Error(x.Message);
            }
        }
    }

    class ConfigHelper
    {
        /// <summary>
        /// Reads a required attribute from _node into _val and returns the attribute node, or
        /// returns null after logging if the attribute is absent or reading fails; _val is left
        /// unchanged in that case.
        /// </summary>
        public static XmlNode GetStringValue(XmlNode _node, string _attribute, ref string _val)
        {
            try
            {
                // RemoveNamedItem takes the attribute out of the node's collection, so a second
                // call for the same attribute on the same node finds nothing and fails.
                XmlNode _itemNode = _node.Attributes.RemoveNamedItem(_attribute);

                if (_itemNode == null)
                {
                    // Thrown only to reach the catch below, which logs the message; callers see a
                    // null return, not an exception.
                    throw new ConfigurationException("Attribute required: " + _attribute);
                }

                _val = _itemNode.Value;
                return _itemNode;
            }
            catch(Exception x)
            {
                Logger.log.Error(x.Message);
                return null;
            }
        }
   }

    /// <summary>
    /// Parses the FeatureList section of the application configuration file into a
    /// SelectionFeatureListConfigSection.
    /// </summary>
    public class SelectionFeatureListConfigSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// Returns null on any parse error, so one bad attribute value discards the whole section
        /// rather than a single entry.
        /// </summary>
        public virtual object Create(Object parent, Object configContext, XmlNode section)
        {
            try
            {
                ArrayList featuresAL = new ArrayList();
                XmlDocument doc = new XmlDocument();
                // Reloads the section into a new document so the element named FeatureList becomes
                // the document root and can be selected by name below.
                doc.LoadXml(section.OuterXml);

                // If the root is not named exactly "FeatureList", this returns null and the next
                // line throws; the catch then logs it and Create returns null.
                XmlNode featurelist = doc.SelectSingleNode("FeatureList");

                if (featurelist.HasChildNodes)
                {
                    for (int i = 0; i < featurelist.ChildNodes.Count; i++)
                    {
                        SelectionFeatureListConfigMembers featuresCM = new SelectionFeatureListConfigMembers();
                        // Skips comments, whitespace and other non-element children; only elements
                        // produce entries, and an element's tag name is never checked.
                        if (featurelist.ChildNodes[i].NodeType == XmlNodeType.Element)
                        {
                            // Attribute names are matched exactly and case-sensitively; unknown
                            // attributes are ignored and missing ones leave the member's default
                            // value.
                            foreach (XmlAttribute myAttribute in featurelist.ChildNodes[i].Attributes)
                            {
                                if (myAttribute.Name == "FeatureName")
                                {
                                    (featuresCM).FeatureName = myAttribute.Value;
                                }//end if
                                // Numeric attributes go through Convert.ToInt32 and Selector
                                // through Enum.Parse, which throw on text such as "abc" or an
                                // unknown enum name, ending the whole parse.
                                if (myAttribute.Name == "GroupName")
                                {
                                    (featuresCM).GroupName = myAttribute.Value;
                                }//end if
                                else if (myAttribute.Name == "Form")
                                {
                                    (featuresCM).FormName = myAttribute.Value;
                                }//end if
                                else if (myAttribute.Name == "Controller")
                                {
                                    (featuresCM).ControllerName = myAttribute.Value;
                                }//end if
                                else if (myAttribute.Name == "LowKeyRev")
                                {
                                    (featuresCM).LowKeyRevision = Convert.ToInt32(myAttribute.Value);
                                }//end if
                                else if (myAttribute.Name == "HighKeyRev")
                                {
                                    (featuresCM).HighKeyRevision = Convert.ToInt32(myAttribute.Value);
                                }//end if
                                else if (myAttribute.Name == "Assembly")
                                {
                                    (featuresCM).Assembly = myAttribute.Value;
                                }
                                else if (myAttribute.Name == "ImageIndex")
                                {
                                    (featuresCM).ImageIndex = Convert.ToInt32(myAttribute.Value);
                                }
                                else if (myAttribute.Name == "Selector")
                                {
                                    (featuresCM).Selector = (SelectorType)Enum.Parse(typeof(SelectorType), myAttribute.Value);
                                }
                                else if (myAttribute.Name == "Guid")
                                {
                                    (featuresCM).Guid = myAttribute.Value;
                                }
                            }//end foreach	

                            // Entries are kept in document order, which becomes the order the
                            // static constructor adds them to featureList.
                            featuresAL.Add(featuresCM);
                        }//end if
                    }//end for
                }//end if

                // An element with no child entries still yields a section with an empty list, so
                // the constructor adds no config-file features.
                return new SelectionFeatureListConfigSection(featuresAL);
            }
            catch(Exception x)
            {
                Logger.log.Error(x.Message);
                // The null return makes the cast in the HDTFeatures constructor produce null, and
                // the next access to its list is caught and logged there.
                return null;
            }
        }//end Create
    }
}
