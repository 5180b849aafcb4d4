using System;
using System.IO;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Security.Authentication; 

using System.Runtime.Serialization.Formatters.Binary;

using System.Security.Principal;

namespace Microsoft.Samples.Runtime.Remoting.Channels.Pipe
{
    /// <summary>
    /// Server-side transport sink for the pipe channel; it only keeps the link to the next sink in
    /// the chain.
    /// </summary>
    internal class PipeServerTransportSink : IServerChannelSink
    {
        private IServerChannelSink _next = null;

        
        /// <summary>
        /// next may be null; NextChannelSink then returns null, which marks the end of the chain.
        /// </summary>
        public PipeServerTransportSink(IServerChannelSink next)
        {
            _next = next;
        } // PipeServerTransportSink


        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, 
            System.Runtime.Remoting.Messaging.IMessage requestMsg,
            ITransportHeaders requestHeaders, System.IO.Stream requestStream, 
            out System.Runtime.Remoting.Messaging.IMessage msg,
            out ITransportHeaders responseHeaders, out System.IO.Stream responseStream) {
            throw new NotSupportedException();
        } // ProcessMessage


        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, 
            Object state, System.Runtime.Remoting.Messaging.IMessage msg, 
            ITransportHeaders headers, Stream stream) {
            throw new NotSupportedException();
        } // AsyncProcessResponse

        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack,
            Object state, System.Runtime.Remoting.Messaging.IMessage msg,
            ITransportHeaders headers) {
            // Returning null tells the remoting pipeline that this sink supplies no response
            // stream of its own.
            return null;
        } // GetResponseStream


        // IServerChannelSink implementation
        public IServerChannelSink NextChannelSink {
            get {return _next;}
        } // SinkChain


        public IDictionary Properties {
            // This sink doesn\'t have any dynamic properties
            // so it returns null. This is an optional method. 
            get {return null;}
        }

    } // class PipeServerTransportSink

    // This class holds data about a pipe that will be passed along
    // to clients so they can open the correct pipe.
    [Serializable]
    internal class PipeChannelData
    {
        private string m_pipeName;

        /// <summary>
        /// Serializable so it can be handed to clients as channel data. The pipe name is copied
        /// once here, so later changes on the channel are not reflected.
        /// </summary>
        internal PipeChannelData(PipeServerChannel chan)
        {
            m_pipeName = chan.PipeName;
        } // PipeChannelData

        internal string PipeName {get { return m_pipeName;}}
    } // class PipeChannelData

} // namespace
