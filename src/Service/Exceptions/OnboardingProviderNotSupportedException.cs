/*
 * Onboarding-specific subtype that passes its message unchanged to the base exception.
 */
namespace Shared.Service.Exceptions
{
    public class OnboardingProviderNotSupportedException : ProviderNotSupportedException
    {
        public OnboardingProviderNotSupportedException(string message) : base(message)
        {
        }
    }
}
