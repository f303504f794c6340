using System;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using MS.Internal.Mita.Foundation;

namespace MS.Internal.Mita.MitaSpy
{
    /// <summary>
    ///  work item to extract app meta data and export to meta data file
    /// </summary>
    [Obsolete("Please use ExtractAppMetaDataWorkItem instead to do export", true)]
    public class ExportMetaDataToFileWorkItem : WorkItem
    {
        /// <summary>
        /// constructor
        /// </summary>
        public ExportMetaDataToFileWorkItem(MitaTreeView treeView, string metaDataFileName, WorkQueue queue)
            : base(queue)
        {
            // A null tree view or file name fails here instead of later inside Execute.
            Validate.ArgumentNotNull(treeView, "treeView");
            Validate.ArgumentNotNull(metaDataFileName, "metaDataFileName");
            this.treeView = treeView;
            this.metaDataFileName = metaDataFileName;
        } // ctor
        //---------------------

        protected override void Dispose(bool disposing)
        {
            // Clearing the fields drops the references to the tree view; Execute must not run
            // after Dispose.
            treeView = null;
            metaDataFileName = null;
            base.Dispose(disposing);
        } // Dispose

        MitaTreeView treeView;
        string metaDataFileName;

		/// <summary>
		/// Executes the export work item
		/// </summary>
        public override void Execute()
        {
            // Both file writing and reading MetaData run on the tree view's thread through Invoke,
            // which blocks until they finish.
            ThreadStart fn =
                delegate()

                {
                    // Create an XmlSerializer for the ApplicationMetaData type.
                    using (var stream = new StreamWriter(metaDataFileName, false))
                    {
                        // The serializer is built for ApplicationMetaDataType, so
                        // treeView.MetaData must be of that type or the serializer throws.
                        var serializer = new XmlSerializer(typeof(ApplicationMetaDataType));
                        // Use the Serialize method to store the object's state.
                        serializer.Serialize(stream.BaseStream, treeView.MetaData);
                    }
                };
            treeView.Invoke(fn);
        } // Execute
    } // Class ExportMetaDataToFileWorkItem
} // NS
