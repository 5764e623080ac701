/*
 * Receives the progress callbacks of a topology import or export and mirrors them in a progress
 * form; for an export it also serializes the collected data to an XML file. ExportStart or
 * ImportStart must run first, because Start resets the error text and computes the per-node share
 * of the bar that later calls use. Each node callback then either advances the count or adds to
 * one shared error message. End then shows that message or finishes the work, sets the result and
 * closes the form. Node callbacks return false on cancellation, a null item or an error.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Fdt.Frame.ImportExport;

namespace OEMFDTContainer.Controls
{
    using OEMFDTContainer.Runtime;
    using OEMFDTContainer.Runtime.Exceptions;    

    public class ImportExport : ITopologyExportProgress, ITopologyImportProgress
    {
        // --------------------------------------------------------
        // Member variable

        // Import limit
        const int ImportMax = 200;

        // Used for progress reports
        private ImportExportProgressForm m_progressForm;
        /// <summary>
        /// Total node count, taken from the start callback and used as the denominator shown on the
        /// form.
        /// </summary>
        private int m_TotalTargets = 0;
        /// <summary>
        /// Number shown as the current node; Start sets it to 1 and each completed node adds one.
        /// </summary>
        private int m_ProcessCount = 0;
        /// <summary>
        /// Percent of the bar per node, 100 divided by the total; for example, 8 nodes give 12.5,
        /// so a count of 3 shows (int)37.5 = 37.
        /// </summary>
        private double m_ProgressOne = 0;

        // Used for error reports
        private string m_strErrorMessage = "";

        // --------------------------------------------------------
        // public variable
        public string strFilePath = "";
        
        // --------------------------------------------------------
        // Constructor
        public ImportExport(ITopology tp, ImportExportProgressForm progressForm)
        {
            // Every callback writes to the form, so a missing form is rejected at construction
            // rather than failing in the middle of a run.
            if (null == progressForm)
            {
                throw new Exception("progressForm Instance Error");
            }

            m_progressForm = progressForm;
            m_strErrorMessage = "";
            m_TotalTargets = 0;
        }
        
        // --------------------------------------------------------
        // Operate method of here after(Export)
        public bool ExportStart(int numberOfNodesToExport)
        {
            // Progress success
            return this.Start(numberOfNodesToExport);
        }
        /// <summary>
        /// Ignores the node and its export data and only advances progress; the full export arrives
        /// later in ExportEnd.
        /// </summary>
        public bool ExportedNode(ITopologyNode topologyNode, IDTMListItem dtmListItem, DtmNode dtmExportData)
        {
            // Progress success
            return OneComplete(dtmListItem);
        }
        /// <summary>
        /// The file is written only if the run was not cancelled and no node error was recorded;
        /// see End.
        /// </summary>
        public void ExportEnd(TopologyImportExport exportData)
        {
            // End export
            this.End(exportData);
        }

        /// <summary>
        /// write to XML file from "DTM node list"
        /// </summary>
        private void EndExportProcess(TopologyImportExport exportData)
        {
            // strFilePath must be set before ExportEnd. An empty or invalid path makes FileStream
            // throw, which lands in the catch below. FileMode.Create overwrites an existing file.
            try
            {
                // Open file
                using (FileStream fileStream = new FileStream(strFilePath, FileMode.Create, FileAccess.Write))
                {
                    // Write setting
                    XmlWriterSettings writerSettings = new XmlWriterSettings();                        // XMLWriter settings object
                    // The true argument makes UTF8Encoding write a byte order mark at the start of
                    // the file.
                    Encoding utf8 =  new UTF8Encoding(true);                                    // UTF-8
                    writerSettings.Encoding = utf8;                                                    // Output encoding
                    writerSettings.NewLineChars = "\r\n";
                    using (var writer = XmlWriter.Create(fileStream, writerSettings))
                    {
                        // Until a topology node resolves, serialization is failed.
                        // the solution of solve(detailed https://connect.microsoft.com/VisualStudio/feedback/details/539178)
                        // Serializer settings
                        var dtcKnownTypes = new[] { typeof(Fdt.Dtm.DeviceTypeInfo) };
                        // Serialization
                        var serializer = new DataContractSerializer(typeof(TopologyImportExport), dtcKnownTypes);
                        // Serialize
                        serializer.WriteObject(writer, exportData);
                    }
                }
            }
            catch (Exception exc)
            {
                // Marking the result as Exception here keeps End from later replacing it with
                // Success.
                m_progressForm.requestResult = ImportExportRequestResult.Exception;
                m_progressForm.ShowMessage(ImportExportProgressForm.MessageCode.Exception, exc.Message);
            }
        }

        /// <summary>
        /// Builds the error text as name-TAG, then the DTMID, each on its own line, and Error
        /// appends the exception. When DTMTypeInfo is set, its name replaces any text already
        /// collected; otherwise these lines are appended to it. Every node error returns false.
        /// </summary>
        public bool ExportNodeError(ITopologyNode topologyNode, IDTMListItem dtmListItem, RuntimeFrameException occurredException)
        {
            if (null != dtmListItem.DTMTypeInfo)
            {
                m_strErrorMessage = dtmListItem.DTMTypeInfo.Name;
            }
            m_strErrorMessage = m_strErrorMessage + '-' + dtmListItem.TAG + Environment.NewLine;
            m_strErrorMessage = m_strErrorMessage + dtmListItem.DTMID.ToString() + Environment.NewLine;
            this.Error(occurredException);

            return false;
        }

        // --------------------------------------------------------
        // Operate method of here after(Import)
        public bool ImportStart(int numberOfNodesToImport)
        {
            // --------------------------
            // Import abnormality (number)

            // 0 < import cont <= 200
            if ((0 >= numberOfNodesToImport) || (ImportMax < numberOfNodesToImport))
            {
                // error
                m_progressForm.requestResult = ImportExportRequestResult.Error;
                // display message (error)
                if(0 >= numberOfNodesToImport)
                {
                    // A count of 0 or less reports that there is nothing to import; the else
                    // branch covers counts above ImportMax, for example 201. Both branches set
                    // Error and close the form before any progress is shown.
                    m_progressForm.ShowMessage(ImportExportProgressForm.MessageCode.NothingDTM, "");
                }
                else
                {
                    m_progressForm.ShowMessage(ImportExportProgressForm.MessageCode.ExceedMax, "");
                }
                // close form
                m_progressForm.CloseForm();
                
                // Progress exception
                return false;
            }

            // Only counts from 1 to ImportMax reach Start here; ExportStart forwards its count
            // without this range check.
            return this.Start(numberOfNodesToImport);
        }
        /// <summary>
        /// Ignores the import data and the created node, and only advances progress for the list
        /// item.
        /// </summary>
        public bool ImportedNode(DtmNode importData, ITopologyNode importedNode, IDTMListItem dtmListItem)
        {
            // Progress success
            return OneComplete(dtmListItem);
        }

        /// <summary>
        /// No data is passed, so End writes no file for an import and only finishes progress and
        /// sets the result.
        /// </summary>
        public void ImportEnd()
        {
            // End import
            this.End();
        }

        /// <summary>
        /// Unlike the export path, this always replaces any earlier error text with this node's
        /// name, GUI label and tag before adding the exception.
        /// </summary>
        public bool ImportNodeError(DtmNode importData, string dtmTag, TypeInfoProvider dtmInfo, RuntimeFrameException occurredException)
        {
            m_strErrorMessage = dtmInfo.Name + '-' + importData.DtmSystemGuiLabel + Environment.NewLine;
            m_strErrorMessage = m_strErrorMessage + importData.DtmSystemTag.ToString() + Environment.NewLine;
            this.Error(occurredException);

            return false;
        }
        
        // --------------------------------------------------------
        // Variety process (private)
        #region variety process
        private bool Start(int iAllCount)
        {
            // Counting starts at 1, so the first node is shown as in progress at once; for
            // example, with 4 nodes the share is 25 and the form first shows 1 of 4 at 25%.
            bool bRet = true;

            try
            {
                // Initialize member variables
                m_strErrorMessage = "";
                m_TotalTargets = iAllCount;
                m_ProgressOne = 100 / (double)m_TotalTargets;
                m_ProcessCount = 1;

                // First write
                m_progressForm.UpdateProgress(m_ProcessCount, m_TotalTargets, (int)(m_ProgressOne * m_ProcessCount));
            }
            catch (Exception ex)
            {
                m_progressForm.requestResult = ImportExportRequestResult.Exception;
                m_progressForm.ShowMessage(ImportExportProgressForm.MessageCode.Exception, ex.Message);
                bRet = false;
                m_progressForm.CloseForm();
            }

            return bRet;
        }
        /// <summary>
        /// Returns false without advancing when the form reports cancellation or the item is null.
        /// Otherwise it adds one to the count and moves the bar by one share.
        /// </summary>
        private bool OneComplete(IDTMListItem dtmListItem)
        {
            bool bRet = true;

            try
            {
                if (true == m_progressForm.CancelStatus)
                {
                    return false;
                }

                if (null == dtmListItem)
                {
                    return false;
                }

                m_ProcessCount++;
                m_progressForm.UpdateProgress(m_ProcessCount, m_TotalTargets,(int)(m_ProgressOne * m_ProcessCount));
            }
            catch (Exception ex)
            {
                // Unlike Start, a failure here reports the exception but leaves the form open.
                m_progressForm.requestResult = ImportExportRequestResult.Exception;
                m_progressForm.ShowMessage(ImportExportProgressForm.MessageCode.Exception, ex.Message);
                bRet = false;
            }
            return bRet;
        }
        
        /// <summary>
        /// Export and Import process end method
        /// </summary>
        /// <param name="exportData">exportData</param>
        private void End(TopologyImportExport exportData = null)
        {
            // A cancelled run skips the message, the file write and the final progress update, but
            // still sets the result and closes the form.
            if (false == m_progressForm.CancelStatus)
            {
                // Any recorded node error suppresses the export file entirely. Only a run without
                // errors writes the file and fills the bar to 100%.
                if (string.Empty != m_strErrorMessage)
                {
                    m_progressForm.ShowMessage(ImportExportProgressForm.MessageCode.Exception, m_strErrorMessage);
                }
                else
                {
                    // exportData is null for imports, so only exports write a file.
                    if (null != exportData)
                    {
                        EndExportProcess(exportData);
                    }

                    // Last write
                    m_progressForm.UpdateProgress(m_TotalTargets, m_TotalTargets, 100);
                }
            }

            // set result
            if (ImportExportRequestResult.None == m_progressForm.requestResult)
            {
                // Only a result still at None becomes Success; any value set earlier, such as
                // Error or Exception, is kept.
                m_progressForm.requestResult = ImportExportRequestResult.Success;
            }

            // close form
            m_progressForm.CloseForm();
        }

        /// <summary>
        /// Import and Export exception process
        /// </summary>
        /// <param name="occurredException">exception data</param>
        private void Error(RuntimeFrameException occurredException)
        {
            // excption InnerException is existing ?
            if (null != occurredException.InnerException)
            {
                // The inner message comes first on its own line, followed by the outer message.
                // Both are appended to the node text that End later shows.
                m_strErrorMessage = m_strErrorMessage + occurredException.InnerException.Message + System.Environment.NewLine;
            }

            // even a case where InnerException was not set up, it has an exception message.
            m_strErrorMessage = m_strErrorMessage + occurredException.Message;

            // Recording Exception now makes End keep this result instead of setting Success.
            m_progressForm.requestResult = ImportExportRequestResult.Exception;
        }

        #endregion
    }
}
