/*
 * Sends Unity log messages as syslog-style text datagrams over UDP to a configured server, through
 * one lazily created shared instance. Send does nothing until Start has run. Start also creates
 * the message queue that Send relies on. A message that arrives before both a player id and a UDP
 * client exist is kept in that queue as a "header|message" string. Setting PlayerID, or the next
 * Send that can transmit, flushes the queue in arrival order. Each datagram holds a PRI and
 * timestamp, then the local address, app name, version, platform, player id and the message, cut
 * to MAX_LENGTH characters.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.Utils
{
	public class SyslogClient
	{
		public enum Facility
		{
			KernelMessages,
			UserLevelMessages,
			MailSystem,
			SystemDaemons,
			SecurityOrAuthorizationMessages1,
			InternalMessages,
			LinePrinterSubsystem,
			NetworkNewsSubsystem,
			UUCPSubsystem,
			ClockDaemon1,
			SecurityOrAuthorizationMessages2,
			FTPDaemon,
			NTPSubsystem,
			LogAudit,
			LogAlert,
			ClockDaemon2,
			LocalUse0,
			LocalUse1,
			LocalUse2,
			LocalUse3,
			LocalUse4,
			LocalUse5,
			LocalUse6,
			LocalUse7
		}
		
		public enum Severity
		{
			Emergency     = 0,
			Alert         = 1,
			Critical      = 2,
			Error         = 3,
			Warning       = 4,
			Notice        = 5,
			Informational = 6,
			Debug         = 7
		}
		
		private const int UDP_PORT = 514;
		/// <summary>
		/// FormatMessage checks this limit against string lengths in characters, not against
		/// encoded UTF-8 bytes.
		/// </summary>
		private const int MAX_LENGTH = 1023;
		
		//singleton
		private static volatile SyslogClient _instance;
		private static object _padLock = new object();
		/// <summary>
		/// Double-checked locking: the second null test inside the lock stops two threads that both
		/// saw null from each creating an instance.
		/// </summary>
		public static SyslogClient Instance
		{
			get
			{
				if (_instance == null)
				{
					lock (_padLock)
					{
						if (_instance == null)
						{
							_instance = new SyslogClient();
						}
					}
				}
				return _instance;
			}
		}
		
		private SyslogClient()
		{
		}
		
		/// <summary>
		/// Accepts "host" or "host:port", for example "host:1514" gives port 1514. An unparsable
		/// port makes TryParse leave port at 0. The endpoint uses the first address the DNS lookup
		/// returns.
		/// </summary>
		public string Server
		{
			set
			{
				var ip = value;
				var port = UDP_PORT;
				if (value.Contains (":"))
				{
					var split = value.Split(':');
					ip = split[0];
					int.TryParse(split[1], out port);
				}
				_localIP = GetLocalIP();
				if (_client != null)
				{
					// Closes the old socket before a new one replaces it.
					_client.Close();
				}
				_remoteEndPoint = new IPEndPoint(Dns.GetHostEntry(ip).AddressList[0], port);
				_client = new UdpClient();
			}
		}
		
		public string PlayerID
		{
			set
			{
				_playerId = value;
				if (_client != null)
				{
					// Flushes any messages that were held back while the player id was missing.
					SendQueuedMessages();
				}
			}
		}

		public bool Started { 
			get { return _started; } 
		}

		public void Start()
		{
			_started = true;
			// Start replaces the queue with an empty list, so anything queued before it is
			// dropped.
			_msgQueue = new List<string>();
			if (_client == null && _remoteEndPoint != null)
			{
				_client = new UdpClient();
			}
			
			// Spaces are removed so the app name stays a single token in the tag "name[version]:".
			_appName = Application.productName.Replace(" ", string.Empty);
			_appVersion = Application.version;
			_platform = PlatformUtil.GetSubplatformStr();
		}

		public void Stop()
		{
			_started = false;
			_playerId = null;
			if (_msgQueue != null)
			{
				_msgQueue.Clear();
			}
			if (_client != null)
			{
				_client.Close();
				_client = null;
			}
		}
		
		public void Send(LogType type, string logMsg)
		{
			if (!_started) 
			{
				return;
			}

			var head = BuildHeader(type);
			// The header is built now, so a queued message keeps its original timestamp.
			if (_playerId == null || _client == null)
			{
				_msgQueue.Add(string.Format("{0}|{1}", head, logMsg));
				return;
			}
			
			// Flushes older messages first so the server receives them in logging order.
			if (_msgQueue.Count > 0)
			{
				SendQueuedMessages();
			}
			
			SendUDPMessage(head, logMsg);
		}
		
		private string BuildHeader(LogType type)
		{
			var pri = CalculatePRI(type);
			var date = DateTime.Now.ToString("MMM dd HH:mm:ss");
			// Swaps the day's leading zero for a space, for example "Mar 05 10:00:00" becomes "Mar
			// 5 10:00:00".
			date = Regex.Replace(date, "([a-zA-Z] )0", "$1 ");
			return string.Format("<{0}>{1}", pri, date);
		}
		
		private int CalculatePRI(LogType type)
		{
			var facility = (int)Facility.UserLevelMessages;
			var severity = (int)Severity.Debug;
			switch (type)
			{
				case LogType.Warning:
					severity = (int)Severity.Warning;
					break;
				case LogType.Error:
					severity = (int)Severity.Error;
					break;
				case LogType.Exception:
					severity = (int)Severity.Emergency;
					break;
				case LogType.Assert:
					severity = (int)Severity.Critical;
					break;
			}
			// UserLevelMessages is 1, so Error gives 1*8+3=11, Exception gives 8, and Log (Debug)
			// gives 15.
			return (facility * 8) + severity;
		}
		
		private string FormatMessage (string head, string logMsg)
		{
			var header = string.Format ("{0} {1} {2}[{3}]: ({4}) P:{5} ", head, _localIP, _appName, _appVersion, _platform, _playerId);
			
			//incase the message spans more than 1 datagram
			if (header.Length + logMsg.Length > MAX_LENGTH)
			{
				// Keeps the header intact and shortens only the message. For example, a
				// 100-character header leaves 923 characters for the message.
				logMsg = logMsg.Substring(0, MAX_LENGTH - header.Length);
			}
			
			return string.Format("{0}{1}", header, logMsg);
		}
		
		/// <summary>
		/// Returns the first IPv4 address on an Ethernet or Wi-Fi interface, in enumeration order.
		/// If none is found, it falls back to the host name.
		/// </summary>
		private string GetLocalIP()
		{
			var nics = NetworkInterface.GetAllNetworkInterfaces();
			foreach(var nic in nics)
			{
				if ((nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet) 
				    || (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211))
				{
					var props = nic.GetIPProperties();
					foreach (var ip in props.UnicastAddresses)
					{
						if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
						{
							return ip.Address.ToString();
						}
					}
				}
			}
			return Dns.GetHostName();
		}
		
		private void SendUDPMessage(string head, string logMsg)
		{
			var msg = FormatMessage(head, logMsg);
			var msgBytes = Encoding.UTF8.GetBytes(msg);
			_client.Send(msgBytes, msgBytes.Length, _remoteEndPoint);
		}

		private void SendQueuedMessages()
		{
			foreach (var msg in _msgQueue)
			{
				// A limit of 2 keeps any '|' inside the message text. BuildHeader's output
				// contains no '|'.
				var msgParts = msg.Split(new[] { '|' }, 2);
				SendUDPMessage(msgParts[0], msgParts[1]);
			}
			_msgQueue.Clear();
		}

		private bool _started;
		private string _localIP;
		private string _appName;
		private string _appVersion;
		private string _playerId;
		private string _platform;
		
		private List<string> _msgQueue;
		private IPEndPoint _remoteEndPoint;
		private UdpClient _client;
	}
}
