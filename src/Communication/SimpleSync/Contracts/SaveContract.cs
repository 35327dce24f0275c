/*
 * SimpleSync save message. Its type starts as "save", and a null domain is left out of the
 * serialized output.
 */
using System.Runtime.Serialization;

namespace Shared.Communication.SimpleSync.Contracts
{
	[DataContract]
	public class SaveContract : BaseContract
	{
		[DataMember(Name = "domain", EmitDefaultValue = false)]
		public string Domain;

		public SaveContract()
		{
			Type = "save";
		}
	}
}
