/*
 * A minimal implementation of the sync contract for the tests. Write appends bytes, Read returns
 * them from the start, and QueryUsers echoes its arguments. Two queries throw, so the fault tests
 * have an exception and a FaultException to send back, and all other members throw
 * NotImplementedException.
 */
using System;
using System.Linq;
using TalleRia.InterActive.Internal;
using TalleRia.Interop.SmIa;

namespace Backend.Tests
{
    // The caller's service class: one instance a session, keeping what Write gets for Read.
    public class TestService : IDataSyncronization
    {
        /// <summary>
        /// Starts empty, so a Read before any Write returns an empty array and 0.
        /// </summary>
        private byte[] m_aWritten = new byte[0];

        public int Write(byte[] buffer, int toWrite)
        {
            // Each call builds a new array holding the old bytes and the first toWrite of the new
            // ones; e.g. writing 1, 2, 3 with toWrite 2 and then 4 gives 1, 2, 4.
            m_aWritten = m_aWritten.Concat(buffer.Take(toWrite)).ToArray();
            return toWrite;
        }

        public int Read(ref byte[] buffer, int bufSize)
        {
            // No position is kept, so every Read returns the same first bytes, at most bufSize of
            // them.
            buffer = m_aWritten.Take(bufSize).ToArray();
            return buffer.Length;
        }

        public string[] QueryUsers(SerializableInputChannel inputChannel, LanguageId language, string conText)
        {
            // The channel prints as bw|res|type and the language and context are joined with a
            // slash, e.g. Wide|Bits16|Microphone and German/Radiology.
            return new[] { inputChannel.ToString(), language + "/" + conText };
        }

        /// <summary>
        /// FaultTests expect this exception's type and message to come back to the client.
        /// </summary>
        public string[] QueryAllUsers() { throw new InvalidOperationException("No user store"); }
        /// <summary>
        /// FaultTests expect this one back as a plain Exception carrying the fault's reason.
        /// </summary>
        public int QueryNumberOfConnections() { throw new System.ServiceModel.FaultException("Not counted"); }

        public void Open() { throw new NotImplementedException(); }
        public void OnDisconnect() { throw new NotImplementedException(); }
        public void OpenStream(ref byte[] blobInfo) { throw new NotImplementedException(); }
        public int Read2(out byte[] buffer, int bufSize) { throw new NotImplementedException(); }
        public string[] QueryConTexts(string user, LanguageId language) { throw new NotImplementedException(); }
        public string[] QueryAllConTexts() { throw new NotImplementedException(); }
        public LanguageId[] QueryAllLanguages() { throw new NotImplementedException(); }
        public LanguageId QueryConTextLanguage(string conText) { throw new NotImplementedException(); }
        public SerializableInputChannel[] QueryInputChannels(string user, LanguageId language) { throw new NotImplementedException(); }
        public LanguageId[] QueryInputChannelLanguages(string user, SerializableInputChannel inputChannel) { throw new NotImplementedException(); }
        public bool PrepareUserSync(string user) { throw new NotImplementedException(); }
        public bool PrepareUserSync2(string user, SerializableInputChannel inputChannel, LanguageId language) { throw new NotImplementedException(); }
        public bool PrepareUserSync3(string user, SerializableInputChannel inputChannel, LanguageId language, string conText) { throw new NotImplementedException(); }
        public byte[] EndTransaction(ref byte[] a_aEndTransactionRequest) { throw new NotImplementedException(); }
        public void BeginTransaction(ref byte[] a_aBeginTransactionRequest) { throw new NotImplementedException(); }
        public byte[] GetSyncInfo(ref byte[] a_aSyncInfoRequest) { throw new NotImplementedException(); }
        public void CloseStream() { throw new NotImplementedException(); }
        public void OpenSession(SessionType sessionType) { throw new NotImplementedException(); }
        public void CloseSession() { throw new NotImplementedException(); }
        public bool PreparePhoneticTranscriberSync(LanguageId language, string conText) { throw new NotImplementedException(); }
        public void UpdateStatistics(SyncStatistics statistics) { throw new NotImplementedException(); }
        public int GetVersion() { throw new NotImplementedException(); }
    }
}
