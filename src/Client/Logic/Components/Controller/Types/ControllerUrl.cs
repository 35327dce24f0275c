/*
 * Holds a controller's base Uri with an optional SPA configuration, and ToString returns the Uri
 * text that appears in log messages.
 */
using System;
using Shared.Client.Spa;

namespace Shared.Client.Logic.Components.Controller.Types
{
    public class ControllerUrl
    {
        public readonly Uri Url;
        public readonly SpaConfig Spa;

        public ControllerUrl(Uri url, SpaConfig spa = null)
        {
            Url = url;
            Spa = spa;
        }

        public override string ToString()
        {
            return Url.ToString();
        }
    }
}
