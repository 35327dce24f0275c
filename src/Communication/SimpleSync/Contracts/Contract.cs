/*
 * Base SimpleSync message; its "type" member tells the message kinds apart.
 */
using System.Runtime.Serialization;

namespace Shared.Communication.SimpleSync.Contracts
{
	[DataContract]
	public class Contract
	{
		[DataMember(Name = "type")]
		public string Type;
	}
}
