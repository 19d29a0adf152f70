/*
 * Base for launcher panels: gathers child DownloadableItem components on Awake and passes each one
 * the view on Initialize.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Brivono.Launcher
{
	internal abstract class DownloadableDistributor : MonoBehaviour
	{
		protected List<DownloadableItem> _children;
		protected LauncherView _view;
		protected LauncherModel _model;

		private void Awake()
		{
			// Sorted by sibling index so that list position matches hierarchy order, which
			// subclasses use as the item index.
			_children = GetComponentsInChildren<DownloadableItem>().OrderBy(c => c.transform.GetSiblingIndex()).ToList();
		}

		public virtual void Initialize(LauncherView launcherView, LauncherModel model)
		{
			_view = launcherView;
			_model = model;
			foreach (var c in _children)
			{
				c.Initialize(launcherView);
			}
		}
	}
}
