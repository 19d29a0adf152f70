/*
 * Builds the launcher's shared assets: one remote visual per configured icon, plus the
 * localization table built from a CSV fetched through the WebHelper. Icon downloads are started
 * but not awaited, so Icons can hold entries whose Value is still null, while Create does wait for
 * the localization text before returning.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using UnityEngine;

namespace Brivono.Launcher
{
    internal class Assets : System.IDisposable
    {
        public Localizations Localizations { get; private set; }
        public Dictionary<string, RemoteValue<Visual>> Icons { get; private set; }
        
        public static async Task<Assets> Create(InternalAssets internalAssets, string serverPath, 
                                                CultureInfo language, WebHelper webHelper)
        {
            var result = new Assets
            {
                Icons = new Dictionary<string, RemoteValue<Visual>>()
            };

            foreach (var iconData in internalAssets.icons)
            {
                var visual = new RemoteValue<Visual>(serverPath + "/" + iconData.Value);
                visual.Download();
                result.Icons[iconData.Key] = visual;
            }

            // Localizations.Create also sets the static current language that GetString reads, so
            // text lookups made before this completes find no data.
            result.Localizations = await Localizations.Create(await webHelper.GetText(internalAssets.localizationsPath), language);
            
            return result;
        }
      
        public void Dispose()
        {
            Icons = null;
            Localizations.Dispose();
        }
    }
}
