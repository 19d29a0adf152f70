/*
 * Shows news for the active game. When the game changes, items are cleared and refilled from the
 * model's news. Newly found news appears only if it belongs to the active game. A click either
 * plays an embedded video or runs the link's action.
 */
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Brivono.Launcher
{
	internal class NewsDistributor : DownloadableDistributor
	{
		private VideoViewer _videoViewer;

		public void Initialize(LauncherView launcherView, LauncherModel model, VideoViewer videoViewer)
		{
			base.Initialize(launcherView, model);
			model.OnNewsFound += news => { _ = ModelOnOnNewsFound(news); };
			_view.ActiveGameChanged += game => { _ = ActiveGameChanged(game); };
			_videoViewer = videoViewer;
			foreach (var c in _children)
			{
				var clickableItem = c.GetComponent<ClickableItem>();
				if (clickableItem == null) continue;
				clickableItem.OnClick.AddListener(() =>
				{
					OnNewsClicked(c.Downloadable as News);
				});
			}
		}

		private void OnNewsClicked(News news)
		{
			var parsed = WebHelper.Instance.ParseLink(news?.Link);
			if (parsed.Item1 == LinkType.EmbeddedVideo)
			{
				_videoViewer.PlayVideo(news);
				return;
			}
			parsed.Item3?.Invoke();
		}

		private async Task ActiveGameChanged(Game game)
		{
			if (game == null) return;
			// First() expects at least one child item.
			Navigation.TrySelect(_children.First().gameObject);
			foreach (var newsItem in _children)
			{
				newsItem.SetDownloadable(null);
				if (!_model.News.TryGetValue(game, out var newsList) || newsList == null) continue;
				foreach (var n in newsList)
				{
					_children[n.Index].SetDownloadable(n);
					SetName(n.Index, n);
				}
			}
		}

		private async Task ModelOnOnNewsFound(News news)
		{
			// Checked against the view's active game, so news for other games is ignored until
			// ActiveGameChanged loads it from the model.
			if (news.Parent != _view.ActiveGame) return;
			await _children[news.Index].SetDownloadable(news);
			SetName(news.Index, news);
		}

		private void SetName(int index, News news)
		{
			// Keeps only the text after the last slash, so "patch/notes" becomes "notes".
			_children[index].name = news.Name.Split('/').LastOrDefault();
		}
	}
}
