/*
 * Serves a version string and stores project data as plain files. Each GET route reads one named
 * file, and each POST route overwrites that file with the raw request body. Every route maps to a
 * fixed file name, and both private helpers build the same path from it, so a POST followed by a
 * GET on the same route returns the posted text unchanged. The project id in the route is not part
 * of the path, so all ids share one file per route; POSTs only echo the id back. Failed reads
 * yield an empty body, while failed writes fail the request.
 */
using Helix.Hub;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

namespace Helix.Hub
{
    public class ProjectsController : ApiController
    {
        /// <summary>
        /// Returns a fixed version text as the body; no file is read.
        /// </summary>
        [HttpGet, Route("version")]
        public async Task<HttpResponseMessage> GetVersion()
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent("2.8.1", Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Reads the file named model. The string id is not used, so any id returns the same
        /// content, and a missing file gives an empty body.
        /// </summary>
        [HttpGet, Route("projects/{id}/model")]
        public async Task<HttpResponseMessage> GetModelData(string id)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("model"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Replaces the whole model file with the body text as received, without parsing it, then
        /// returns the route id as text. The GET on the same path reads this file back.
        /// </summary>
        [HttpPost, Route("projects/{id}/model")]
        public async Task<string> PostModelData(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("model", body);

            return id.ToString();
        }

        /// <summary>
        /// Returns the revitexport file, or an empty body if it cannot be read.
        /// </summary>
        [HttpGet, Route("projects/{id}/model/revitexport")]
        public async Task<HttpResponseMessage> GetRevitExportData(int id, HttpRequestMessage request)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("revitexport"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Overwrites the revitexport file with the raw body; the previous content is lost.
        /// </summary>
        [HttpPost, Route("projects/{id}/model/revitexport")]
        public async Task<string> PostRevitExportData(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("revitexport", body);

            return id.ToString();
        }

        /// <summary>
        /// Returns the stored import status text from revitimportstatus, or an empty body if
        /// nothing has been posted yet.
        /// </summary>
        [HttpGet, Route("projects/{id}/model/revitimport/status")]
        public async Task<HttpResponseMessage> GetRevitImportStatus(int id, HttpRequestMessage request)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("revitimportstatus"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Stores the posted import status unchanged in revitimportstatus, for the matching GET to
        /// return.
        /// </summary>
        [HttpPost, Route("projects/{id}/model/revitimport/status")]
        public async Task<string> PostRevitImportStatus(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("revitimportstatus", body);

            return id.ToString();
        }

        /// <summary>
        /// Follows the same pattern as the Revit import status, backed by the sketchupimportstatus
        /// file.
        /// </summary>
        [HttpGet, Route("projects/{id}/model/sketchupimport/status")]
        public async Task<HttpResponseMessage> GetSketchupImportStatus(int id, HttpRequestMessage request)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("sketchupimportstatus"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Overwrites sketchupimportstatus with the raw body.
        /// </summary>
        [HttpPost, Route("projects/{id}/model/sketchupimport/status")]
        public async Task<string> PostSketchupImportStatus(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("sketchupimportstatus", body);

            return id.ToString();
        }

        /// <summary>
        /// Reads the mapping file; like the model route, it takes the id as a string and ignores
        /// it.
        /// </summary>
        [HttpGet, Route("projects/{id}/mapping")]
        public async Task<HttpResponseMessage> GetMappingData(string id)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("mapping"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Replaces the mapping file. The revittypes and dwg sub-routes use their own files, so
        /// posting here leaves them unchanged.
        /// </summary>
        [Route("projects/{id}/mapping")]
        [HttpPost]
        public async Task<string> PostMappingData(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("mapping", body);

            return id.ToString();
        }

        /// <summary>
        /// Returns the revittypes file, which is separate from the mapping file despite the nested
        /// route.
        /// </summary>
        [Route("projects/{id}/mapping/revittypes")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetRevitTypeData(int id, HttpRequestMessage request)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("revittypes"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Overwrites revittypes with the raw body.
        /// </summary>
        [Route("projects/{id}/mapping/revittypes")]
        [HttpPost]
        public async Task<string> PostRevitTypeData(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("revittypes", body);

            return id.ToString();
        }

        /// <summary>
        /// Returns the file named dwgmapping, or an empty body when it cannot be read.
        /// </summary>
        [Route("projects/{id}/mapping/dwg")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetDWGMappingData(int id, HttpRequestMessage request)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("dwgmapping"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Overwrites dwgmapping with the raw body.
        /// </summary>
        [Route("projects/{id}/mapping/dwg")]
        [HttpPost]
        public async Task<string> PostDWGMappingData(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("dwgmapping", body);

            return id.ToString();
        }

        /// <summary>
        /// Levels sit under the model route but are kept in their own file, revitlevels.
        /// </summary>
        [Route("projects/{id}/model/levels")]
        [HttpGet]
        public async Task<HttpResponseMessage> GetRevitLevels(int id, HttpRequestMessage request)
        {
            HttpResponseMessage resp = new HttpResponseMessage();
            resp.Content = new StringContent(await ReadStringFromHelixFile("revitlevels"), Encoding.UTF8, "application/json");

            return resp;
        }

        /// <summary>
        /// Overwrites revitlevels with the raw body.
        /// </summary>
        [Route("projects/{id}/model/levels")]
        [HttpPost]
        public async Task<string> PostRevitLevels(int id, HttpRequestMessage request)
        {
            var body = await request.Content.ReadAsStringAsync();
            WriteStringToHelixFile("revitlevels", body);

            return id.ToString();
        }


        // Helper methods

        private void WriteStringToHelixFile(string filename, string content)
        {
            // Uses the machine-wide application-data folder, so the path does not depend on which
            // account runs the service.
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Builds the path as the data folder, two fixed subfolders and filename plus .hlx; for
            // filename "model" the file is model.hlx, the same path the reader builds.
            var filepath = Path.Combine(appData, "RalveZo", "Helix", filename + ".hlx");
            try
            {
                // Creates the folders on the first write and does nothing when they already exist;
                // without them, WriteAllText would fail.
                Directory.CreateDirectory(Path.GetDirectoryName(filepath));
                // Replaces any existing content entirely; nothing is merged or appended.
                File.WriteAllText(filepath, content);
            }
            catch
            {
                // A write error fails the request, so the client is not told the data was stored.
                throw;
            }
        }

        private async Task<string> ReadStringFromHelixFile(string filename)
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Must match the writer's path exactly, or GETs would not find what POSTs stored.
            var filepath = Path.Combine(appData, "RalveZo", "Helix", filename + ".hlx");
            // Any failure, including a file that does not exist before the first POST, is
            // swallowed and turns into an empty string.
            try
            {
                using (var reader = new StreamReader(filepath))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch
            { }

            // Reached only after an exception; the caller then sends this empty string as a
            // JSON-typed body.
            return "";
        }
    }
}
