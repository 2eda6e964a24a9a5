using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using NetLoc;
using PtxUtils;

namespace Paratext.Data.Networking
{
	public abstract class PortEncapsulator : IPortEncapsulator
	{
		#region Member Variables - internal
		protected enum Bool3		{Yes, No, Maybe}
		private Thread listener;
		#endregion Member Variables

		#region Member Variables - protected
		private readonly int port;
		protected string myUniqueId;
		protected uint maxPauseTime = 1000;
		#endregion Member Variables

		#region Member Variables - Private Variables
		private bool initialized;
		private readonly string appName;
		#endregion Member Variables
		
		#region Constructor(s)
		protected PortEncapsulator (int port, string appName)
		{
			this.port = port;
			this.appName = appName;
		}
		#endregion Constructor(s)

		#region Methods
		/// <summary>
		/// This only runs once per instance. It binds and releases port + 1 so that a blocked port
		/// surfaces early, and any failure is ignored.
		/// </summary>
		private void Init()
		{
			if (initialized)
				return;
			initialized = true;
			// if we can't open the right port, maybe the firewall is not configured to allow it
			ErrorUtils.IgnoreErrors("Attempt to check firewall", delegate
			{
				Socket testSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				IPEndPoint testEndPoint = new IPEndPoint(IPAddress.Any, port + 1);
				testSocket.Bind(testEndPoint);
				testSocket.Close();
			});
		}

		#region Listening
		private void ListeningService()
		{
			initialized = true;
			Trace.TraceInformation(
				String.Format("{0}-Listening Service started on port {1}.", appName, port));
			Socket listeningSocket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			IPEndPoint listeningAddress = new IPEndPoint (IPAddress.Any, port);
			
			// bind to the specified local EndPoint
			try
			{
				listeningSocket.Bind (listeningAddress);
			}
			catch (SocketException se)
			{
				ErrorUtils.LogException (se);
				Trace.TraceInformation ("~~~ {0}", "You need to restart your computer in order for Paratext Live to run properly.");
				Alert.Show (NetLoc.Localizer.Str("PortEncapsulator_1", "You need to restart your computer in order for Paratext Live to run properly."),
					NetLoc.Localizer.Str("PortEncapsulator_2", "Paratext Live"), AlertButtons.Ok, AlertLevel.Error);
				return;
			}
			
			try
			{
				// We'll now continually listen for any client attempting to connect to our machine
				while (true)
				{
					// if someone tried to connect through UDP
					EndPoint sender = listeningAddress;
					byte[] data = new byte[1024];
					int receivedDataLength = listeningSocket.ReceiveFrom(data, ref sender);
					if (listener != Thread.CurrentThread)
						throw new ThreadInterruptedException(); // AbortProcess let go of this thread
					string question = Encoding.ASCII.GetString(data, 0, receivedDataLength);
					Trace.TraceInformation("{0}", String.Format("{0}-PortIn {1} ({2} -> {3})",
						appName, question, sender, GetPort(listeningSocket.LocalEndPoint)));
					string response = Response(question, GetAddress(sender));
					if (response != null)
					{
						// The endpoint text is split on ":" to get the host and port, assuming the
						// "a.b.c.d:port" form of an IPv4 endpoint. The reply goes to the port the
						// question came from.
						var senderAddress = sender.ToString().Split(':');
						Say(response, senderAddress[0], Convert.ToInt32(senderAddress[1]));
					}
				}
			}
			catch (ThreadInterruptedException)
			{
				// If the Main program closes the socket in order to force the other thread to exit, abort as it is supposed to
				listeningSocket.Close();
				Trace.TraceInformation(String.Format("{0}-Listening Service stopped on port {1}.", appName, port));
			}
			catch (Exception e)
			{
				// If we have some other exception, (probably because the main program closed the socket), just close up shop.
				listeningSocket.Close ();
				Trace.TraceError(String.Format("{0}-Listening Service stopped due to exception {1} on port {2}.", appName, e, port));
			}
		}

