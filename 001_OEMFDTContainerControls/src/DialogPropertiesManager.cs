/*
 * Gathers device, DTM and project data for the property dialogs and stores a project's description
 * text with the project. A device type catalog entry is turned into a DeviceProperties object from
 * its own fields plus text pulled from its FDT XML. A DTM list item is read in two passes: first
 * its type info, then the opened DTM's own information, which is taken from FDT 1.2.x XML or from
 * the FDT2 information interface. Project descriptions are kept in one custom attribute of the
 * project as a binary-serialized string array, written as three decimal digits per byte and read
 * back the same way.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Fdt.Dtm;
using Fdt.Datatypes;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.DTMCatalogData;

namespace OEMFDTContainer.Controls
{
    /// <summary>
    /// Represents the FDT2.0 compliant implementation of the <see cref="IPropertiesManager"/>.
    /// </summary>
    public class DialogPropertiesManager : IPropertiesManager
    {
        /// <summary>
        /// Represents the name of the project description attribute
        /// </summary>
        private const string AttributeName = "CXProfibus_ProjectProperties";

        #region IPropertiesManager Members

        /// <summary>
        /// Shows a device type from the catalog, using the type's name followed by a loaded title
        /// string as the dialog title. The data is only shown, and nothing is written back whatever
        /// the dialog returns.
        /// </summary>
        void IPropertiesManager.DisplayDeviceProperties(bool readOnly, DeviceTypeInfoEntry deviceTypeInfo, IWin32Window owner)
        {
            UtilityManager.CheckForNullParameter(deviceTypeInfo, "deviceTypeInfo");
            // Builds the data before the dialog is created, so a failure while reading the catalog
            // entry happens before any window opens.
            DeviceProperties deviceProperties = GetDeviceProperties(deviceTypeInfo);

            string dialogTitle = new StringBuilder(deviceTypeInfo.Name).Append(" ").Append(UtilityManager.LoadString("PropertiesManagement_DeviceTypePropertiesTitle"))
                .ToString();
            using (DevicePropertiesDialog diag = new DevicePropertiesDialog())
            {
                diag.ShowDialog(readOnly, deviceProperties, owner, dialogTitle);
            }
        }

        /// <summary>
        /// Shows a DTM instance, using its TAG in the title. Unlike the catalog overload, the
        /// dialog is given the item itself as well as the data built from it.
        /// </summary>
        void IPropertiesManager.DisplayDeviceProperties(bool readOnly, IDTMListItem dtmItem, IWin32Window owner)
        {
            UtilityManager.CheckForNullParameter(dtmItem, "dtmItem");
            // This may open the DTM to read its own information, so the call can be slow. Failures
            // while opening or querying the DTM are absorbed inside, and the dialog then shows the
            // DTM fields empty.
            DeviceProperties deviceProperties = GetDeviceProperties(dtmItem);
            string dialogTitle = new StringBuilder(dtmItem.TAG).Append(" ").Append(UtilityManager.LoadString("PropertiesManagement_DtmPropertiesTitle")).ToString();
            using (DevicePropertiesDialog diag = new DevicePropertiesDialog(dtmItem))
            {
                diag.ShowDialog(readOnly, deviceProperties, owner, dialogTitle);
            }
        }

        /// <summary>
        /// Loads the stored description, lets the user edit it in the dialog, and writes it back
        /// only when the dialog closes with OK.
        /// </summary>
        void IPropertiesManager.DisplayProjectProperties(bool readOnly, IFrameProject frameProject, IWin32Window owner)
        {
            UtilityManager.CheckForNullParameter(frameProject, "frameProject");
            // The GetProjectProperties method is an explicit interface member, so it can only be
            // called through an IPropertiesManager reference, not on this class directly.
            IPropertiesManager propertiesManager = this;
            ProjectProperties projectProperties = propertiesManager.GetProjectProperties(frameProject);
            using (ProjectPropertiesDialog diag = new ProjectPropertiesDialog())
            {
                // The properties are passed by ref, so the dialog may hand back changed data. That
                // returned data is what gets saved below.
                System.Windows.Forms.DialogResult result = diag.ShowDialog(readOnly, frameProject, ref projectProperties, owner);
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    // Cancel or any result other than OK skips this call, so the stored attribute
                    // stays as it was.
                    SaveProjectProperties(ref projectProperties, frameProject);
                }
            }
        }

        /// <summary>
        /// Gets device properties for the specified <paramref name="deviceTypeInfo"/>.
        /// </summary>
        /// <param name="deviceTypeInfo">
        /// The <see cref="DeviceTypeInfoEntry"/> object that provides device information.
        /// </param>
        /// <returns>
        /// The retrieved <see cref="DeviceProperties"/>.
        /// </returns>
        public DeviceProperties GetDeviceProperties(DeviceTypeInfoEntry deviceTypeInfo)
        {
            // Classification names are joined with ", ", and empty ones are skipped, so the text
            // has no blank items or stray commas. For example, classifications "A", "" and "B"
            // give "A, B".
            UtilityManager.CheckForNullParameter(deviceTypeInfo, "deviceTypeInfo");
            
            //DTM
            DtmInfoEntry dtmEntry = deviceTypeInfo.DTM;

            //DeviceIcon
            Icon deviceIcon = null;
            // A failure while reading the icon is swallowed and the icon stays null, so a broken
            // icon does not stop the dialog from opening.
            try
            {
                deviceIcon = deviceTypeInfo.DeviceIcon;
            }
            catch //ignore all exceptions
            {
            }

            //DeviceClassification
            StringBuilder deviceClassificationBuilder = new StringBuilder();
            foreach (DeviceClassificationEntry classificationEntry in deviceTypeInfo.Classifications)
            {
                if (classificationEntry.Classification != null && !string.IsNullOrEmpty(classificationEntry.Classification))
                {
                    if (deviceClassificationBuilder.Length > 0)
                    {
                        deviceClassificationBuilder.Append(", ");
                    }
                    deviceClassificationBuilder.Append(classificationEntry.Classification);
                }
            }

            // Reads the descriptive text from the entry's FDT XML. The result is an empty string
            // when neither known element is present.
            string deviceInformation = GetDeviceTypeInformation(deviceTypeInfo.FDTXml);
           
            //create Devicepropertie object
            return new DeviceProperties(deviceTypeInfo.Date,
                deviceTypeInfo.Name,
                deviceTypeInfo.Vendor.Name,
                deviceTypeInfo.Version,
                deviceClassificationBuilder.ToString(),
                deviceTypeInfo.HelpInfos,
                deviceIcon,
                dtmEntry.Date,
                dtmEntry.Name,
                dtmEntry.Vendor.Name,
                dtmEntry.Version,
                dtmEntry.FdtVersion.ToString(),
                (deviceTypeInfo.DTMType == Fdt.Dtm.DtmCategory.BtmDTM),
                deviceInformation
                );
        }

        /// <summary>
        /// Gets the device type description from FDT XML. It first checks the FDT 1.2.x form, the
        /// deviceTypeInformation attribute on a root DtmDeviceType element. If that is missing it
        /// falls back to the FDT2 form, the text of the first Descriptor element in the data
        /// contract namespace found anywhere in the document.
        /// </summary>
        private static string GetDeviceTypeInformation(string xmlDeviceTypeInfo)
        {
            XmlDocument xmlDoc = new XmlDocument();
            
            using(StringReader buffer = new StringReader(xmlDeviceTypeInfo))
            using (XmlTextReader reader = new XmlTextReader(buffer))
            {
                // Document type declarations are skipped rather than processed while the XML
                // loads. Malformed XML still throws from Load.
                reader.DtdProcessing = DtdProcessing.Ignore;

                xmlDoc.Load(reader);
            }

            // Prefixes must be registered before SelectSingleNode can resolve the qualified names
            // used in the XPath below. Only the fdt prefix is used by the first query.
            XmlNamespaceManager xmlNamespaces = new XmlNamespaceManager(xmlDoc.NameTable);
            xmlNamespaces.AddNamespace("ns", "x-schema:DTMProtocolsSchema.xml");
            xmlNamespaces.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
            xmlNamespaces.AddNamespace("info", "x-schema:DTMInformationSchema.xml");

            // The path is relative to the document, so it matches only when the root element
            // itself is DtmDeviceType in the FDT data types namespace.
            XmlNode deviceTypeInformationNode = xmlDoc.SelectSingleNode("fdt:DtmDeviceType", xmlNamespaces);
            if (deviceTypeInformationNode != null)
            {
                var deviceTypeInformationAttributes = deviceTypeInformationNode.Attributes;
                if (deviceTypeInformationAttributes != null)
                {
                    XmlAttribute deviceTypeInformationAttribute = deviceTypeInformationAttributes["deviceTypeInformation"];
                    if (deviceTypeInformationAttribute != null)
                    {
                        // fdt12x
                        return deviceTypeInformationAttribute.Value;
                    }
                }
            }
            //fdt2
            xmlNamespaces.AddNamespace("fdt2Info", "http://schemas.datacontract.org/2004/07/Fdt.Dtm");

            XmlNode descriptorNode = xmlDoc.SelectSingleNode("//fdt2Info:Descriptor", xmlNamespaces);
            if (descriptorNode != null)
            {
                // fdt2
                return descriptorNode.InnerText;
            }

            // An empty string rather than null is returned, so callers can show it directly.
            return string.Empty;
        }

        /// <summary>
        /// Gets device properties for the specified <paramref name="dtmItem"/>.
        /// </summary>
        /// <param name="dtmItem">
        /// The <see cref="IDTMListItem"/> object that provides device information.
        /// </param>
        /// <returns>
        /// The retrieved <see cref="DeviceProperties"/>.
        /// </returns>
        public DeviceProperties GetDeviceProperties(IDTMListItem dtmItem)
        {
            // The item form fills a blank object in two steps. The device half is filled from type
            // info, which needs no DTM instance. The DTM half is filled by opening the DTM. These
            // steps are kept separate so a failure in the second does not lose the first.
            UtilityManager.CheckForNullParameter(dtmItem, "dtmItem");
            DeviceProperties deviceProperties = new DeviceProperties(null, null, null, null, null, null, null, null, null, null, null, null, false, null);
            GetDeviceInfoProperties(ref deviceProperties, dtmItem);
            GetDTMInfoProperties(ref deviceProperties, dtmItem);
            return deviceProperties;
        }

        /// <summary>
        /// Gets project properties for the specified <paramref name="frameProject"/>.
        /// </summary>
        /// <param name="frameProject">
        /// The <see cref="IFrameProject"/> object that provides project information.
        /// </param>
        /// <returns>
        /// The retrieved <see cref="ProjectProperties"/>.
        /// </returns>
        ProjectProperties IPropertiesManager.GetProjectProperties(IFrameProject frameProject)
        {
            UtilityManager.CheckForNullParameter(frameProject, "frameProject");
            // Starts from an empty description, which LoadProjectProperties either replaces with
            // stored data or sets to null.
            ProjectProperties projectProperties = new ProjectProperties(null);
            LoadProjectProperties(ref projectProperties, frameProject);
            return projectProperties;
        }

        /// <summary>
        /// Saves the specified <see cref="ProjectProperties"/> to the specified <see cref="IFrameProject"/>.
        /// </summary>
        /// <param name="projectProperties">
        /// The <see cref="ProjectProperties"/> to save.
        /// </param>
        /// <param name="frameProject">
        /// The <see cref="IFrameProject"/> object which refers the storage.
        /// </param>
        private static void SaveProjectProperties(ref ProjectProperties projectProperties, IFrameProject frameProject)
        {
            // The description lines are encoded as one digit string and stored under a single
            // attribute name, so each save replaces everything stored before.
            string[] information = projectProperties.ProjectDescription;
            string newData = CompactData(information);
            ICustomAttributes customAttributes = frameProject.CustomAttributes;
            // The attribute is updated if it already exists and added otherwise.
            if (customAttributes.Exists(AttributeName))
            {
                customAttributes[AttributeName] = newData;
            }
            else
            {
                customAttributes.Add(AttributeName, newData, true);
            }
        }

        /// <summary>
        /// Compacts the specified <paramref name="data"/>.
        /// </summary>
        /// <param name="data">
        /// The data to compact.
        /// </param>
        /// <returns>
        /// The compacted data.
        /// </returns>
        private static string CompactData(string[] data)
        {
            string resultData;

            // Serializes the string array to bytes, then writes each byte as exactly three decimal
            // digits. For example, bytes 7, 65 and 255 become "007065255". The string is three
            // times the byte length, and InflateData relies on that fixed width to split it back.
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream();
            try
            {
                formatter.Serialize(stream1, data);
                byte[] array = stream1.ToArray();
                StringBuilder sb = new StringBuilder();
                foreach (byte temp in array)
                {
                    sb.AppendFormat("{0:000}", temp);
                }
                resultData = sb.ToString();
            }
            finally
            {
                // Closes the stream in finally, so it is released even when serialization throws.
                // In that case the exception reaches the caller and no value is returned.
                stream1.Close();
            }
            return resultData;
        }

        /// <summary>
        /// Gets the DeviceInfoProperties from the DTMItem.
        /// </summary>
        /// <param name="deviceProperties">
        /// The DeviceProperties in which the properties are set.
        /// </param>
        /// <param name="dtmItem">
        /// The DTMListItem which provides the properties.
        /// </param>
        private static void GetDeviceInfoProperties(ref DeviceProperties deviceProperties, IDTMListItem dtmItem)
        {
          
            // The type info supplies date, name, vendor, version, help and BTM category for both
            // FDT generations. Only classification and description text differ by generation.
            TypeInfoProvider deviceInfoObject = dtmItem.DTMTypeInfo;
            deviceProperties.DeviceDate = deviceInfoObject.Date;
            deviceProperties.DeviceName = deviceInfoObject.Name;
            deviceProperties.DeviceVendor = deviceInfoObject.Vendor;
            deviceProperties.DeviceVersion = deviceInfoObject.Version;
            if (deviceInfoObject is Fdt12xTypeInfoProvider)
            {
                // FDT 1.2.x has a single classification value, turned into display text. FDT2 has
                // a list, joined by the Id of each entry.
                deviceProperties.DeviceClassification = ((Fdt12xTypeInfoProvider)deviceInfoObject).Classification.ToString();
                deviceProperties.DeviceClassification = PrettyPrintFdt12xClassification(deviceProperties.DeviceClassification);
            }
            else
            {
                // Joins FDT2 classification ids with ", ". An empty list gives an empty string.
                deviceProperties.DeviceClassification = string.Join(", ", deviceInfoObject.Classifications.Select(
                    (Fdt.Dtm.DeviceClassification deviceClassification) => deviceClassification.Id.ToString()).ToArray());
            }

            deviceProperties.AvailableHelp = deviceInfoObject.HelpInfos;
            // Here the icon comes from the list item, not from type info, and no exception is
            // caught around it, unlike the catalog overload.
            deviceProperties.DeviceIcon = dtmItem.DeviceIcon;
            
            // is BTM
            deviceProperties.IsBtm = deviceInfoObject.DTMType == Fdt.Dtm.DtmCategory.BtmDTM;

            // fdt1.2.x
            if (deviceInfoObject is Fdt12xTypeInfoProvider)
            {
                var xmlInfo = ((Fdt12xTypeInfoProvider)deviceInfoObject).XmlDeviceTypeInfo;
                // FDT 1.2.x type info carries raw XML, so it is parsed with the same helper the
                // catalog path uses. FDT2 type info exposes the descriptor directly. For any other
                // provider type, DeviceInformation keeps its initial value.
                deviceProperties.DeviceInformation = GetDeviceTypeInformation(xmlInfo);
            }
            // fdt2
            else if (deviceInfoObject is Fdt2TypeInfoProvider)
            {
                deviceProperties.DeviceInformation = ((Fdt2TypeInfoProvider)deviceInfoObject).Fdt2TypeInfo.Descriptor;
            }
        }

        /// <summary>
        /// Maps FDT 1.2.x classification names to display text. Known names use a fixed label. Any
        /// other non-empty name only has its first character upper-cased. For example, "fooBar"
        /// becomes "FooBar". Null or empty input returns an empty string.
        /// </summary>
        private static string PrettyPrintFdt12xClassification(string deviceClassification)
        {
            var classificationNiceName = string.Empty;
            if (!string.IsNullOrEmpty(deviceClassification))
            {
                switch (deviceClassification)
                {
                    case "nc_rc":
                        classificationNiceName = "NC / RC";
                        break;
                    case "speedDrive":
                        classificationNiceName = "Speed Drive";
                        break;
                    case "hmi":
                        classificationNiceName = "HMI";
                        break;
                    case "analogInput":
                        classificationNiceName = "Analog Input";
                        break;
                    case "analogOutput":
                        classificationNiceName = "Analog Output";
                        break;
                    case "digitalInput":
                        classificationNiceName = "Digital Input";
                        break;
                    case "digitalOutput":
                        classificationNiceName = "Digital Output";
                        break;
                    case "electrochemicalAnalyser":
                        classificationNiceName = "Electrochemical Analyser";
                        break;
                    case "dtmSpecific":
                        classificationNiceName = "DTM specific";
                        break;
                    case "notSpecified":
                        classificationNiceName = "not specified";
                        break;
                    case "remoteIO":
                        classificationNiceName = "Remote IO";
                        break;
                    case "analogIO":
                        classificationNiceName = "Analog IO";
                        break;
                    case "digitalIO":
                        classificationNiceName = "Digital IO";
                        break;
                    case "limitSwitch":
                        classificationNiceName = "Limit Switch";
                        break;
                    case "circuitBreaker":
                        classificationNiceName = "Circuit Breaker";
                        break;
                    case "powerMonitoring":
                        classificationNiceName = "Power Monitoring";
                        break;
                    case "distributionPanel":
                        classificationNiceName = "Distribution Panel";
                        break;
                    case "protectionStarter":
                        classificationNiceName = "Protection Starter";
                        break;
                    case "softStarter":
                        classificationNiceName = "Soft Starter";
                        break;
                    case "axisControl":
                        classificationNiceName = "Axis Control";
                        break;
                    case "motorControlCenter":
                        classificationNiceName = "Motor Control Center";
                        break;
                    case "controlValve":
                        classificationNiceName = "Control Valve";
                        break;
                    case "speedOrRotaryFrequency":
                        classificationNiceName = "Speed or Rotary Frequency";
                        break;
                    case "weightMass":
                        classificationNiceName = "Weight / Mass";
                        break;
                    case "distanceOrPositionPresence":
                        classificationNiceName = "Distance or Position Presence";
                        break;
                    case "pushButton":
                        classificationNiceName = "Push button";
                        break;
                    case "pilotLight":
                        classificationNiceName = "Pilot Light";
                        break;
                    case "stackLight":
                        classificationNiceName = "Stack Light";
                        break;
                    case "combinedButtonsAndLights":
                        classificationNiceName = "Combined buttons and lights";
                        break;
                    case "operatorStation":
                        classificationNiceName = "Operator station";
                        break;
                    case "generalInput":
                        classificationNiceName = "General input";
                        break;
                    case "generalOutput":
                        classificationNiceName = "General output";
                        break;
                    case "combinedInputOutput":
                        classificationNiceName = "Combined input / output";
                        break;
                    case "programmableController":
                        classificationNiceName = "Programmable Controller";
                        break;
                    case "analogCombinedIO":
                        classificationNiceName = "Analog Combined IO";
                        break;
                    case "digitalCombinedIO":
                        classificationNiceName = "Digital Combined IO";
                        break;
                    case "communicationAdapter":
                        classificationNiceName = "Communication Adapter";
                        break;
                    default:
                        // Index 0 is safe because the IsNullOrEmpty check above rules out an empty
                        // string.
                        classificationNiceName = char.ToUpper(deviceClassification[0]) + deviceClassification.Substring(1);
                        break;
                }
            }

            return classificationNiceName;
        }

        /// <summary>
        /// Gets the DTMInfoProperties from the DTMItem.
        /// </summary>
        /// <param name="deviceProperties">
        /// The DeviceProperties in which the properties are set.
        /// </param>
        /// <param name="dtmItem">
        /// The DTMListItem which provides the properties.
        /// </param>
        private static void GetDTMInfoProperties(ref DeviceProperties deviceProperties, IDTMListItem dtmItem)
        {
            // Every failure in this block, including opening the DTM, a failed interface cast and
            // the NotImplementedException below, goes to the catch. The catch clears the DTM name,
            // vendor, version and date but leaves the FdtVersion already set.
            try
            {
                // Set from type info first so a value is present even if opening the DTM fails.
                // The FDT2 branch later overwrites it with the opened DTM's own version.
                deviceProperties.FdtVersion = dtmItem.DTMTypeInfo.SupportedFDTVersion.ToString();
                // The DTM proxy is disposed when the block ends, including when an exception
                // leaves it, so each call opens and releases its own instance.
                using (IDTMProxy dtm = dtmItem.OpenDTM())
                {
                    bool isBtm = dtmItem.DTMTypeInfo.DTMType == Fdt.Dtm.DtmCategory.BtmDTM;
                    // fdt1.2.x
                    if (dtm is IFDT12xDTMProxy)
                    {
                        Jigfdt.Fdt100.IDtm idtm = ((IFDT12xDTMProxy)dtm).FDTDTM;
                        string xmlString;
                        // A BTM and a plain DTM expose GetInformation through different
                        // interfaces, and their XML uses different root elements. That is why the
                        // same flag is passed on to the parser.
                        if (isBtm)
                        {
                            Jigfdt.Fdt100.IBtmInformation btmInfo = ((Jigfdt.Fdt100.IBtmInformation)idtm);
                            xmlString = btmInfo.GetInformation();
                        }
                        else
                        {
                            Jigfdt.Fdt100.IDtmInformation dtmInfo = ((Jigfdt.Fdt100.IDtmInformation)idtm);
                            xmlString = dtmInfo.GetInformation();
                        }

                        ParseXmlForTmInfo(ref deviceProperties, xmlString, isBtm);
                    }
                    // fdt2
                    else if (dtm is IFDT2DTMProxy)
                    {
                        // FDT2 DTMs return structured information, so no XML parsing is needed.
                        Fdt.Dtm.IDtmInformation dtmInfo2 = ((IFDT2DTMProxy)dtm).FDTDTM.DtmInformation;
                        Fdt.Dtm.DtmInfo info = dtmInfo2.GetDtmInfo();

                        deviceProperties.FdtVersion = dtm.FdtVersion.ToString();

                        deviceProperties.DtmName = info.Name;
                        deviceProperties.DtmVendor = info.Vendor;
                        deviceProperties.DtmVersion = info.Version.ToString();
                        // Cleared on purpose, since the FDT2 information read here supplies no
                        // date.
                        deviceProperties.DtmDate = null;
                    }
                    else
                    {
                        // This is reached only for proxies that are neither FDT 1.2.x nor FDT2. It
                        // is caught just below, so callers see only cleared DTM fields.
                        throw new NotImplementedException("Creating device properties from other than FDT1.2.x or FDT2 DTMs is not implemented!");
                    }
                }
            }
            catch (Exception)
            {
                deviceProperties.DtmDate = null;
                deviceProperties.DtmName = null;
                deviceProperties.DtmVendor = null;
                deviceProperties.DtmVersion = null;
            }
        }

        private static void GetDtmInfoProgress(Fdt.ProgressInfo progressinfo, object asyncstate)
        {
        }

        /// <summary>
        /// Tries to load project properties from the custom attributes of the project.
        /// </summary>
        /// <param name="projectProperties">
        /// The projectProperties object to update.
        /// </param>
        /// <param name="frameProject">
        /// The frame project.
        /// </param>
        private static void LoadProjectProperties(ref ProjectProperties projectProperties, IFrameProject frameProject)
        {
            // If the attribute was never written, the description is set to null. If it exists but
            // holds null, the description keeps whatever value it had before the call.
            ICustomAttributes customAttributes = frameProject.CustomAttributes;

            // have we ever saved a project description with a project
            // if not we are done here
            if (!customAttributes.Exists(AttributeName))
            {
                projectProperties.ProjectDescription = null;
                return;
            }

            // now load data
            string data = customAttributes[AttributeName];
            if (data != null)
            {
                // Decoding errors from InflateData, such as bad digits or unexpected types, are
                // not caught here and reach the caller.
                projectProperties.ProjectDescription = InflateData(data);
            }
        }

        /// <summary>
        /// Inflates the specified data.
        /// </summary>
        /// <param name="data">
        /// The data to inflate.
        /// </param>
        /// <returns>
        /// The inflated data.
        /// </returns>
        private static string[] InflateData(string data)
        {
            string[] resultData;

            // Reads the string back in three-digit groups, the reverse of CompactData. For
            // example, "007065255" gives bytes 7, 65 and 255. Characters left over after the last
            // full group are ignored. A group above 255 makes byte.Parse throw an
            // OverflowException, and non-digits throw a FormatException.
            int length = data.Length;
            int count = length / 3;
            byte[] array = new byte[count];
            for (int i = 0; i < count; i++)
            {
                string temp = data.Substring(i * 3, 3);
                array[i] = byte.Parse(temp);
            }

            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            // The binder is set before Deserialize, so every type named in the stream is checked
            // against it.
            formatter.Binder = new ProjectDescriptionBinder();
            System.IO.MemoryStream stream1 = new System.IO.MemoryStream(array);
            try
            {
                // Any object whose type the binder accepts is returned. The cast then requires it
                // to be a string array, and throws an InvalidCastException otherwise.
                resultData = (string[])formatter.Deserialize(stream1);
            }
            finally
            {
                stream1.Close();
            }
            return resultData;
        }

        /// <summary>
        /// Restricts deserialization of project descriptions to string data.
        /// </summary>
        private sealed class ProjectDescriptionBinder : System.Runtime.Serialization.SerializationBinder
        {
            /// <summary>
            /// Type names are compared with the full names of string[] and string only, and the
            /// assembly name is not checked. Any other type name throws a SerializationException,
            /// which stops deserialization.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string[]).FullName)
                {
                    return typeof(string[]);
                }
                if (typeName == typeof(string).FullName)
                {
                    return typeof(string);
                }
                throw new System.Runtime.Serialization.SerializationException("Unexpected type in project description: " + typeName);
            }
        }

        /// <summary>
        /// Parses an technical XML document and writes the found values to the output parameters.
        /// </summary>
        /// <param name="deviceProperties">
        /// The device or DTM propertie which were managed by this method.
        /// </param>
        /// <param name="xml">
        /// The XML document to parse.
        /// </param>
        private static void ParseXmlForTmInfo(ref DeviceProperties deviceProperties, string xml, bool isBlock)
        {
            // Fills DTM date, name, vendor and version from the VersionInformation attributes of
            // the BTM or DTM info element. If the info element, the version element or its
            // attributes are missing, the method returns early and the fields keep their earlier
            // values.
            XmlDocument xmlDoc = new XmlDocument();
            using (StringReader buffer = new StringReader(xml))
            using (XmlTextReader reader = new XmlTextReader(buffer))
            {
                reader.DtdProcessing = DtdProcessing.Ignore;
                xmlDoc.Load(reader);
            }

            XmlNamespaceManager xmlNamespaces = new XmlNamespaceManager(xmlDoc.NameTable);
            xmlNamespaces.AddNamespace("ns", "x-schema:DTMProtocolsSchema.xml");
            xmlNamespaces.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
            xmlNamespaces.AddNamespace("info", "x-schema:DTMInformationSchema.xml");

            XmlNode infoNode;
            if (isBlock)
            {
                xmlNamespaces.AddNamespace("btminfo", "x-schema:BtmInformationSchema.xml");
                // The "//" path finds the info element at any depth, while VersionInformation
                // below must be its direct child.
                infoNode = xmlDoc.SelectSingleNode("//btminfo:BtmInfo", xmlNamespaces);
            }
            else
            {
                infoNode = xmlDoc.SelectSingleNode("//info:DtmInfo", xmlNamespaces);
            }

            if (infoNode == null)
            {
                return;
            }

            XmlNode versionNode = infoNode.SelectSingleNode("fdt:VersionInformation", xmlNamespaces);
            if (versionNode == null)
            {
                return;
            }

            var versionNodeAttributes = versionNode.Attributes;
            if (versionNodeAttributes == null)
            {
                return;
            }

            // The date, vendor and version attributes are optional and are copied only when
            // present.
            XmlAttribute dateAttribute = versionNodeAttributes["date"];
            XmlAttribute nameAttribute = versionNodeAttributes["name"];
            XmlAttribute versionAttribute = versionNodeAttributes["version"];
            XmlAttribute vendorAttribute = versionNodeAttributes["vendor"];

            if (dateAttribute != null)
            {
                deviceProperties.DtmDate = dateAttribute.Value;
            }

            // The name attribute is read without a null check, unlike the three attributes around
            // it.
            deviceProperties.DtmName = nameAttribute.Value;
            if (vendorAttribute != null)
            {
                deviceProperties.DtmVendor = vendorAttribute.Value;
            }

            if (versionAttribute != null)
            {
                deviceProperties.DtmVersion = versionAttribute.Value;
            }
        }

        #endregion
    }

}
