using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;

namespace TalleRia.InterActive.Internal
{
    public class ExtendedClientMessageInspector : IClientMessageInspector
    {
        private static object ReadFaultDetail(Message reply)
        {
            using (XmlDictionaryReader r = reply.GetReaderAtBodyContents())
            {
                while (r.Read())
                {
                    if (r.NodeType == XmlNodeType.Element && r.LocalName == "Detail")
                    {
                        break;
                    }
                }

                if (r.NodeType != XmlNodeType.Element || r.LocalName != "Detail")
                {
                    return null;
                }

                if (!r.Read()) // Go to the content node
                {
                    return null;
                }

                NetDataContractSerializer serializer = new NetDataContractSerializer();
                try
                {
                    Object detail = serializer.ReadObject(r);
                    return detail;
                }
                catch (System.IO.FileNotFoundException) // Non-serializable exceptions can cause this.
                {
                    return null;
                }
            }
        }
        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (reply.IsFault)
            {
                Exception customException = null;

                try
                {
                    System.ServiceModel.Channels.MessageBuffer mb = reply.CreateBufferedCopy(int.MaxValue);

                    System.ServiceModel.Channels.Message msgForRead = mb.CreateMessage();
                    reply = mb.CreateMessage();

                    customException = ReadFaultDetail(msgForRead) as Exception;
                }
                catch (Exception)
                {            
                }


                if (customException == null)
                {
                    try
                    {
                        MessageFault f = MessageFault.CreateFault(reply, int.MaxValue);
                        FaultException fe = new FaultException(f);
                        customException = new Exception("Problem during execution.");

                        if (!String.IsNullOrEmpty(fe.Reason.ToString()))
                        {
                            customException = new Exception(fe.Reason.ToString());
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                throw customException;
            }
        }

        object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // Do nothing
            return null;
        }

    }
}
