using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Newtonsoft.Json.Linq;

namespace Core.Node
{
	/// <summary>
	/// The app's nodes, kept in memory and cached in nodestore.json in the app's files dir, which
	/// CoreApplication reads back at start.
	/// </summary>
	public class NodeStore
	{
		readonly List<INode> nodes = new List<INode>();
		readonly SemaphoreSlim cacheLock = new SemaphoreSlim(1, 1);

		static string CachePath => Path.Combine(Application.Context.FilesDir.AbsolutePath, "nodestore.json");

		public IEnumerable<INode> Tickets()
		{
			lock (nodes) return nodes.OfType<Voucher>().ToList();
		}

		/// <summary>
		/// Replaces nodes by ID and adds the new ones. With useTransaction either every node goes in or,
		/// when one has no ID, none of them.
		/// </summary>
		public void Add(IEnumerable<INode> newNodes, bool useTransaction = false)
		{
			lock (nodes)
			{
				List<INode> target = useTransaction ? nodes.ToList() : nodes;
				foreach (INode node in newNodes)
				{
					if (string.IsNullOrEmpty(node.ID))
					{
						throw new ArgumentException("A node without an ID can't be stored");
					}
					int index = target.FindIndex(n => n.ID == node.ID);
					if (index >= 0)
					{
						target[index] = node;
					}
					else
					{
						target.Add(node);
					}
				}
				if (useTransaction)
				{
					nodes.Clear();
					nodes.AddRange(target);
				}
			}
		}

		/// <summary>
		/// Activated vouchers whose expiry has passed are forced expired and leave app.ActivatedTickets.
		/// </summary>
		public void ExpireActivatedTickets(CoreApplication app)
		{
			DateTime now = DateTime.UtcNow;
			lock (nodes)
			{
				foreach (Voucher voucher in nodes.OfType<Voucher>().Where(v => !v.ForceExpired && v.Activated != DateTime.MinValue && v.Expiry != DateTime.MinValue && v.Expiry < now))
				{
					voucher.ForceExpired = true;
					app.ActivatedTickets.Remove(voucher.ID);
				}
			}
		}

		public void DeleteVouchersAndChildren(List<Voucher> vouchers)
		{
			HashSet<string> ids = new HashSet<string>(vouchers.Select(v => v.ID));
			lock (nodes)
			{
				// Grows the set by the children of the nodes in it until no more are found.
				bool found = true;
				while (found)
				{
					found = false;
					foreach (INode node in nodes.Where(n => n.ParentID != null && ids.Contains(n.ParentID)))
					{
						found |= ids.Add(node.ID);
					}
				}
				nodes.RemoveAll(n => ids.Contains(n.ID));
			}
		}

		public void DeleteAllTickets()
		{
			DeleteVouchersAndChildren(Tickets().Cast<Voucher>().ToList());
		}

		public async Task SaveToCache()
		{
			string json;
			lock (nodes) json = new JArray(nodes.Select(n => ((BaseNode)n).ToJson())).ToString();
			await cacheLock.WaitAsync();
			try
			{
				// Written aside and moved into place, so a start never reads a half-written cache.
				string partPath = CachePath + "." + Guid.NewGuid();
				await File.WriteAllTextAsync(partPath, json);
				File.Move(partPath, CachePath, true);
			}
			finally
			{
				cacheLock.Release();
			}
		}

		public void LoadFromCache()
		{
			if (File.Exists(CachePath))
			{
				Add(JArray.Parse(File.ReadAllText(CachePath)).Select(json => BaseNode.FromJson((JObject)json)));
			}
		}
	}
}
