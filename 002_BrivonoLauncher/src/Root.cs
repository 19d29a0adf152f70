/*
 * Root content for the launcher: Create first builds the Assets (icons and localizations) from the
 * init data, then returns a Root that exposes those assets and the list of game names to load.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Brivono.Launcher
{

    internal class Root
    {
        private InitData InitData
        {
            set => _initData = value;
        }
        
        private InitData _initData;

        /// <summary>
        /// Game names in init-data order; LauncherModel reorders a copy so that home games come
        /// first.
        /// </summary>
        public List<string> Games { get; private set; } = new List<string>();
        public Assets Assets { get; private set; }

        public static async Task<Root> Create(InitData initData, CultureInfo language, string serverPath,
                                              WebHelper webHelper)
        {
            Debug.Log(new InternalAssets());
            var assets = await Assets.Create(initData.assets, serverPath, language, webHelper);
            
            return new Root()
            {
                Assets = assets,
                InitData = initData,
                Games = initData.games
            };
        }
    }
}
