using System.Net;
using System.Net.Sockets;
using Paratext.Data.Networking;
using Xunit;

namespace Tests.Network
{
	public class PortEncapsulatorTests
	{
		[Fact]
		public void PeerAnswersQuestionOnLoopbackUntilStopped()
		{
			var port = FreeUdpPort();
			var answerer = new Peer(port, "ME:");
			var asker = new Peer(port, null);
			answerer.Start();
			try
			{
				string reply = null;
				// The listener starts on its own thread, so the first question may come too early.
				for (var attempt = 0; attempt < 5 && reply == null; attempt++)
					reply = asker.Ask("WHO?", "127.0.0.1");

				Assert.StartsWith("ME:127.0.0.1", reply);
				Assert.Equal(Dns.GetHostName(), PortEncapsulator.GetName(reply));
			}
			finally
			{
				answerer.Stop();
			}
			Assert.Null(asker.Ask("WHO?", "127.0.0.1"));
		}

		private static int FreeUdpPort()
		{
			using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
				return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
		}

		private sealed class Peer : PortEncapsulator
		{
			private readonly string answer;

			public Peer(int port, string answer) : base(port, "Test")
			{
				this.answer = answer;
				maxPauseTime = 500;
			}

			public void Start() => StartProcess();

			public void Stop() => StopProcess();

			protected override string Response(string question, string address) =>
				answer != null && question.StartsWith("WHO?") ? answer + address : null;
		}
	}
}
