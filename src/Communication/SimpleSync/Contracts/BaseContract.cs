/*
 * SimpleSync message that adds a target url and a dynamic data payload to the type field.
 */
using System.Runtime.Serialization;

namespace Shared.Communication.SimpleSync.Contracts
{
	[DataContract]
	public class BaseContract : Contract
	{
		[DataMember(Name = "url")]
		public string Url;

		[DataMember(Name = "data")]
		public dynamic Data;
	}
}
