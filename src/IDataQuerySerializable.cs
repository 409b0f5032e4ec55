/*
 * WCF service contract for three lookup operations on users, input channels and languages. It
 * exchanges SerializableInputChannel in place of the interop SInputChannel.
 */
using System.ServiceModel;

namespace TalleRia.InterActive.Internal
{
    [ServiceContract]
    public interface IDataQuerySerializable
    {
        /// <summary>
        /// ServiceKnownType registers the struct and LanguageId with the serializer for each
        /// operation that passes them.
        /// </summary>
        [OperationContract]
        [ServiceKnownType(typeof(SerializableInputChannel))]
        [ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
        string[] QueryUsers(SerializableInputChannel inputChannel, TalleRia.Interop.SmIa.LanguageId language, string conText);
        [OperationContract]
        [ServiceKnownType(typeof(SerializableInputChannel))]
        [ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
        SerializableInputChannel[] QueryInputChannels(string user, TalleRia.Interop.SmIa.LanguageId language);
        [OperationContract]
        [ServiceKnownType(typeof(SerializableInputChannel))]
        [ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
        TalleRia.Interop.SmIa.LanguageId[] QueryInputChannelLanguages(string user, SerializableInputChannel inputChannel);
    }
}
