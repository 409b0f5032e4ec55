/*
 * Checks how ExtendedClientMessageInspector turns fault replies back into exceptions. xUnit builds
 * a new instance for each test, so every test opens its own TestService host on port 18185 and
 * Dispose closes it. Call sends a raw request and returns the reply untouched. AfterReceiveReply
 * hands that reply straight to the inspector and returns whatever it throws.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using TalleRia.InterActive.Internal;
using Xunit;

namespace Backend.Tests
{
    public class FaultTests : IDisposable
    {
        private const string Address = "net.tcp://127.0.0.1:18185/FaultSync";
        private readonly DdServerFactory<TestService> m_factory = new DdServerFactory<TestService>();

        public FaultTests()
        {
            m_factory.Open("127.0.0.1", "FaultSync", new ChannelConfiguration { m_iPort = 18185 });
        }

        public void Dispose()
        {
            m_factory.Close();
        }

        // The reply the server produces for an operation, as it comes off the wire.
        private static Message Call(string operation)
        {
            // A raw channel with no contract or behaviors, so no inspector sees the reply before
            // the test does.
            Binding binding = new NetTcpBinding(SecurityMode.None);
            IChannelFactory<IDuplexSessionChannel> factory = binding.BuildChannelFactory<IDuplexSessionChannel>();
            factory.Open();
            IDuplexSessionChannel channel = factory.CreateChannel(new EndpointAddress(Address));
            channel.Open();
            // The action and body use the default tempuri.org namespace of the contract; the empty
            // element is an operation without arguments.
            Message request = Message.CreateMessage(binding.MessageVersion, "http://tempuri.org/IDataSyncronization/" + operation,
                XmlReader.Create(new StringReader("<" + operation + " xmlns=\"http://tempuri.org/\"/>")));
            request.Headers.To = new Uri(Address);
            request.Headers.MessageId = new UniqueId();
            // With the anonymous ReplyTo the reply comes back over this same channel.
            request.Headers.ReplyTo = new EndpointAddress("http://www.w3.org/2005/08/addressing/anonymous");
            channel.Send(request);
            // Buffered so the reply can still be read after the channel and factory are closed.
            MessageBuffer reply = channel.Receive().CreateBufferedCopy(int.MaxValue);
            channel.Close();
            factory.Close();
            return reply.CreateMessage();
        }

        private static Exception AfterReceiveReply(Message reply)
        {
            IClientMessageInspector inspector = new ExtendedClientMessageInspector();
            return Record.Exception(() => inspector.AfterReceiveReply(ref reply, null));
        }

        [Fact]
        public void ServiceExceptionTravelsInTheFaultAndIsRethrown()
        {
            Message reply = Call("QueryAllUsers");
            Assert.True(reply.IsFault);
            Exception error = AfterReceiveReply(reply);
            Assert.IsType<InvalidOperationException>(error);
            Assert.Equal("No user store", error.Message);
        }

        [Fact]
        public void FaultWithoutExceptionIsRethrownWithItsReason()
        {
            // A message can be read only once, so one buffered copy yields the expected reason and
            // another goes to the inspector.
            MessageBuffer reply = Call("QueryNumberOfConnections").CreateBufferedCopy(int.MaxValue);
            string reason = MessageFault.CreateFault(reply.CreateMessage(), int.MaxValue).Reason.ToString();
            Exception error = AfterReceiveReply(reply.CreateMessage());
            Assert.Equal(typeof(Exception), error.GetType());
            Assert.Equal(reason, error.Message);
        }

        [Serializable]
        private class NotAnException
        {
            /// <summary>
            /// Static, since the test never gets an instance and can only see through this flag
            /// whether deserialization ran.
            /// </summary>
            public static bool Created;

            [OnDeserialized]
            private void OnDeserialized(StreamingContext context) { Created = true; }
        }

        [Fact]
        public void DetailOfAnotherTypeIsNotCreatedAndTheReasonIsRethrown()
        {
            // NetDataContractSerializer writes the detail's type into the fault, so the test can
            // check that the inspector does not create a type that is not an exception.
            MessageFault fault = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason("Not an exception"),
                new NotAnException(), new NetDataContractSerializer());
            Exception error = AfterReceiveReply(Message.CreateMessage(MessageVersion.Soap12WSAddressing10, fault, null));
            Assert.False(NotAnException.Created);
            Assert.Equal("Not an exception", error.Message);
        }
    }
}
