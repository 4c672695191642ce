/*
 * Talks to a hub HTTP service at a configurable base address, with one static method per endpoint.
 * GET methods return the response body as a string, and POST methods send a JSON-serialized
 * payload or a ready string and return nothing. Every method blocks on its task before returning.
 * Depending on the method, connection failures surface as one of three exception types. Only
 * GetCurrentUser looks at the HTTP status code; the other methods hand back or ignore whatever the
 * hub replies.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using RalveZo.Helix.Revit.Exceptions;
using RalveZo.Helix.Revit.Models.DWG;
using RalveZo.Helix.Revit.Models;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net;

namespace RalveZo.Helix.Revit
{
	/// <summary>
	/// Blocking wrappers over the local hub's HTTP API. Each call builds its own HttpClient,
	/// waits for the reply before returning and disposes the client.
	/// </summary>
	public static class HubService
	{
		// Hub endpoints
		static public string HubURI = "http://localhost:5000";

		/// <summary>
		/// Returns Hub's version number
		/// </summary>
		public static string GetHubVersion()
		{
			// HubURI is read each time a client is built, so changing it affects every later call.
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI),
			};

			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			HttpResponseMessage response;
			try
			{
				// The request is started inside Task.Run, so its continuations do not depend on
				// the caller's synchronization context while Wait blocks the calling thread.
				var responseTask = Task.Run(() => client.GetAsync("/version"));
				responseTask.Wait();
				response = responseTask.Result;
			}
			catch
			{
				// A failed request surfaces from Wait as an AggregateException. It is replaced
				// here by a plain Exception, and the original detail is dropped.
				throw new Exception("Cannot connect to hub.");
			}

			// Reading the body sits outside the try, so a failure here propagates as the raw
			// AggregateException. The body is returned whatever the status code is.
			var content = Task.Run(() => response.Content.ReadAsStringAsync());
			content.Wait();
			return content.Result;
		}

		public static void RevitFamilyTypesToHub(List<MappableRevitFamily> mappableRevitFamilies, string id)
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI)
			};
			try
			{
				var stringPayload = JsonConvert.SerializeObject(mappableRevitFamilies);
				// StringContent defaults to a text/plain UTF-8 content type, so the JSON is sent
				// without an application/json header. A non-success status does not throw, so only
				// transport errors reach the catch.
				var response = client.PostAsync("/projects/" + id + "/mapping/revittypes", new StringContent(stringPayload));
				response.Wait();
			}
			catch
			{
				// Constructing this exception already shows the dialog, before any caller catches
				// it.
				throw new HelixExceptionWithDialog("Cannot connect to hub. Please contact RalveZo support.");
			}
		}

		/// <summary>
		/// When no id is given, the mapping is posted to project "1".
		/// </summary>
		public static void DWGMappingToHub(DWGMapping mapping, string id = "1")
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI)
			};
			try
			{
				var stringPayload = JsonConvert.SerializeObject(mapping);
				var response = client.PostAsync("/projects/" + id + "/mapping/dwg", new StringContent(stringPayload));
				// Waiting lets a failed post reach the catch below.
				response.Wait();
			}
			catch
			{
				throw new Exception("Cannot connect to hub. Please ensure hub service is active to save mapping.");
			}
		}

		/// <summary>
		/// Returns the stored DWG mapping as raw JSON text, without parsing it.
		/// </summary>
		public static string GetDWGMappingString(string id)
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI),
			};

			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			HttpResponseMessage response;
			try
			{
				var responseTask = Task.Run(() => client.GetAsync("/projects/"+id+"/mapping/dwg"));
				responseTask.Wait();
				response = responseTask.Result;
			}
			catch
			{
				throw new Exception("Cannot connect to hub. Please ensure hub service is active to retrieve the mapping.");
			}

			var content = Task.Run(() => response.Content.ReadAsStringAsync());
			content.Wait();
			return content.Result;
		}


		public static string GetCurrentUser()
		{
			Task<HttpResponseMessage> getCurrentUser;
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI),
			};

			try
			{
				getCurrentUser = Task.Run(() => client.GetAsync("/users/me"));
				getCurrentUser.Wait();
			}
			catch
			{
				// Only connection failures land here; HTTP status codes are handled below.
				throw new HelixException("Cannot connect to hub. Please contact RalveZo support.");
			}

			// Only 200 returns a body. A 401 and every other status, including server errors,
			// raise the same not-authenticated HelixException.
			switch (getCurrentUser.Result.StatusCode)
			{
				case HttpStatusCode.Unauthorized:
					throw new HelixException("Current User is not authenticated. Please login and try again.");
				case HttpStatusCode.OK:
					return Task.Run(() => getCurrentUser.Result.Content.ReadAsStringAsync()).Result;
			}
			// If it's none of the above 
			throw new HelixException("Current User is not authenticated. Please login and try again.");
		}

		public static string ModelJsonStringByProjectId(string id)
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI),
			};

			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			HttpResponseMessage response;
			try
			{
				// Unlike GetHubVersion, this request is blocked on directly with Wait rather than
				// being started through Task.Run.
				var responseTask = client.GetAsync("/projects/" + id + "/model");
				responseTask.Wait();
				response = responseTask.Result;
			}
			catch
			{
				throw new HelixException("Cannot connect to hub. Please contact RalveZo support.");
			}

			var content = response.Content.ReadAsStringAsync();
			content.Wait();
			return content.Result;
		}

		/// <summary>
		/// Follows the same pattern as ModelJsonStringByProjectId, but against the project's whole
		/// mapping resource instead of its model.
		/// </summary>
		public static string GetMappingJsonStringByProjectId(string id)
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI),
			};

			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

			HttpResponseMessage response;
			try
			{
				var responseTask = client.GetAsync("/projects/" + id + "/mapping");
				responseTask.Wait();
				response = responseTask.Result;
			}
			catch
			{
				throw new HelixException("Cannot connect to hub. Please contact RalveZo support.");
			}

			var content = response.Content.ReadAsStringAsync();
			content.Wait();
			return content.Result;
		}

		public static void PostExportData(string id, string modelString)
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI)
			};
			try
			{
				// modelString is sent exactly as given, with no serialization, so the caller must
				// supply the finished body.
				var response = client.PostAsync("/projects/" + id + "/model/revitexport", new StringContent(modelString));
				response.Wait();
			}
			catch
			{
				throw new HelixExceptionWithDialog("Cannot connect to hub. Please contact RalveZo support.");
			}
		}

		public static string GetImportStatus(string id)
		{
			// No Accept header is set here, unlike the other GET methods.
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI),
			};

			HttpResponseMessage response;
			try
			{
				var responseTask = client.GetAsync("/projects/" + id + "/model/revitimport/status");
				responseTask.Wait();
				response = responseTask.Result;
			}
			catch
			{
				throw new HelixException("Cannot connect to hub. Please contact RalveZo support.");
			}

			var content = response.Content.ReadAsStringAsync();
			content.Wait();
			return content.Result;
		}

		public static void PostRevitLevels(string id, List<HelixLevel> helixLevels)
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI)
			};
			try
			{
				// The list is serialized as a JSON array; an empty list is sent as an empty array.
				var stringPayload = JsonConvert.SerializeObject(helixLevels);
				var response = client.PostAsync("/projects/" + id + "/model/levels", new StringContent(stringPayload));
				response.Wait();
			}
			catch
			{
				throw new HelixExceptionWithDialog("Cannot connect to hub. Please contact RalveZo support.");
			}
		}

		public static void PostImportStatus(string id, List<HelixElementStatus> importStatuses)
		{
			using var client = new HttpClient
			{
				BaseAddress = new Uri(HubURI)
			};
			try
			{
				// Each element status in the list becomes one entry of the posted JSON array.
				var stringPayload = JsonConvert.SerializeObject(importStatuses);
				var response = client.PostAsync("/projects/" + id + "/model/revitimport/status", new StringContent(stringPayload));
				response.Wait();
			}
			catch
			{
				throw new HelixExceptionWithDialog("Cannot connect to hub. Please contact RalveZo support.");
			}
		}
	}
}
