/*
 * Implements the sync contract over an in-memory store: one static user list with a single
 * context, language and input channel, plus per-instance bytes that Write appends and Read returns
 * from a moving position. User queries go through CheckUser, which throws ArgumentException for a
 * name not in the list, and channel, language and context filters go through Matches. OpenSession
 * and CloseSession keep a shared count of instances with an open session, which
 * QueryNumberOfConnections reports. BeginTransaction needs an open session before EndTransaction
 * can hand back the written bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using TalleRia.InterActive.Internal;
using TalleRia.Interop.SmIa;

namespace Example
{
    /// <summary>
    /// The caller's service class: one instance a session, over an in-memory store of the users
    /// named on the command line. Every user has one context, one language and one input channel.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class UserStoreService : IDataSyncronization
    {
        /// <summary>
        /// Shared by every instance and set by Program before hosting; while it is empty, every
        /// CheckUser call throws.
        /// </summary>
        public static string[] Users = new string[0];
        public const string ConText = "General";
        public const LanguageId Language = LanguageId.EnglishUS;
        public static readonly SerializableInputChannel InputChannel = new SInputChannel { bw = Bandwidth.Wide, res = Resolution.Bits16, type = InputChannelId.Microphone };
        /// <summary>
        /// Counts instances with an open session across all instances; changed only with
        /// Interlocked in OpenSession and CloseSession.
        /// </summary>
        private static int ms_iSessions;

        /// <summary>
        /// Undefined means no open session; OpenSession and CloseSession read it to count this
        /// instance at most once.
        /// </summary>
        private SessionType m_sessionType = SessionType.Undefined;
        private List<byte> m_data = new List<byte>();
        /// <summary>
        /// Where the next Read starts in m_data: OpenStream rewinds it to 0 and CloseStream moves
        /// it to the end, so later reads return nothing.
        /// </summary>
        private int m_iReadPosition;
        private byte[] m_aTransaction;
        private SyncStatistics m_statistics;

        private static void CheckUser(string user)
        {
            if (!Users.Contains(user))
                throw new ArgumentException(String.Format("No user '{0}' in the store", user));
        }

        private static bool Matches(SerializableInputChannel inputChannel, LanguageId language, string conText)
        {
            // A null context matches any context, which PrepareUserSync2 relies on; channel and
            // language must equal the stored ones.
            return inputChannel.Equals(InputChannel) && language == Language && (conText == null || conText == ConText);
        }

        public void Open() { }
        public void OnDisconnect() { CloseSession(); }
        public void OpenStream(ref byte[] blobInfo) { m_iReadPosition = 0; }
        public void CloseStream() { m_iReadPosition = m_data.Count; }

        public int Read(ref byte[] buffer, int bufSize)
        {
            // E.g. with 5 bytes stored and position 3, a bufSize of 1024 gives 2 bytes and moves
            // the position to 5; at the end it gives an empty array and 0.
            buffer = m_data.Skip(m_iReadPosition).Take(bufSize).ToArray();
            m_iReadPosition += buffer.Length;
            return buffer.Length;
        }

        public int Read2(out byte[] buffer, int bufSize)
        {
            buffer = null;
            return Read(ref buffer, bufSize);
        }

        public int Write(byte[] buffer, int toWrite)
        {
            // A toWrite larger than the buffer appends only the bytes there are but still returns
            // toWrite.
            m_data.AddRange(buffer.Take(toWrite));
            return toWrite;
        }

        public string[] QueryAllUsers() { return Users; }
        public string[] QueryConTexts(string user, LanguageId language) { CheckUser(user); return language == Language ? new[] { ConText } : new string[0]; }
        public string[] QueryAllConTexts() { return new[] { ConText }; }
        public LanguageId[] QueryAllLanguages() { return new[] { Language }; }
        public int QueryNumberOfConnections() { return ms_iSessions; }
        public string[] QueryUsers(SerializableInputChannel inputChannel, LanguageId language, string conText) { return Matches(inputChannel, language, conText) ? Users : new string[0]; }
        public SerializableInputChannel[] QueryInputChannels(string user, LanguageId language) { CheckUser(user); return language == Language ? new[] { InputChannel } : new SerializableInputChannel[0]; }
        public LanguageId[] QueryInputChannelLanguages(string user, SerializableInputChannel inputChannel) { CheckUser(user); return inputChannel.Equals(InputChannel) ? new[] { Language } : new LanguageId[0]; }

        public LanguageId QueryConTextLanguage(string conText)
        {
            if (conText != ConText)
                throw new ArgumentException(String.Format("No context '{0}' in the store", conText));
            return Language;
        }

        public bool PrepareUserSync(string user) { CheckUser(user); return true; }
        public bool PrepareUserSync2(string user, SerializableInputChannel inputChannel, LanguageId language) { CheckUser(user); return Matches(inputChannel, language, null); }
        public bool PrepareUserSync3(string user, SerializableInputChannel inputChannel, LanguageId language, string conText) { CheckUser(user); return Matches(inputChannel, language, conText); }
        public bool PreparePhoneticTranscriberSync(LanguageId language, string conText) { return language == Language && conText == ConText; }

        public void OpenSession(SessionType sessionType)
        {
            // Only a change from no session is counted, so a second OpenSession switches the type
            // without counting twice; the bytes are cleared on every call.
            if (m_sessionType == SessionType.Undefined)
                System.Threading.Interlocked.Increment(ref ms_iSessions);
            m_sessionType = sessionType;
            m_data.Clear();
            m_iReadPosition = 0;
        }

        public void CloseSession()
        {
            // Only an open session is uncounted, so OnDisconnect after CloseSession leaves the
            // count alone; the written bytes stay until the next OpenSession.
            if (m_sessionType != SessionType.Undefined)
                System.Threading.Interlocked.Decrement(ref ms_iSessions);
            m_sessionType = SessionType.Undefined;
            m_aTransaction = null;
        }

        public void BeginTransaction(ref byte[] a_aBeginTransactionRequest)
        {
            if (m_sessionType == SessionType.Undefined)
                throw new InvalidOperationException("No session is open");
            m_aTransaction = a_aBeginTransactionRequest;
        }

        // Returns the data written during the session; the request comes back as the one that began the transaction.
        public byte[] EndTransaction(ref byte[] a_aEndTransactionRequest)
        {
            // The transaction is cleared on the way out, so a second EndTransaction throws until
            // BeginTransaction runs again.
            if (m_aTransaction == null)
                throw new InvalidOperationException("No transaction is open");
            a_aEndTransactionRequest = m_aTransaction;
            m_aTransaction = null;
            return m_data.ToArray();
        }

        /// <summary>
        /// The request is ignored; the reply is the stored byte count as the four bytes
        /// BitConverter gives, in the machine's byte order.
        /// </summary>
        public byte[] GetSyncInfo(ref byte[] a_aSyncInfoRequest) { return BitConverter.GetBytes(m_data.Count); }
        public void UpdateStatistics(SyncStatistics statistics) { m_statistics = statistics; }
        public int GetVersion() { return 1; }
    }
}
