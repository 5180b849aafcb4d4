// Stand-in for the remoting sample's named-pipe channel (Microsoft.Samples.Runtime.Remoting.Channels.Pipe),
// of which only PipeServerTransportSink.cs is in the tree. It carries the pipe:// scheme that
// Singleton uses ("pipe://<pipe name>//<object uri>") over the framework's IpcChannel, with the
// pipe name as the IPC port name.
using System;
using System.Collections;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Messaging;

namespace Microsoft.Samples.Runtime.Remoting.Channels.Pipe
{
	/// <summary>
	/// Listens on one pipe name; object references it hands out carry a PipeChannelData.
	/// </summary>
	public class PipeServerChannel : IChannelReceiver
	{
		private string mPipeName;
		private IpcServerChannel mTransport;

		/// <summary>
		/// The pipe names this process listens on.
		/// </summary>
		internal static ArrayList sLocalPipes = ArrayList.Synchronized(new ArrayList());

		public PipeServerChannel(string pipeName, IServerChannelSinkProvider sinkProvider)
		{
			mPipeName = pipeName;
			mTransport = new IpcServerChannel("pipe:" + pipeName, pipeName, sinkProvider);
			sLocalPipes.Add(pipeName);
		}

		public string PipeName
		{
			get { return mPipeName; }
		}

		public string ChannelName
		{
			get { return "pipe:" + mPipeName; }
		}

		public int ChannelPriority
		{
			get { return 1; }
		}

		public object ChannelData
		{
			get { return new PipeChannelData(this); }
		}

		public string Parse(string url, out string objectURI)
		{
			return PipeClientChannel.ParseUrl(url, out objectURI);
		}

		public string[] GetUrlsForUri(string objectURI)
		{
			return new string[] { "pipe://" + mPipeName + "//" + objectURI.TrimStart('/') };
		}

		public void StartListening(object data)
		{
			mTransport.StartListening(data);
		}

		public void StopListening(object data)
		{
			mTransport.StopListening(data);
		}
	}

	/// <summary>
	/// Sends to "pipe://" URLs and to object references that carry a PipeChannelData.
	/// </summary>
	public class PipeClientChannel : IChannelSender
	{
		private IpcClientChannel mTransport;

		public PipeClientChannel(IClientChannelSinkProvider sinkProvider)
		{
			mTransport = new IpcClientChannel("pipe-client", sinkProvider);
		}

		public string ChannelName
		{
			get { return "pipe-client"; }
		}

		public int ChannelPriority
		{
			get { return 1; }
		}

		public string Parse(string url, out string objectURI)
		{
			return ParseUrl(url, out objectURI);
		}

		public IMessageSink CreateMessageSink(string url, object remoteChannelData, out string objectURI)
		{
			string pipeName = ParseUrl(url, out objectURI);

			if (pipeName == null && remoteChannelData is PipeChannelData)
			{
				pipeName = ((PipeChannelData)remoteChannelData).PipeName;
			}
			if (pipeName == null)
			{
				return null;
			}
			if (PipeServerChannel.sLocalPipes.Contains(pipeName))
			{
				// A pipe of this process: the call is dispatched here, as a call within one
				// application domain, so objects keep their identity instead of becoming proxies.
				return new PipeUriSink(null);
			}
			string ignored;
			IMessageSink transport = mTransport.CreateMessageSink("ipc://" + pipeName + "/" + (objectURI == null ? "" : objectURI), null, out ignored);
			return (transport == null) ? null : new PipeUriSink(transport);
		}

		/// <summary>
		/// Hands messages on to the IPC transport, with a "pipe://name//uri" target rewritten to
		/// its "ipc://name/uri" form; without a transport, dispatches them in this process.
		/// </summary>
		private class PipeUriSink : IMessageSink
		{
			private IMessageSink mNext;

			public PipeUriSink(IMessageSink next)
			{
				mNext = next;
			}

			public IMessageSink NextSink
			{
				get { return mNext; }
			}

			public IMessage SyncProcessMessage(IMessage msg)
			{
				Rewrite(msg);
				return (mNext == null) ? ChannelServices.SyncDispatchMessage(msg) : mNext.SyncProcessMessage(msg);
			}

			public IMessageCtrl AsyncProcessMessage(IMessage msg, IMessageSink replySink)
			{
				Rewrite(msg);
				return (mNext == null) ? ChannelServices.AsyncDispatchMessage(msg, replySink) : mNext.AsyncProcessMessage(msg, replySink);
			}

			private void Rewrite(IMessage msg)
			{
				string objectURI;
				string pipeName = ParseUrl(msg.Properties["__Uri"] as string, out objectURI);
				if (pipeName != null)
				{
					msg.Properties["__Uri"] = (mNext == null) ? objectURI : "ipc://" + pipeName + "/" + objectURI;
				}
			}
		}

		/// <summary>
		/// Splits "pipe://name//uri" into the pipe name and the object uri; null when the url is
		/// not of this scheme.
		/// </summary>
		internal static string ParseUrl(string url, out string objectURI)
		{
			objectURI = null;
			if (url == null || !url.StartsWith("pipe://"))
			{
				return null;
			}
			string rest = url.Substring("pipe://".Length);
			int separator = rest.IndexOf("//");
			if (separator < 0)
			{
				return rest;
			}
			objectURI = rest.Substring(separator + 2);
			return rest.Substring(0, separator);
		}
	}
}
