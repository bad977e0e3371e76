/*
 * Plain data holder pairing screen and content strings with a dictionary of named options.
 */
using System.Collections.Generic;

using static quanerel.Core.MobileApp;

namespace quanerel.Core
{
    public struct CoreSubScreenReference
    {
        public string Screen;
        public string Content;
        public Dictionary<string, object> Options;
    }
}