		protected abstract string Response(string question, string address);

		/// <summary>
		/// The id is the UTC time in round-trip format plus "~" and the host name. It is appended
		/// to every outgoing message, and GetName reads it back from the text after the first "~".
		/// </summary>
		protected void SetUniqueId()
		{
			if (myUniqueId == null)
				myUniqueId = DateTime.UtcNow.ToString("o") + "~" + Dns.GetHostName();
		}

		protected void StartProcess()
		{
            SetUniqueId();
            // start to a separate thread a routine to continually listen the port
            listener = new Thread(ListeningService)
			{
				IsBackground = true
			};
			listener.Start();
		}

		protected void StopProcess()
		{
			if (listener != null && listener.IsAlive)
				AbortProcess();
			listener = null;
			myUniqueId = null;
		}

		public void AbortProcess()
		{
			if (listener == null || !listener.IsAlive)
				return;
			// Tell the thread to stop doing the Receive: it stops once it finds it is no longer the listener
			listener = null;
			myUniqueId = null;

			// Send an empty packet to the local port so that the blocked receive returns.
			IPEndPoint localEndPoint = new IPEndPoint(new IPAddress ( new Byte[] {127,0,0,1}), port);
			Socket server = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			server.SendTo (new Byte[] {}, localEndPoint);
			// invalidate this Thread, so it won't be reused in other communications
			listener = null;
		}
		#endregion Listening

		#region Broadcasting
		private bool Broadcast(string question, out EndPoint endPoint, out Socket serverBroadSocket)
		{
			SetUniqueId();
			serverBroadSocket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			serverBroadSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);
			byte[] message = Encoding.ASCII.GetBytes(question + myUniqueId);
			// If there is some way to find the subnets/netmasks, then for each subnet and each name,
			// send a broadcast
			bool sent = false;
			foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
			{
				if (!networkInterface.Supports(NetworkInterfaceComponent.IPv4))
					continue;
				foreach (UnicastIPAddressInformation info in networkInterface.GetIPProperties().UnicastAddresses)
				{
					if (info.Address.AddressFamily != AddressFamily.InterNetwork || info.IPv4Mask == null)
						continue;
					byte[] ipAddress = info.Address.GetAddressBytes();
					byte[] subnetMask = info.IPv4Mask.GetAddressBytes();
					// A last mask byte of 255 leaves no host bits in the final byte, so no
					// broadcast address is built for that mask.
					if (subnetMask[3] == 255)
						continue; // can't be a broadcast
					byte[] broadcastAddressBytes = {
						(byte) (ipAddress[0] | subnetMask[0] ^ 255),
						(byte) (ipAddress[1] | subnetMask[1] ^ 255), (byte) (ipAddress[2] | subnetMask[2] ^ 255),
						(byte) (ipAddress[3] | subnetMask[3] ^ 255)
					};
					var serverBroadAddress = new IPEndPoint (new IPAddress ( broadcastAddressBytes ), port);
					if (!InternetAccess.SafeAddress(serverBroadAddress.Address.ToString()))
						continue;	// no Internet connection
					try
					{
						Trace.TraceInformation("{0}", String.Format("{0}-Broad {1} ({2} -> {3})", appName,
							question + myUniqueId, GetPort(serverBroadSocket.LocalEndPoint), serverBroadAddress));
						serverBroadSocket.SendTo(message, serverBroadAddress);
						sent = true;
					}
					catch (SocketException se)
					{
						// WSAENETUNREACH (network is unreachable; this can happen if you're using DHCP and not
						// currently connected, but otherwise shouldn't)
						Trace.TraceInformation("{0}", String.Format("{0}-Broad failed {1} ({2} -> {3})", appName,
							question + myUniqueId, GetPort(serverBroadSocket.LocalEndPoint), serverBroadAddress));
						// 10051 is WSAENETUNREACH. Only that error is skipped so the remaining
						// interfaces are still tried; any other socket error propagates.
						if (se.ErrorCode != 10051)
							throw;
					}
				}
			}
			if (sent)
			{
				// The socket was implicitly bound by SendTo. Replies arrive on its local port, so
				// that port is what the caller listens on.
				endPoint = new IPEndPoint (IPAddress.Any, ((IPEndPoint)serverBroadSocket.LocalEndPoint).Port);
				return true;
			}
			endPoint = null;
			Trace.TraceInformation("{0}", "### This computer appears not to be on a network.");
			return false;
		}

