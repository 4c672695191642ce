/*
 * Accepts SketchUp analytics events as JSON, hands each one to AnalyzedEvent.Trigger, and answers
 * with the project id.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;

namespace RestApi
{
    public class AnalyticsController : ApiController
    {
        [HttpPost, Route("analytics/sketchup/{projectId}")]
        public async Task<string> PostSketchUpAnalytics(int projectId, HttpRequestMessage request)
        {
            try
            {
                string body = await request.Content.ReadAsStringAsync();
                var analyzedEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<AnalyzedEvent>(body);
                analyzedEvent.Trigger();
                return projectId.ToString();
            }
            catch 
            {
                // Any failure, such as malformed JSON, an empty body that deserializes to null, or
                // an error while triggering, becomes a 400 response.
                throw new HttpResponseException(HttpStatusCode.BadRequest);
            }
        }
    }
}
