/*
 * Client-side reply inspector that turns every fault reply into a thrown exception. It first tries
 * to rebuild the exception that ExtendedServiceErrorHandler serialized into the fault detail with
 * NetDataContractSerializer. If that yields no Exception, it throws a plain Exception carrying the
 * fault reason, or a generic message.
 */
using System;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Xml;
using System.IO;
using System.Runtime.Serialization;
using System.Reflection;

namespace TalleRia.InterActive.Internal
{
    public class ExtendedClientMessageInspector : IClientMessageInspector
    {
        /// <summary>
        /// Scans the body for the first Detail element, steps to its first child and deserializes
        /// it. Returns null when there is no Detail, no child, or an assembly cannot be found.
        /// </summary>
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
                serializer.Binder = new ExceptionBinder();
                try
                {
                    return serializer.ReadObject(r);
                }
                catch (System.IO.FileNotFoundException) // Non-serializable exceptions can cause this.
                {
                    return null;
                }
            }
        }
        // Lets the detail name only exceptions and the plain values they hold.
        private class ExceptionBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // An assembly name of "0" maps to the assembly that holds object; any other name
                // is loaded as given.
                Assembly assembly = assemblyName == "0" ? typeof(object).Assembly : Assembly.Load(assemblyName);
                Type type = assembly.GetType(typeName, true);
                // Accepts Exception and its subtypes, primitives, string, and the collection type
                // behind Exception.Data, so the dictionary an exception carries can be rebuilt.
                if (typeof(Exception).IsAssignableFrom(type) || type.IsPrimitive || type == typeof(string) || type == new Exception().Data.GetType())
                {
                    return type;
                }
                // This propagates out of ReadFaultDetail and is swallowed in AfterReceiveReply,
                // which then falls back to the reason text.
                throw new SerializationException("Fault detail of type " + typeName + " is not an exception.");
            }
        }
        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
            if (reply.IsFault)
            {
                Exception customException = null;

                try
                {
                    // A message body can be read only once, so the reply is buffered: one copy is
                    // read for the detail, and a fresh copy replaces reply for the fallback path.
                    System.ServiceModel.Channels.MessageBuffer mb = reply.CreateBufferedCopy(int.MaxValue);

                    System.ServiceModel.Channels.Message msgForRead = mb.CreateMessage();
                    reply = mb.CreateMessage();

                    // A detail that deserializes to something other than an Exception also leaves
                    // this null.
                    customException = ReadFaultDetail(msgForRead) as Exception;
                }
                catch (Exception)
                {            
                }


                if (customException == null)
                {
                    customException = new Exception("Problem during execution.");
                    try
                    {
                        MessageFault f = MessageFault.CreateFault(reply, int.MaxValue);
                        FaultException fe = new FaultException(f);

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
