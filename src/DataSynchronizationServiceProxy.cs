/*
 * Declares the Windows Communication Foundation contracts that a client uses to query
 * speech-recognition user data on a server and drive synchronization with it. IDataSyncronization
 * requires a session, so every call made through one channel belongs to the same server session.
 * Its streaming, transaction and session operations exchange raw byte arrays. Arrays passed by ref
 * travel to the server and come back in the reply. A separate disconnect contract and a server
 * factory contract sit beside it.
 */
using System;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Security;
using System.Security.Permissions;

namespace TalleRia.InterActive.Internal
{
    /// <summary>
    /// Each value has an explicit number. Undefined = 0 is the value an uninitialized field of this
    /// type holds.
    /// </summary>
    public enum SessionType
    {
       	Undefined = 0,
		Initial = 1,
		Update = 2,
		AdaptationData = 3,
    };

    /// <summary>
    /// A plain struct with public fields, so the data contract serializer sends each field by value
    /// and UpdateStatistics receives a copy. The int fields cap every count and size at
    /// int.MaxValue.
    /// </summary>
    public struct SyncStatistics
    {
        public int _errors;
        public int _warnings;
        public int _connects;
        public int _sessions;
        public int _queries;
        public int _users;
        public int _jobs;
        public int _uploadSize;
        public int _downloadSize;
        public string _user;
    };

	/// <summary>
	/// Has a single parameterless void operation. It is not marked one-way, so a caller waits for
	/// the service's reply.
	/// </summary>
	[ServiceContract]
    public interface IDisconnectHandler
    {
        [OperationContract]
        void OnDisconnect();
    }

	/// <summary>
	/// SessionMode.Required makes WCF refuse, when the host or channel opens, any binding that
	/// cannot carry a session.
	/// </summary>
	[ServiceContract(SessionMode = SessionMode.Required)]
    public interface IDataSyncronization
    {
        [System.ServiceModel.OperationContract]
        void Open();

		[System.ServiceModel.OperationContract]
        void OnDisconnect();

        [System.ServiceModel.OperationContract]
        void OpenStream(
            ref System.Byte[] blobInfo);
        
        /// <summary>
        /// The ref buffer is sent in the request and returned in the reply, so its contents cross
        /// the wire both ways. Read2 below uses out, so only the reply carries its buffer.
        /// </summary>
        [System.ServiceModel.OperationContract]
        int Read(
            ref System.Byte[] buffer, 
            int bufSize);

		[System.ServiceModel.OperationContract]
        int Read2(
			out System.Byte[] buffer, 
			int bufSize);

        [System.ServiceModel.OperationContract]
        int Write(
            System.Byte[] buffer, 
            int toWrite);

        [System.ServiceModel.OperationContract]
		string[] QueryAllUsers();

        /// <summary>
        /// ServiceKnownType registers the interop LanguageId type with the serializer for this
        /// operation.
        /// </summary>
        [System.ServiceModel.OperationContract, ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
        string[] QueryConTexts(
            string user, 
            TalleRia.Interop.SmIa.LanguageId language);

        [System.ServiceModel.OperationContract]
        string[] QueryAllConTexts();

        [System.ServiceModel.OperationContract, ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
        TalleRia.Interop.SmIa.LanguageId[] QueryAllLanguages();
        
        [System.ServiceModel.OperationContract]
        TalleRia.Interop.SmIa.LanguageId QueryConTextLanguage(string conText);

		[System.ServiceModel.OperationContract]
		int QueryNumberOfConnections();

		[System.ServiceModel.OperationContract, ServiceKnownType(typeof(SerializableInputChannel)), ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
		string[] QueryUsers(SerializableInputChannel inputChannel, TalleRia.Interop.SmIa.LanguageId language, string conText);

		[System.ServiceModel.OperationContract, ServiceKnownType(typeof(SerializableInputChannel)), ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
		SerializableInputChannel[] QueryInputChannels(string user, TalleRia.Interop.SmIa.LanguageId language);

        [System.ServiceModel.OperationContract, ServiceKnownType(typeof(SerializableInputChannel))]
        TalleRia.Interop.SmIa.LanguageId[] QueryInputChannelLanguages(string user, SerializableInputChannel inputChannel);

		/// <summary>
		/// A WCF contract rejects two operations with the same name, so the variants that add an
		/// input channel, a language and a context carry numbered names instead of overloads.
		/// </summary>
		[System.ServiceModel.OperationContract]
		bool PrepareUserSync(string user);

		[System.ServiceModel.OperationContract, ServiceKnownType(typeof(SerializableInputChannel)), ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
		bool PrepareUserSync2(string user, SerializableInputChannel inputChannel, TalleRia.Interop.SmIa.LanguageId language);

		[System.ServiceModel.OperationContract, ServiceKnownType(typeof(SerializableInputChannel)), ServiceKnownType(typeof(TalleRia.Interop.SmIa.LanguageId))]
		bool PrepareUserSync3(string user, SerializableInputChannel inputChannel, TalleRia.Interop.SmIa.LanguageId language, string conText);
        
        /// <summary>
        /// The request array is passed by ref, so the reply can return a changed request as well as
        /// the separate returned array.
        /// </summary>
        [System.ServiceModel.OperationContract]
		System.Byte[] EndTransaction(ref System.Byte[] a_aEndTransactionRequest);
        
        [System.ServiceModel.OperationContract]
        void BeginTransaction(
            ref System.Byte[] a_aBeginTransactionRequest);
        
        [System.ServiceModel.OperationContract]
        System.Byte[] GetSyncInfo(
            ref System.Byte[] a_aSyncInfoRequest);
        
        [System.ServiceModel.OperationContract]
        void CloseStream();

		[System.ServiceModel.OperationContract, ServiceKnownType(typeof(SessionType))]
        void OpenSession(SessionType sessionType);

        [System.ServiceModel.OperationContract]
        void CloseSession();

		[System.ServiceModel.OperationContract]
		bool PreparePhoneticTranscriberSync(TalleRia.Interop.SmIa.LanguageId language, string conText);

        [System.ServiceModel.OperationContract]
        void UpdateStatistics(SyncStatistics statistics);

		[System.ServiceModel.OperationContract]
		int GetVersion();
    }

    /// <summary>
    /// Only ServiceName carries OperationContract. Close and Open are ordinary interface members
    /// that are not exposed as service operations, so they can be called only on the implementing
    /// object directly.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.Required)]
    public interface IDdServerFactory
    {
        [System.ServiceModel.OperationContract]
        string ServiceName();

        void Close();

        void Open(string ip, string channel, ChannelConfiguration configuration);
    }
}
