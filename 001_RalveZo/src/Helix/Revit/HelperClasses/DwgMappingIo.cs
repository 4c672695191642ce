/*
 * Saves and loads a DWGMapping as indented JSON at the one file path given to the constructor.
 * Import turns any read or parse failure into a new DWGMapping, and Export turns any write failure
 * into false, so neither method throws to its caller.
 */
using RalveZo.Helix.Revit.Models.DWG;
using Newtonsoft.Json;
using System.IO;

namespace RalveZo.Helix.Revit.HelperClasses
{
    public class DwgMappingIo
    {
        private string filePath;

        public DwgMappingIo(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// A missing file and malformed JSON both end in the catch, so the caller gets a fresh
        /// mapping and can't tell which failure happened.
        /// </summary>
        public DWGMapping Import()
        {
            try
            {
                var json = ReadFile(this.filePath);

                return JsonConvert.DeserializeObject<DWGMapping>(json);
            }
            catch
            {
                return new DWGMapping();
            }
        }

        /// <summary>
        /// Overwrites the whole file, returning true only after the write completes.
        /// </summary>
        public bool Export(DWGMapping mapping)
        {
            try
            {
                var mappingAsJson = JsonConvert.SerializeObject(mapping, Formatting.Indented);

                File.WriteAllText(this.filePath, mappingAsJson);

                return true;
            }
            catch
            {
                return false;
            }
        }

        private string ReadFile(string filepath)
        {
            //Open the file for reading
            using (StreamReader streamReader = new StreamReader(filepath))
            {
                return streamReader.ReadToEnd();
            }
        }
    }
}
