/*
 * SimpleSync message whose type is set to "event" when it is constructed.
 */
using System.Runtime.Serialization;

namespace Shared.Communication.SimpleSync.Contracts
{
	[DataContract]
	public class EventContract : BaseContract
	{
		public EventContract()
		{
			Type = "event";
		}
	}
}
