namespace Torritix.RALTARIO.CLI.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    using System.IO;
    using Torritix.Obviria.Update;
    using Torritix.Obviria.FrameworkCore;

    /// <summary>
    /// Report Data
    /// </summary>
    [XmlRoot("updates")]
    public class ReportData
    {
        /// <summary>
        /// Filename
        /// </summary>
        private const string FILENAME = "DCUApplicableUpdates.xml";

        /// <summary>
        /// Version
        /// </summary>
        [XmlAttribute("version")]
        public string Version = "3.1.0";

        /// <summary>
        /// Schema Version
        /// </summary>
        [XmlAttribute("schemaVersion")]
        public string schemaVersion = "1.2";

        /// <summary>
        /// Updates
        /// </summary>
        [XmlElement("update")]
        public List<UpdateData> Updates = new List<UpdateData>();

        /// <summary>
        /// Save to file
        /// </summary>
        /// <param name="path">File path</param>
        public void SaveToFile(string path)
        {
            // The report file name is fixed, so the path argument is treated as a directory. An
            // existing report file there is replaced, because File.Create truncates it.
            string file = Path.Combine(path, FILENAME);

            //// Create the serializer targetting the current class object 
            //// so that the same properties are considered to be written
            //// and a file stream
            XmlSerializer serializer = new XmlSerializer(this.GetType());
            // The using block already disposes the stream, which flushes and closes it, so the
            // explicit Flush and Close calls are redundant.
            using (FileStream stream = System.IO.File.Create(file))
            {
                serializer.Serialize(stream, this);
                stream.Flush();
                stream.Close();
            }
        }

        /// <summary>
        /// Generate Report
        /// </summary>
        /// <param name="availableUpdates">Updates</param>
        /// <param name="path">Path</param>
        public void GenerateReport(List<TorritixUpdatePackageInfo> availableUpdates, string path)
        {
            // Entries are appended to the existing list, so calling this twice on the same
            // instance writes the updates from both calls into one report.
            availableUpdates.ForEach(update => Updates.Add(new UpdateData()
            {
                Category = update.Category.Name,
                Date = update.ReleaseDate,
                File = update.File,
                Name = update.Name,
                ReleaseID = update.ReleaseId,
                Type = update.ComponentType.Name,
                Urgency = update.Criticality.ToString(),
                Version = update.VendorVersion,
                Bytes = update.FileSize.ToString()
            }));

            //// Save the report
            this.SaveToFile(path);
        }
    }

    /// <summary>
    /// Update Data
    /// </summary>
    public class UpdateData
    {
        /// <summary>
        /// Release ID
        /// </summary>
        [XmlElement("release")]
        public string ReleaseID;

        /// <summary>
        /// Update Name
        /// </summary>
        [XmlElement("name")]
        public string Name;

        /// <summary>
        /// Update Version
        /// </summary>
        [XmlElement("version")]
        public string Version;

        /// <summary>
        /// Date
        /// </summary>
        [XmlElement("date")]
        public string Date;

        /// <summary>
        /// Urgency
        /// </summary>
        [XmlElement("urgency")]
        public string Urgency;

        /// <summary>
        /// Type
        /// </summary>
        [XmlElement("type")]
        public string Type;

        /// <summary>
        /// Category
        /// </summary>
        [XmlElement("category")]
        public string Category;

        /// <summary>
        /// File
        /// </summary>
        [XmlElement("file")]
        public string File;

        /// <summary>
        /// Size
        /// </summary>
        [XmlElement("bytes")]
        public string Bytes;
    }
}
