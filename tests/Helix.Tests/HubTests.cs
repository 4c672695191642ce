/*
 * Exercises the hub's REST routes over plain HTTP through Hub, which starts the service once and
 * shares it among tests that run one at a time. Tests clear a stored file with Hub.Forget where an
 * earlier run could leave data, then post JSON and read it back, check the status codes and read
 * the last analytics event the hub recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Helix.Tests
{
    public class HubTests
    {
        [Fact]
        public void VersionAnswers281()
        {
            Assert.Equal("2.8.1", Hub.Get("version"));

            // A request that names another site as its Origin must get no
            // Access-Control-Allow-Origin header back, so the hub grants no cross-origin access.
            var foreign = new HttpRequestMessage(HttpMethod.Get, "version");
            foreign.Headers.Add("Origin", "http://example.com");
            Assert.False(Hub.Client.SendAsync(foreign).Result.Headers.Contains("Access-Control-Allow-Origin"));
        }

        [Fact]
        public void ProjectDataPostedComesBackAndUnwrittenIsEmpty()
        {
            // Deleting the stored file first makes the read below see the hub's answer for data
            // never written, which is an empty string rather than an error.
            Hub.Forget("revittypes");
            Assert.Equal("", Hub.Get("projects/1/mapping/revittypes"));

            var posted = Hub.Post("projects/3/mapping/revittypes", "[{\"FamilyName\":\"Basic Wall\"}]");
            // The post answers with the route's project id as a JSON string, and the next read
            // returns the posted body unchanged.
            Assert.Equal("\"3\"", posted.Content.ReadAsStringAsync().Result);
            Assert.Equal("[{\"FamilyName\":\"Basic Wall\"}]", Hub.Get("projects/3/mapping/revittypes"));
        }

        [Fact]
        public void DataThatCannotBeWrittenIsNotReportedAsStored()
        {
            Hub.Forget("revitlevels");
            // A directory sitting at the levels file's path makes the hub's write fail; finally
            // removes it so later tests can store levels again.
            var blocked = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RalveZo", "Helix", "revitlevels.hlx"));
            try
            {
                Assert.False(Hub.Post("projects/1/model/levels", "[]").IsSuccessStatusCode);
            }
            finally
            {
                blocked.Delete();
            }
        }

        [Fact]
        public void SketchUpAnalyticsEventReachesTheClient()
        {
            var response = Hub.Post("analytics/sketchup/7",
                "{\"AppName\":\"Helix\",\"AppVersion\":\"2.8\",\"ProgramName\":\"SketchUp\",\"ProgramVersion\":\"2023\",\"Category\":\"Export\",\"Description\":\"Model sent\",\"IsButton\":true}");

            Assert.Equal("\"7\"", response.Content.ReadAsStringAsync().Result);
            // The analytics client lives in the hub's own domain, so LastAnalyticsEvent reads it
            // there through a callback.
            var tracked = Hub.LastAnalyticsEvent;
            Assert.Equal("Export", tracked.category);
            // The posted Description reaches the event inside its action text, as the EDescription
            // field.
            Assert.Contains("\"EDescription\":\"Model sent\"", tracked.action);
        }

        [Fact]
        public void AnalyticsWithoutAnEventIsABadRequest()
        {
            // A body that is not valid JSON yields 400, not a stored event.
            Assert.Equal(HttpStatusCode.BadRequest, Hub.Post("analytics/sketchup/7", "{not json").StatusCode);
        }
    }
}
