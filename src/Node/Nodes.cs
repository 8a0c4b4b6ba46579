using System;
using System.Collections.Generic;
using System.Linq;
using mobi.velrivo.utilities;
using Newtonsoft.Json.Linq;

namespace Core
{
	/// <summary>
	/// A node of the app's tree as the server sends it: raw string fields (read through the indexer),
	/// tags, and the ID of its parent, which tells the store its children.
	/// </summary>
	public interface INode
	{
		string ID { get; }
		string ParentID { get; }
		string Name { get; }
		string Subtitle { get; }
		Dictionary<string, string> Tags { get; }
		bool HasTags();
		string this[string field] { get; set; }
	}
}

namespace Core.Node
{
	public class BaseNode : INode
	{
		readonly Dictionary<string, string> fields = new Dictionary<string, string>();

		public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();
		public string ID => this["ID"];
		public string ParentID => this["ParentID"];
		public string Name => this["Name"];
		public string Subtitle => this["Subtitle"];

		public string this[string field]
		{
			get { return fields.TryGetValue(field, out string value) ? value : null; }
			set { fields[field] = value; }
		}

		public bool HasTags()
		{
			return Tags.Count > 0;
		}

		/// <summary>
		/// The "Type" field picks the class; every other field but "Tags" is kept as a string.
		/// </summary>
		public static INode FromJson(JObject json)
		{
			string type = (string)json["Type"];
			BaseNode node = type == "Voucher" ? new Voucher() : type == "Image" ? new Media.Image() : type == "TextBox" ? new FormControls.TextBox() : new BaseNode();
			foreach (JProperty field in json.Properties())
			{
				if (field.Name == "Tags")
				{
					foreach (JProperty tag in ((JObject)field.Value).Properties())
					{
						node.Tags[tag.Name] = (string)tag.Value;
					}
				}
				else
				{
					node[field.Name] = (string)field.Value;
				}
			}
			return node;
		}

		public JObject ToJson()
		{
			JObject json = JObject.FromObject(fields);
			json["Tags"] = JObject.FromObject(Tags);
			return json;
		}
	}

	public class Voucher : BaseNode
	{
		/// <summary>
		/// Set on a voucher activated on this device; the server's copy never has it, so it is gone
		/// once the server sends the voucher back as activated.
		/// </summary>
		public const string ActivatedOnDevice = "ActivatedOnDevice";

		public DateTime Expiry => Date("Expiry");
		public DateTime Activated => Date("Activated");

		public bool ForceExpired
		{
			get { return this["ForceExpired"] == "true"; }
			set { this["ForceExpired"] = value ? "true" : "false"; }
		}

		DateTime Date(string field)
		{
			if (this[field] == null)
			{
				return DateTime.MinValue;
			}
			try
			{
				return this[field].ToUTCDateTime();
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		internal bool IsExpired(DateTime now)
		{
			return ForceExpired || (Expiry != DateTime.MinValue && Expiry < now);
		}

		/// <summary>
		/// Sorts the tickets into the app's expired (forced, or past their expiry), active (activated)
		/// and available lists, remembers the IDs shown, and returns the active vouchers activated on
		/// this device that the server has not yet sent back as activated.
		/// </summary>
		public static List<Voucher> PopulateVoucherDataLists(IEnumerable<INode> tickets, NodeStore store, CoreApplication app)
		{
			DateTime now = DateTime.UtcNow;
			List<Voucher> vouchers = tickets.OfType<Voucher>().ToList();
			app.ListExpiredVouchers = vouchers.Where(v => v.IsExpired(now)).ToList();
			app.ListActiveVouchers = vouchers.Where(v => !v.IsExpired(now) && v.Activated != DateTime.MinValue).ToList();
			app.ListAvailableVouchers = vouchers.Where(v => !v.IsExpired(now) && v.Activated == DateTime.MinValue).ToList();
			app.TicketsLastDisplayed = vouchers.Select(v => v.ID).ToList();
			return app.ListActiveVouchers.Where(v => v[ActivatedOnDevice] == "true").ToList();
		}
	}
}

namespace Core.Node.Media
{
	public class Image : BaseNode
	{
		public string Uri => this["Uri"];
		public int SizeX => Convert.ToInt32(this["SizeX"]);
		public int SizeY => Convert.ToInt32(this["SizeY"]);
	}
}

namespace Core.Node.FormControls
{
	public class TextBox : BaseNode
	{
		public string Value => this["Value"];
		public string ValidationRegex => this["ValidationRegex"];
		public bool ReadOnly => this["ReadOnly"] == "true";
		public int Lines => Convert.ToInt32(this["Lines"]);
		public string StringType => this["StringType"];
		public bool Password => this["Password"] == "true";
	}
}
