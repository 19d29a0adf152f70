/*
 * Fills the game grid as the model reports games and routes item clicks to the view's SetGame. It
 * also sizes the grid cells once, from the aspect ratio of the first thumbnail that has a texture.
 */
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Brivono.Launcher
{
	internal class GameDistributor : DownloadableDistributor
	{
		[SerializeField]
		private GridLayoutGroup _gridLayoutGroup;
		[SerializeField]
		private InfoBox _infoBox;

		private bool _initialized;

		private void Reset()
		{
			_gridLayoutGroup = GetComponent<GridLayoutGroup>();
		}

		public override void Initialize(LauncherView launcherView, LauncherModel model)
		{
			base.Initialize(launcherView, model);
			_infoBox.Initialize(launcherView, _gridLayoutGroup, _children);
			model.OnGameFound += game => { _ = ModelOnOnGameFound(game); };
			foreach (var c in _children)
			{
				if (c.TryGetComponent(out ClickableItem clickableItem))
				{
					clickableItem.OnClick.AddListener(() =>
					{
						_view.SetGame(c.Downloadable as Game);
					});
				}
			}
		}

		private async Task ModelOnOnGameFound(Game game)
		{
			await _children[game.Index].SetDownloadable(game);
			_children[game.Index].name = game.Name;
			// Cell sizing happens only once. After one thumbnail with a texture sets the width,
			// later games skip the thumbnail download.
			if (_initialized) return;
			var thumbnail = await game.Thumbnail.Download();
			if (thumbnail.Texture != null)
			{
				var aspectRatio = thumbnail.Texture.GetAspectRatio();
				var y = _gridLayoutGroup.cellSize.y;
				// Height stays fixed and width follows the texture. For example, height 200 with a
				// ratio of 1.5 gives a width of 300.
				var x = y * aspectRatio;
				_gridLayoutGroup.cellSize = new(x, y);
				_initialized = true;
			}
		}
	}
}
