using System;

namespace Shared.Communication.JsonRpc
{
    /// <summary>
    /// Marks a service method that a worker serves only on the main connection; elsewhere the
    /// call is refused with an error reply.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class AllowOnlyOnMainConnectionAttribute : Attribute
    {
    }
}
