/*
 * Wraps a list of localized strings, reading the first as a header and the second as a body; a
 * missing position reads as an empty string.
 */
using System.Collections.Generic;

namespace Brivono.Launcher
{
    internal class TextContent
    {
        public List<string> Content { get; }
        
        public TextContent(IEnumerable<string> data)
        {
            // Copying enumerates the source once, so deferred lookups run here; a null entry stays
            // null.
            Content = new List<string>(data);
        }


        public string Header
        {
            get
            {
                if (Content.Count <= 0)
                    return string.Empty;

                return Content[0];
            }
        }

        public string Body
        {
            get
            {
                if (Content.Count <= 1)
                    return string.Empty;

                return Content[1];
            }
        }
    }
}