		protected void Broadcast(string question)
		{
			EndPoint sender;
			Socket serverBroadSocket;
			Broadcast(question, out sender, out serverBroadSocket);
		}

		private static string GetAddress(EndPoint endPoint)
		{
			string senderEndPoint = endPoint.ToString();
			return senderEndPoint.Substring(0, senderEndPoint.IndexOf(":", StringComparison.Ordinal));
		}
		private static string GetPort(EndPoint endPoint)
		{
			if (endPoint == null)
				return "NoPort";
			string senderEndPoint = endPoint.ToString();
			return senderEndPoint.Substring(senderEndPoint.IndexOf(":", StringComparison.Ordinal) + 1);
		}
		public static string GetName(string response)
		{
			return response.Substring(response.IndexOf("~", StringComparison.Ordinal) + 1);
		}

		public void Broadcast(string question, out string serverAddress, out string serverName, out string response)
		{
			EndPoint sender;
			Socket serverBroadSocket;
			if ( !Broadcast (question, out sender, out serverBroadSocket) )
			{
				response = null;
				serverAddress = null;
				serverName = null;
				return;
			}
			// During ReceiveFrom, it blocks (wait until receives any response from client)
			for (var pauseTime = 0; pauseTime < maxPauseTime && serverBroadSocket.Available == 0; pauseTime += 50)
				Thread.Sleep(50);
			byte[] buffer = new byte[1024];
			// Five or fewer pending bytes are treated as no answer, so empty packets and very
			// short ones are left unread.
			if (serverBroadSocket.Available > 5)
			{
				var answerLength = serverBroadSocket.ReceiveFrom(buffer, ref sender);
				response = Encoding.ASCII.GetString(buffer, 0, answerLength);
				Trace.TraceInformation("{0}", String.Format("{0}-Resp {1} ({2} -> {3})", appName,
					response, sender, GetPort(serverBroadSocket.LocalEndPoint)));
				serverName = GetName(response);
				serverAddress = GetAddress(sender);
				return;
			}
			response = null;
			serverAddress = null;
			serverName = null;
		}

		public void Broadcast(string question, out List<string> serverAddresses, out List<string> serverNames, out List<string> responses)
		{
			serverAddresses = new List<string>();
			serverNames = new List<string>();
			responses = new List<string>();
			EndPoint sender;
			Socket serverBroadSocket;
			if (!Broadcast (question, out sender, out serverBroadSocket) )
				return;
			int pauseTime = 0;
			// During ReceiveFrom, it blocks (wait until receives any response from client)
			while (pauseTime < maxPauseTime)
			{
				while (pauseTime < maxPauseTime && serverBroadSocket.Available == 0)
				{
					Thread.Sleep(50);
					pauseTime += 50;
				}
				byte[] buffer = new byte[1024];
				if (serverBroadSocket.Available > 5)
				{
					var answerLength = serverBroadSocket.ReceiveFrom(buffer, ref sender);
					var response = Encoding.ASCII.GetString(buffer, 0, answerLength);
					Trace.TraceInformation("{0}", String.Format("{0}-Resp {1} ({2} -> {3})", appName,
						response, sender, GetPort(serverBroadSocket.LocalEndPoint)));
					serverAddresses.Add(GetAddress(sender));
					serverNames.Add(GetName(response));
					responses.Add(response);
					// Each reply halves the elapsed time, which extends the wait while answers
					// keep coming. For example, a reply at 800 ms resets the count to 400 ms.
					pauseTime /= 2;
				}
				else if (serverBroadSocket.Available > 0)
					serverBroadSocket.ReceiveFrom(buffer, ref sender);	// discard a short datagram
			}
			// This scans backwards and drops any later entry whose name already appeared earlier.
			// The first reply from each name is kept, and the three lists stay aligned.
			for (var i = serverNames.Count - 1; i >= 0; i--)
			{
				if (serverNames.FindIndex(0, i, serverNames[i].Equals) >= 0)
				{
					serverNames.RemoveAt(i);
					serverAddresses.RemoveAt(i);
					responses.RemoveAt(i);
				}
			}
		}

