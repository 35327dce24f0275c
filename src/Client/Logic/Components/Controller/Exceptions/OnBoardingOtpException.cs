using System;

namespace Shared.Client.Logic.Components.Controller.Exceptions
{
    /// <summary>
    /// The controller wants a second factor enrolled before it on-boards this device; OtpMessage
    /// is its text for the user.
    /// </summary>
    public class OnBoardingOtpException : Exception
    {
        public string OtpMessage { get; set; }
    }
}
