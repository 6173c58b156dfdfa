/*
 * Holds a set of files (server path, client URL, and each file's name, primary flag, type and
 * pending action) and converts it to and from an XML string. Serialize writes a FileXml root with
 * ServerPath, ClientUrl and a Files element that holds one File element per entry. Each File
 * element carries the name as text and the other values as attributes. Deserialize reads that same
 * layout back, and Clone copies an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ALTAVEX.Silverlight.FileUpload
{
    public enum FileType
    {
        Local, Reference
    }

    public enum FileAction
    {
        Save, Delete
    }

    public class FileData
    {
        public string FileName { get; set; }
        public bool IsPrimary { get; set; }
        public FileType FileType { get; set; }
        public FileAction FileAction { get; set; }
    }

    public class FileXml
    {
        /// <summary>
        /// Created once per instance; Files exposes this list with no setter, so callers add to it
        /// in place, and only Clone replaces it.
        /// </summary>
        private List<FileData> files = new List<FileData>();
        public string ServerPath { get; set; }
        public string ClientUrl { get; set; }
        public List<FileData> Files { get {return files;} } 

        public FileXml()
        {
        }

        public FileXml(string serverPath, string clientUrl)
        {
            this.ServerPath = serverPath;
            this.ClientUrl = clientUrl;
        }

        public static string Serialize(FileXml fileXml)
        {
            XElement root = new XElement("FileXml",
                new XElement("ServerPath", fileXml.ServerPath),
                new XElement("ClientUrl", fileXml.ClientUrl)
            );

            XElement files = new XElement("Files");
            root.Add(files);

            // Each entry becomes one File element; XAttribute writes the bool as "true"/"false"
            // and the enums as their member names, which Deserialize parses back.
            foreach (FileData fileData in fileXml.Files)
                files.Add(new XElement("File",
                    new XAttribute("IsPrimary", fileData.IsPrimary),
                    new XAttribute("FileType", fileData.FileType),
                    new XAttribute("FileAction", fileData.FileAction),
                    new XText(fileData.FileName)));

            XDocument document = new XDocument();
            document.Add(root);
            
            return document.ToString();
        }

        public static FileXml Deserialize(string fileXml)
        {
            FileData file;
            FileXml result = new FileXml();

            // If ServerPath, ClientUrl or Files is missing, Element returns null, so the Value
            // access throws rather than leaving a default.
            XDocument deserialized = XDocument.Parse(fileXml);

            result.ServerPath = deserialized.Root.Element("ServerPath").Value;
            result.ClientUrl = deserialized.Root.Element("ClientUrl").Value;
            
            foreach (XElement element in deserialized.Root.Element("Files").Elements("File"))
            {
                file = new FileData();
                // bool.Parse ignores case, so "True" and "true" both read as true.
                file.IsPrimary = bool.Parse(element.Attribute("IsPrimary").Value);
                // Enum parsing is case-insensitive here, so "reference" and "Reference" both give
                // FileType.Reference.
                file.FileType = (FileType)Enum.Parse(typeof(FileType), element.Attribute("FileType").Value, true);
                file.FileAction = (FileAction)Enum.Parse(typeof(FileAction), element.Attribute("FileAction").Value, true);
                file.FileName = element.Value;
                result.Files.Add(file);
            }
            
            return result;
        }

        public FileXml Clone()
        {
            FileXml clone = new FileXml();
            clone.ServerPath = this.ServerPath;
            clone.ClientUrl = this.ClientUrl;
            // ToList gives the clone its own list, so adding or removing entries leaves the
            // original untouched, but both lists hold the same FileData instances.
            clone.files = this.files.ToList();

            return clone;
        }
    }
}