		private void Say(string message, string address, int remotePort, out Socket socket, out EndPoint endPoint)
		{
            SetUniqueId();
            socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			var external = new IPEndPoint (IPAddress.Parse (address), remotePort);
			byte[] buffer = Encoding.ASCII.GetBytes (message + myUniqueId);
			// Send a message, there's no need to setup a socket to reply the message,
			// because the EndPoint has all necessary information to do that
			socket.SendTo (buffer, external);
			Trace.TraceInformation("{0}", String.Format("{0}-Say {1} ({2} -> {3})", appName,
				message + myUniqueId, GetPort(socket.LocalEndPoint), external));
			// The endpoint uses the port the send bound to, so Ask can receive the reply on that
			// same socket.
			endPoint = new IPEndPoint (IPAddress.Any, ((IPEndPoint)socket.LocalEndPoint).Port);
		}

		private void Say(string message, string address, int remotePort)
		{
			Socket socket = null;
			try
			{
				EndPoint endPoint;
				Say(message, address, remotePort, out socket, out endPoint);
			}
			finally
			{
				if(socket != null)
					socket.Close();
			}
		}

		protected void Say(string message, string address)
		{
			Say(message, address, port);
		}

		// Returns the answer if something came back on the port, otherwise returns null if there was no answer or the
		// port throws out my message (because it was sent by me). 
		public string Ask(string question, string address, int maxSize = 1024)
		{
			Init();
			Socket socket;
			EndPoint endPoint;
			Say(question, address, port, out socket, out endPoint);

			var pauseTime = 0;
			for (; pauseTime < maxPauseTime && socket.Available == 0; pauseTime += 50)
				Thread.Sleep(50);
			byte[] buffer = new byte[maxSize];
			if (socket.Available > 5)
			{
				var answerLength = socket.ReceiveFrom(buffer, ref endPoint);
				string response = Encoding.ASCII.GetString(buffer, 0, answerLength);
				Trace.TraceInformation("{0}", String.Format("{0}-Hear {1} ({2} -> {3})", appName,
					response, endPoint, GetPort(socket.LocalEndPoint)));
				return response;
			}
			return null;
		}

		/// <summary>
		/// Parse the address to see if it includes the serverName
		/// </summary>
		public static bool IsLocalAddress(string serverAddress, string serverName)
		{
			// The address is compared only when the name matches this host, ignoring case. It is
			// then matched against each IPv4 address of this machine in dotted form.
			if (String.Equals (serverName, Dns.GetHostName (), StringComparison.InvariantCultureIgnoreCase))
			{
				foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
				{
					if (!networkInterface.Supports(NetworkInterfaceComponent.IPv4))
						continue;
					foreach (UnicastIPAddressInformation info in networkInterface.GetIPProperties().UnicastAddresses)
					{
						if (info.Address.AddressFamily != AddressFamily.InterNetwork || info.IPv4Mask == null)
							continue;
						var address = info.Address.GetAddressBytes();
						if (serverAddress == address[0] + "." + address[1] + "." + address[2] + "." + address[3])
							return true;
					}
				}
			}
			return false;
		}
		#endregion Broadcasting
		#endregion Methods
	}
}
