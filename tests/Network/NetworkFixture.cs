using System;
using System.IO;
using System.Runtime.CompilerServices;
using Paratext.Data;
using Paratext.Data.Feedback;
using TrackerServer;
using Xunit;

namespace Tests.Network
{
	/// <summary>
	/// The stand-in server, with the trackers' addresses pointed at it, Internet use enabled, and the
	/// queue of unsent reports in a temp folder.
	/// </summary>
	public sealed class NetworkFixture : IDisposable
	{
		public readonly StandInServer Server = new StandInServer();
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "net" + Guid.NewGuid().ToString("N"));

		public NetworkFixture()
		{
			Server.AddProject("PTXS");
			Server.AddProject("PTX");
			Environment.SetEnvironmentVariable("TRACKER_BASE_ADDRESS", Server.BaseAddress);
			InternetAccess.RawStatus = InternetAccessStatus.Enabled;

			// The queue folder is fixed when FeedbackManager is first used: under the application data
			// folder, which follows XDG_DATA_HOME here.
			Directory.CreateDirectory(Folder);
			var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
			RuntimeHelpers.RunClassConstructor(typeof(FeedbackManager).TypeHandle);
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("TRACKER_BASE_ADDRESS", null);
			Server.Dispose();
			Directory.Delete(Folder, true);
		}
	}

	/// <summary>The network tests share the server and the static Internet settings, so they run one at a time.</summary>
	[CollectionDefinition("Network", DisableParallelization = true)]
	public sealed class NetworkCollection : ICollectionFixture<NetworkFixture>
	{
	}
}
