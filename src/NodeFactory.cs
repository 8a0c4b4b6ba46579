using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Core.Node;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Core
{
	/// <summary>
	/// Talks to the app's server at the address in the settings asset, sending the stored AuthHeader
	/// (or the runtime one) and reading back JSON nodes. Callbacks run off the UI thread.
	/// </summary>
	public static class NodeFactory
	{
		static readonly HttpClient httpClient = new HttpClient();

		static async Task<List<INode>> Request(Activity activity, string path, object body)
		{
			CoreApplication app = (CoreApplication)activity.Application;
			HttpRequestMessage request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, app.ServerAddress + path);
			string authHeader = Settings.GetSetting(activity, "AuthHeader");
			if (string.IsNullOrEmpty(authHeader))
			{
				authHeader = app.RuntimeAuthHeader;
			}
			if (!string.IsNullOrEmpty(authHeader))
			{
				request.Headers.TryAddWithoutValidation("Authorization", authHeader);
			}
			if (body != null)
			{
				request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
			}
			HttpResponseMessage response = await httpClient.SendAsync(request);
			response.EnsureSuccessStatusCode();
			return JArray.Parse(await response.Content.ReadAsStringAsync()).Select(json => BaseNode.FromJson((JObject)json)).ToList();
		}

		internal static void Send(Activity activity, string path, object body, Action<List<INode>> onDone, Action<Exception> onError)
		{
			Task.Run(async () =>
			{
				try
				{
					onDone(await Request(activity, path, body));
				}
				catch (Exception ex)
				{
					onError(ex);
				}
			});
		}

		/// <summary>
		/// Downloads the vouchers changed since ClientActions.LastTicketDownloadTimeStamp into the store
		/// and moves the timestamp on to the time of this request.
		/// </summary>
		public static void FetchAndStoreVouchers(Activity activity, NodeStore store, Action onDone, bool useTransaction = true, Action<Exception> onError = null)
		{
			CoreApplication app = (CoreApplication)activity.Application;
			DateTime requested = DateTime.UtcNow;
			string since = Uri.EscapeDataString(app.ClientActions.LastTicketDownloadTimeStamp.ToString("o"));
			Send(activity, "vouchers?since=" + since, null, vouchers =>
			{
				store.Add(vouchers, useTransaction);
				app.ClientActions.LastTicketDownloadTimeStamp = requested;
				onDone();
			}, ex =>
			{
				Utilities.ConsoleLog(ex.Message);
				onError?.Invoke(ex);
			});
		}

		/// <summary>
		/// Reports an activation. The answer is handed on on the UI thread: its caller changes
		/// app.ActivatedTickets, which the UI thread changes too.
		/// </summary>
		public static void ActivateServerTicket(Activity activity, Dictionary<string, string> ticket, Action<IEnumerable<INode>> onDone)
		{
			Send(activity, "activate", ticket, nodes => activity.RunOnUiThread(() => onDone(nodes)), ex => Utilities.ConsoleLog(ex.Message));
		}

		/// <summary>
		/// Posts the app's form values to the part URI and answers the nodes it returns.
		/// </summary>
		public static void FetchNodesWithPartUri(Activity activity, string partUri, Action<IEnumerable<INode>> onDone, Action<Exception> onError)
		{
			Dictionary<string, string> formValues = new Dictionary<string, string>(((CoreApplication)activity.Application).FormValues);
			Send(activity, partUri, formValues, onDone, onError);
		}
	}

	public static class NavigationProcessor
	{
		/// <summary>
		/// Asks the server for the node that the nav action names, stores the nodes it returns and
		/// calls back with the first one's ID.
		/// </summary>
		public static void GetNodeIDForNavAction(Dictionary<string, string> navAction, Activity activity, Action<string> onNodeID)
		{
			NodeFactory.Send(activity, "navaction", navAction, nodes =>
			{
				((CoreApplication)activity.Application).NodeStore.Add(nodes);
				if (nodes.Count > 0)
				{
					onNodeID(nodes[0].ID);
				}
			}, ex => Utilities.ConsoleLog(ex.Message));
		}
	}
}
