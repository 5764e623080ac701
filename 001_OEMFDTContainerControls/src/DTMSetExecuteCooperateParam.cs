/*
 * Reads the process command line into a tag-to-value dictionary and uses it in two ways. The first
 * is to overwrite displayed values of DTM variables in an FDT 1.2x DTM's parameter XML; the second
 * is to delete temporary files named by those values. An argument starting with "/" becomes a tag
 * that takes the next non-tag argument as its value, while any other argument maps to itself. The
 * XML is streamed node by node from a reader to a writer. Inside each fdt:DtmVariable whose name
 * matches a tag, the "string" attribute of an fdt:Display element is replaced. The result is
 * stored back into the proxy only when at least one value changed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using OEMFDTContainer.Runtime;
using OEMFDTContainer.Runtime.Xml;
using OEMFDTContainer.Runtime.Callbacks;

namespace OEMFDTContainer.Controls
{
	/// <summary>
	/// Both public methods parse the command line again into the same dictionary, so a later
	/// duplicate tag overwrites an earlier one.
	/// </summary>
	public class DTMSetExecuteCooperateParam
	{
		/// <summary>
		/// Qualified names; IsStartElement compares them with the node's full name, so the XML must
		/// use the "fdt" prefix literally.
		/// </summary>
		private const string SetCooperateParamNodeName			= "fdt:DtmVariable";
		private const string SetCooperateParamAttrName			= "name";
		private const string SetCooperateParamValueNodeName		= "fdt:Display";
		private const string SetCooperateParamValueAttrName		= "string";

		/// <summary>
		/// Keys are tags without their leading "/" or bare arguments. Values are the following
		/// argument, an empty string when a tag has none, or the argument itself when it is bare.
		/// The dictionary is never cleared.
		/// </summary>
		private Dictionary<string, string>		_cooperateParams;

		#region Ctor

		public DTMSetExecuteCooperateParam()
		{
			_cooperateParams = new Dictionary<string, string>();
		}

		#endregion

		#region Public Methods
		public void SetExecuteCooprateParam(IDTMProxy dtmProxy)
		{
			// Nothing happens when no arguments were collected.
			if ( 0 < ParseCommandLine() )
			{
				SetCooperateParam(dtmProxy);
			}
		}

        public void DeleteExecuteCooperateFiles()
        {
            if (0 < ParseCommandLine())
            {
                DeleteExecuteCooperateFile();
            }
        }
		#endregion

		#region Private Methods
		private Int32 ParseCommandLine()
		{
			String[] commandLineArgs = Environment.GetCommandLineArgs();
			// Index 0 is the program name and is skipped. The body advances i by one or two on
			// each pass.
			for (Int32 i = 1; i < commandLineArgs.Length; )
			{
				String tag = string.Empty;
				String value = string.Empty;
				if ( IsTagParameter(commandLineArgs[i]) )
				{
					// A lone "/" carries no tag and is skipped.
					if ( 1 == commandLineArgs[i].Length )
					{
						//	Ignore "/"
						++i;
						continue;
					}

					//	Extract the Tag and the next Value
					tag = commandLineArgs[i].Substring(1);	// Remove leading "/"
					++i;

					// Example: the arguments "/a x /b /c y z" give a=x, b="", c=y and z=z.
					if ( i < commandLineArgs.Length && !IsTagParameter(commandLineArgs[i]) )
					{	// Not a Tag but Value
						value = commandLineArgs[i];
						++i;
					}
				}
				else
				{
					//	No Tag parameter
					//	Tag and Value are identical items
					tag = commandLineArgs[i];
					value = commandLineArgs[i];
					++i;
				}
				//	Parameters are pushed on top of the list
				_cooperateParams[tag] = value;
			}

			// This is the whole dictionary's size, which includes entries from earlier calls.
			return _cooperateParams.Count;
		}

		/// <summary>
		/// An empty argument is never a tag, so it is stored as a bare value. Neither is an
		/// argument with a further "/", an absolute path where "/" is the root (Mono on Unix).
		/// </summary>
		private bool IsTagParameter(String param)
		{
			//	Valid tag parameters must start with "/"
			bool isTagParameter = false;
			if (0 < param.Length)
			{
				isTagParameter = ( "/" == param.Substring(0, 1) ) && param.IndexOf('/', 1) < 0;
			}
			return isTagParameter;
		}

		/// <summary>
		/// Only FDT 1.2x proxies that have parameters are touched; anything else is left alone.
		/// </summary>
		private void SetCooperateParam(IDTMProxy dtmProxy)
		{
			if (dtmProxy is IFDT12xDTMProxy)
			{
				IFDT12xDTMProxy fdt12DtmProxy = (IFDT12xDTMProxy)dtmProxy;
				DTMParameterXml oldDtmParameters = fdt12DtmProxy.DTMParameters;
				if (null == oldDtmParameters)
					return;
				StringBuilder updatedFdtXml = new StringBuilder();

				bool isUpdated = UpdateFdtXmlParameter(oldDtmParameters.FdtXml, updatedFdtXml);
				if (isUpdated)
				{
					DTMParameterXml updatedDtmParameters = new DTMParameterXml(updatedFdtXml.ToString());
					fdt12DtmProxy.DTMParameters = updatedDtmParameters;
				}
			}
		}

        private bool UpdateFdtXmlParameter(string fdtXml, StringBuilder updateFdtXml)
        {
            bool isUpdated = false;

            using (StringReader fdtXmlStringReader = new StringReader(fdtXml))
            {
                using (XmlTextReader fdtXmlReader = new XmlTextReader(fdtXmlStringReader))
                {
                    // A DTD in the parameter XML is skipped rather than processed.
                    fdtXmlReader.DtdProcessing = DtdProcessing.Ignore;
                    XmlDocument xmlDoc = new XmlDocument();
                    int variableDepth = 0;
                    string replacementValue = null;
                    XmlWriterSettings updateFdtXmlSettings = new XmlWriterSettings();
                    updateFdtXmlSettings.Indent = false;
                    using (XmlWriter fdtXmlWriter = XmlWriter.Create(updateFdtXml, updateFdtXmlSettings))
                    {
                        // Set when ReadNode has already moved the reader on to the next node.
                        bool isOnNextNode = false;
                        while (isOnNextNode || fdtXmlReader.Read())
                        {
                            isOnNextNode = false;
                            // Declarations, comments and whitespace are copied straight through
                            // and skip the scope check below, so whitespace never ends a
                            // variable's scope.
                            if ((fdtXmlReader.NodeType == XmlNodeType.ProcessingInstruction)
                                || (fdtXmlReader.NodeType == XmlNodeType.XmlDeclaration)
                                || (fdtXmlReader.NodeType == XmlNodeType.Comment)
                                || (fdtXmlReader.NodeType == XmlNodeType.Whitespace)
                                || (fdtXmlReader.NodeType == XmlNodeType.SignificantWhitespace))
                            {
                                CopyXmlReaderNodeToXmlWriter(fdtXmlReader, fdtXmlWriter);
                                continue;
                            }

                            // replacementValue holds the value for the variable being read and
                            // variableDepth holds its depth, so the value stops applying once the
                            // reader gets back to that depth.
                            if (fdtXmlReader.IsStartElement(SetCooperateParamNodeName))
                            {
                                replacementValue = null;
                                string attNameStr = fdtXmlReader.GetAttribute(SetCooperateParamAttrName);
                                if (_cooperateParams.ContainsKey(attNameStr))
                                {
                                    replacementValue = _cooperateParams[attNameStr];
                                    // Example: a variable at depth 2 makes its fdt:Display child
                                    // at depth 3 be rewritten, and its end tag, which is back at
                                    // depth 2, clears the value.
                                    variableDepth = fdtXmlReader.Depth;
                                }
                            }
                            else if (fdtXmlReader.IsStartElement(SetCooperateParamValueNodeName))
                            {
                                if (replacementValue != null)
                                {
                                    // ReadNode consumes the whole fdt:Display element and leaves
                                    // the reader on the next node, which the next pass then
                                    // checks and copies like any other.
                                    XmlNode changeNode = xmlDoc.ReadNode(fdtXmlReader);
                                    foreach (XmlAttribute attribute in changeNode.Attributes)
                                    {
                                        if (SetCooperateParamValueAttrName == attribute.Name)
                                        {
                                            // An element has at most one "string" attribute, so
                                            // the loop stops at the first match.
                                            changeNode.Attributes[SetCooperateParamValueAttrName].Value = replacementValue;
                                            isUpdated = true;
                                            break;
                                        }
                                    }
                                    // Written with or without a "string" attribute, so no display is lost.
                                    fdtXmlWriter.WriteNode(changeNode.CreateNavigator(), true);
                                    isOnNextNode = true;
                                    continue;
                                }
                            }
                            else if (variableDepth > 0
                                && fdtXmlReader.Depth <= variableDepth)
                            {
                                // Leaving the variable's depth stops its value from reaching any
                                // later fdt:Display element.
                                replacementValue = null;
                                variableDepth = 0;
                            }
                            CopyXmlReaderNodeToXmlWriter(fdtXmlReader, fdtXmlWriter);
                        }
                        // Flushing ensures the StringBuilder holds the full output before the
                        // caller reads it.
                        fdtXmlWriter.Flush();
                    }
                }
            }

            return isUpdated;
        }

		/// <summary>
		/// Writes the reader's current node to the writer; node types without a case write nothing.
		/// </summary>
		private void CopyXmlReaderNodeToXmlWriter(XmlReader reader, XmlWriter writer)
		{
			switch (reader.NodeType)
			{
				case XmlNodeType.Element:
					writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
					writer.WriteAttributes(reader, true);
					// An empty element such as <a/> is closed at once, because no EndElement node
					// will follow it.
					if (reader.IsEmptyElement)
						writer.WriteEndElement();
					break;

				case XmlNodeType.Text:
					writer.WriteString(reader.Value);
					break;

				case XmlNodeType.Whitespace:
				case XmlNodeType.SignificantWhitespace:
					writer.WriteWhitespace(reader.Value);
					break;

				case XmlNodeType.CDATA:
					writer.WriteCData(reader.Value);
					break;
				case XmlNodeType.EntityReference:
					writer.WriteEntityRef(reader.Name);
					break;
				case XmlNodeType.ProcessingInstruction:
				case XmlNodeType.XmlDeclaration:
					writer.WriteProcessingInstruction(reader.Name, reader.Value);
					break;
				case XmlNodeType.Comment:
					writer.WriteComment(reader.Value);
					break;
				case XmlNodeType.EndElement:
					// A full end tag keeps an element that was written open and closed, such as
					// <a></a>, in that form.
					writer.WriteFullEndElement();
					break;
			}
		}

		/// <summary>
		/// A file is deleted only if its value differs from its key, lies under the temp path, ends
		/// in ".tmp" and exists. Errors are swallowed per entry, so one failure does not stop the
		/// remaining deletions.
		/// </summary>
		private void DeleteExecuteCooperateFile()
		{
			foreach (KeyValuePair<string, string> cooperateParam in _cooperateParams)
			{
				try
				{
					if (cooperateParam.Value == cooperateParam.Key) continue;
					string tempPath = Path.GetTempPath();
					if (!cooperateParam.Value.StartsWith(tempPath)) continue;
					if (!cooperateParam.Value.EndsWith(".tmp")) continue;
					if (File.Exists(cooperateParam.Value))
					{
						File.Delete(cooperateParam.Value);
					}
				}
				catch
				{
				}
			}
		}
		#endregion
	}
}
