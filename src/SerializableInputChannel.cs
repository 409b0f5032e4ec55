/*
 * Data-contract copy of the interop SInputChannel with the same bandwidth, resolution and channel
 * type fields, so input channels can cross WCF calls. Implicit conversions copy the three fields
 * in each direction.
 */
using System.Runtime.Serialization;
using System.ServiceModel;
using TalleRia.Interop.SmIa;

namespace TalleRia.InterActive.Internal
{
	#region SerializableInputChannel
	[DataContract]
    public struct SerializableInputChannel
    {
		[DataMember]
		public TalleRia.Interop.SmIa.Bandwidth bw;

		[DataMember]
		public TalleRia.Interop.SmIa.Resolution res;

		[DataMember]
		public TalleRia.Interop.SmIa.InputChannelId type;

		public SerializableInputChannel(TalleRia.Interop.SmIa.SInputChannel ic)
        {
			// Assigning the SInputChannel goes through the implicit conversion below, so all three
			// fields are copied.
			this = ic;
        }

        public static implicit operator SerializableInputChannel(TalleRia.Interop.SmIa.SInputChannel ic)
        {
			return new SerializableInputChannel() { bw=ic.bw, res=ic.res, type=ic.type};
        }

        public static implicit operator TalleRia.Interop.SmIa.SInputChannel(SerializableInputChannel ic)
		{
			return new TalleRia.Interop.SmIa.SInputChannel() { bw = ic.bw, res = ic.res, type = ic.type };
        }

        [OperationContract]
        public override string ToString() { return bw.ToString() + "|" + res.ToString() + "|" + type.ToString(); }
    }
	#endregion
} 
