/*
 * Tests the node store and the voucher download. One test adds nodes with and without a
 * transaction, deletes a voucher with its descendants, saves to the cache and reboots to check
 * what is reloaded. The other points the app at a missing auth header or a closed port and checks
 * that only the error callback runs and nothing is stored.
 */
using System;
using System.Linq;
using Android.App;
using Core.Node;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Core.Tests
{
	public class NodeTests : DeviceTest
	{
		/// <summary>
		/// Json.NET reads the single-quoted JSON used below.
		/// </summary>
		static INode Node(string json) => BaseNode.FromJson(JObject.Parse(json));

		[Fact]
		public async System.Threading.Tasks.Task StoreAddsAllOrNoneInATransactionDeletesChildrenAndSurvivesARestart()
		{
			Device.CreateApp();
			NodeStore store = App.NodeStore;
			store.Add(new[] { Node("{'ID':'v1','Type':'Voucher','Name':'old'}"), Node("{'ID':'c1','ParentID':'v1'}"), Node("{'ID':'g1','ParentID':'c1'}") });
			// A node without an ID makes the transactional add throw, and v2 is not stored, as the
			// next asserts show.
			Assert.Throws<ArgumentException>(() => store.Add(new[] { Node("{'ID':'v2','Type':'Voucher'}"), Node("{'Name':'no id'}") }, useTransaction: true));
			store.Add(new[] { Node("{'ID':'v1','Type':'Voucher','Name':'new','Tags':{'k':'v'}}"), Node("{'ID':'v3','Type':'Voucher'}") }, useTransaction: true);
			// Re-adding v1 replaced its Name; v3 has none, so it reads as null.
			Assert.Equal(new[] { "new", null }, store.Tickets().Select(t => t.Name));
			// Deleting v1 also removes its child c1 and grandchild g1.
			store.DeleteVouchersAndChildren(store.Tickets().Cast<Voucher>().Where(v => v.ID == "v1").ToList());
			await store.SaveToCache();

			// Rebooting on the same device folder makes the new app load only what SaveToCache
			// wrote.
			Device.Boot(typeof(CoreApplication).Assembly, DeviceData);
			Device.CreateApp();
			Assert.Equal(new[] { "v3" }, App.NodeStore.Tickets().Select(t => t.ID));
			Assert.IsType<Voucher>(App.NodeStore.Tickets().Single());
		}

		[Theory]
		[InlineData(null, "http://localhost:8765/")]
		[InlineData("x", "http://localhost:1/")]
		public void VoucherDownloadFailsWithoutTheAuthHeaderOrTheServer(string authHeader, string server)
		{
			// Without an auth header the server answers vouchers with a 401; port 1 has no server.
			Start("ABS_Browser_Activity");
			Device.Run(() => { App.RuntimeAuthHeader = authHeader; App.ServerAddress = server; });
			Exception error = null;
			bool done = false;
			NodeFactory.FetchAndStoreVouchers(Device.Current, App.NodeStore, () => done = true, true, ex => error = ex);
			Assert.True(Device.WaitFor(() => error != null));
			// The success callback must not run when the error callback does.
			Assert.False(done);
			Assert.Empty(App.NodeStore.Tickets());
		}
	}
}
