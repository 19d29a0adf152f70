using System;
using System.Collections.Generic;
using ZaldeLix.Assets;
using LinqExtensions;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Drives a map through fade in, loading, waiting and fade out, and moves the player indicator
/// along the chosen transition.
/// </summary>
public class LoadScreenMap : MonoBehaviour
{
	private const int DELAY_FRAMES_AFTER_DONE = 8;
	
	public CanvasGroup map;
	public List<Transition> mapTransitions = new List<Transition>();
	protected List<Transition> transitionList = new List<Transition>();

	//Player indicator
	[Header("Player Transitions")]
	public LoadScreenPlayerIndicator playerIndicator;

	//State
	private MapState state;
	private float fadeT;
	private float fadeTargetT;
	private float fadeSpeed;
	private SceneManager.SceneTransition transition;
	private SceneLoadOperation operation;

	private Action callback;
	
	private int waitFrames;
	private float DeltaTime => Time.unscaledDeltaTime;

	public MapState State { get => state; set => state = value; }

	[Serializable]
	public class Transition
	{
		/// <summary>
		/// moveT runs from 0 to 1, or from 1 to 0 when reversed.
		/// </summary>
		[HideInInspector] public float moveT;
		[HideInInspector] public float moveTargetT;
		[HideInInspector] public LoadScreenPlayerIndicator indicator;
		[HideInInspector] public bool reversed;
		[HideInInspector] public bool standingStill;
		/// <summary>
		/// Frozen transitions show only the destination and never advance.
		/// </summary>
		[HideInInspector] public bool freezeEverything;
		public bool instantMove;
		public SceneInformation pointA;
		public SceneInformation pointB;
		public UIBezierTrailRenderer path;
		public CanvasGroup pointAImage;
		public CanvasGroup bridgeImage;
		public CanvasGroup pointBImage;
		private float DeltaTime => Time.unscaledDeltaTime;

		public virtual bool Contains(SceneEntryPoint? entryPoint)
		{
			return pointA.Contains(entryPoint) ||
			       pointB.Contains(entryPoint);
		}

		public virtual bool Contains(SceneIdentifier? scene)
		{
			return pointA.Contains(scene) ||
			       pointB.Contains(scene);
		}

		public virtual bool Contains(World? world)
		{
			return pointA.Contains(world) ||
			       pointB.Contains(world);
		}

		public virtual bool Contains(SceneInformation point)
		{
			return pointA.HasSimilarities(point) ||
			       pointB.HasSimilarities(point);
		}

		public virtual void SetDirection(SceneInformation a, SceneInformation b)
		{
			reversed = false;
			// Reversed when the route runs from pointB to pointA.
			if (b.HasSimilarities(pointA) ||
			    a.HasSimilarities(pointB))
			{
				reversed = true;
			}
		}

		public void SetForward(SceneInformation point)
		{
			if (Contains(point))
			{
				reversed = false;
				if (pointA.HasSimilarities(point))
				{
					// Swaps the ends so the given point becomes pointB.
					var swap = pointB;
					pointB = pointA;
					pointA = swap;
					reversed = true;
				}
			}
		}


		private CanvasGroup OriginImage => reversed ? pointBImage : pointAImage;
		private CanvasGroup BridgeImage => bridgeImage;
		private CanvasGroup DestinationImage => reversed ? pointAImage : pointBImage;

		public void SetIndicatorAlpha(float a)
		{
			if (indicator != null)
			{
				indicator.Alpha = a;
			}
		}

		public void SetUp(LoadScreenPlayerIndicator indicator, bool hidePath = false)
		{
			this.indicator = indicator;
			moveTargetT = reversed ? 0 : 1;
			// Starts at the opposite end to the target.
			moveT = 1f - moveTargetT;
			path.Reversed = reversed;

			path.Initialize(hidePath || freezeEverything);
			if ((indicator != null))
			{
				indicator.BezierRenderer = path;
				// Once set, instant movement stays on for this indicator.
				indicator.instantMove = freezeEverything || standingStill || indicator.instantMove;
				indicator.T = (reversed ? 1 : 0);
			}

			if (OriginImage != null)
			{
				OriginImage.alpha = freezeEverything ? 0 : 1f;
			}

			if (DestinationImage != null)
			{
				DestinationImage.alpha = freezeEverything ? 1f : 0f;
			}

			if (BridgeImage != null)
			{
				BridgeImage.alpha = freezeEverything ? 0 : 1;
			}
		}

		public void FadeImages()
		{
			if (pointAImage != null)
			{
				pointAImage.alpha = 1f - moveT;
			}

			if (pointBImage != null)
			{
				pointBImage.alpha = moveT;
			}
		}

		public void AdvanceT()
		{
			if (freezeEverything)
			{
				return;
			}

			// The indicator must be set before this runs, or this throws.
			moveT = Mathf.MoveTowards(moveT, moveTargetT, DeltaTime * indicator.MoveSpeed);
			var interpolatedValue = indicator.moveInterpolation.Get(moveT);

			indicator.T = interpolatedValue;

			FadeImages();
		}
	}

	public enum MapState
	{
		InActive,
		FadingIn,
		LoadingAsync,
		WaitingFrames,
		WaitingForUserInput,
		FadingOut,
	}

	private void Awake()
	{
		State = MapState.InActive;
		map.alpha = 0;
		waitFrames = DELAY_FRAMES_AFTER_DONE;
	}

	private void Update()
	{
		HandleState();
	}

	public virtual void Initialize(SceneInformation origin, SceneInformation destination)
	{
		var possibleTransition = GetTransition(origin, destination);
		possibleTransition.SetUp(playerIndicator);
		transitionList.Add(possibleTransition);
	}

	public Transition GetTransition(SceneInformation pointA, SceneInformation pointB)
	{
		Transition bestTransition = BestMatch(mapTransitions, pointA, pointB);

		// A transition to the same scene, or one with no match, shows the destination only.
		if (bestTransition == null || (pointA.SameScene(pointB)))
		{
			// having no valid transition can mean one of two things:
			// 1. our destination is the same as our origin
			// 2. our destination is not compatïble with any of our paths and we should animate magic (this means a bug, though!)
			bestTransition = BestMatch(mapTransitions, pointB);
			if (bestTransition == null)
			{
				Debug.Log("Absolutely no transitions were possible for playerneedle");
				// Needs at least one configured transition, or this index throws.
				bestTransition = mapTransitions[0];
			}

			bestTransition.freezeEverything = true;
			
			// The default origin makes only the destination settle the direction.
			bestTransition.SetDirection(default, pointB);
		}
		else
		{
			bestTransition.freezeEverything = false;
			bestTransition.SetDirection(pointA, pointB);
		}

		return bestTransition;
	}


	/* Entry points have the highest score because I can't imagine a situation in which the player
	is entering a scene from a random warp point. Since not much stuff in the game happens outside
	of the checkpoint scenes, I don't think it will be a huge issue. Worst case happens when there's
	no transition between entry points in different scenes; in which case, the fallback scenes are 
	accounted for. 
	
	After entry points, scenes score the highest, and worlds a few levels below that -
	just in case there IS a random warp point inside checkpoint scenes, or b)
	the load screen is un-realistically build. basically just a fail-safe if any weird thing happens
	in a build.
	
	BestMatch will also return null if they're really is no match at all between the origin and 
	destination. That will mean that the game is screwed. 
	
	I hope these comments are more helpful than confusing, honestly this is just what made
	the most sense for me to do, given the variety situations I could think of at the time. 
	
	* A better solution would definately be to Map the entire world hierarchy against each other.
	but that would cost more CPU time, and I don't think it's worth it at the moment.
	*/
	public Transition BestMatch(List<Transition> collection, SceneInformation pointA, SceneInformation pointB)
	{
		// Matches by entry point, then by scene, then by world, and returns the first match at the
		// most specific level.
		Transition bestTransition = null;

		//find edge score
		bestTransition = collection.Where(t => t.Contains(pointA.entryPoint)
		                                  && t.Contains(pointB.entryPoint)).FirstOrDefault();

		//find scene to scene score
		if (bestTransition == null)
		{
			bestTransition = collection.Where(t => t.Contains(pointA.scene)
			                                  && t.Contains(pointB.scene)).FirstOrDefault();
			if (bestTransition == null)
			{
				bestTransition = collection.Where(t => t.Contains(pointA.world)
				                                  && t.Contains(pointB.world)).FirstOrDefault();
			}
		}


		return bestTransition;
	}

	public Transition BestMatch(List<Transition> collection, SceneInformation pointB)
	{
		// Like the two-point match, but checks only the destination.
		Transition bestTransition = null;

		//find edge score, destination only
		bestTransition = collection.Where(t => t.Contains(pointB.entryPoint)).FirstOrDefault();

		if (bestTransition == null)
		{
			//search for scene
			bestTransition = collection.Where(t => t.Contains(pointB.scene)).FirstOrDefault();

			//fallback to only world
			if (bestTransition == null)
			{
				bestTransition = collection.Where(t => t.Contains(pointB.world)).FirstOrDefault();
			}
		}

		return bestTransition;
	}

	public void FadeOut(Action animationCompleteCallback)
	{
		fadeTargetT = 0;
		LoadScreen.Instance.backgroundMusicInterpolator.SetTarget(0);
		callback = animationCompleteCallback;
		State = MapState.FadingOut;
	}

	public void FadeIn(Action animationCompleteCallback, float duration)
	{
		// A duration of zero gives an infinite speed, so the fade finishes in one frame.
		fadeSpeed = 1f / duration;
		fadeT = 0;
		fadeTargetT = 1;
		callback = animationCompleteCallback;
		State = MapState.FadingIn;
	}

	public void StartLoadingAnimation(SceneLoadOperation asyncOperation)
	{
		operation = asyncOperation;
		callback = null;
		State = MapState.LoadingAsync;
	}

	public void WaitFrames(Action animationCompleteCallback)
	{
        callback = animationCompleteCallback;
		State = MapState.WaitingFrames;
    }

	public void LoadScreenDone(Action animationCompleteCallback)
	{
		callback = animationCompleteCallback;
		State = MapState.WaitingForUserInput;
	}

	private void HandleState()
	{
		switch (State)
		{
			default:
				break;

			case MapState.FadingOut:
				HandlePathAnimation();
				HandleMovingPlayer();
				HandleFading();
				break;

			case MapState.FadingIn:
				HandleFading();
				break;

			case MapState.LoadingAsync:
				HandlePathAnimation();
				break;

			case MapState.WaitingFrames:
				HandleWaitingFrames();
				break;

			case MapState.WaitingForUserInput:
				HandlePathAnimation();
				HandleMovingPlayer();
				break;
		}
	}

	protected void HandleFading()
	{
		fadeT = Mathf.MoveTowards(fadeT, fadeTargetT, DeltaTime * fadeSpeed);
		map.alpha = fadeT;
		for (var i = 0; i < transitionList.Count; i++)
		{
			transitionList[i].SetIndicatorAlpha(fadeT);
		}
		
		// Reaching the target ends the fade, sets the map inactive and fires the callback once.
		if (fadeT == fadeTargetT)
		{
			State = MapState.InActive;
			InvokeCallback();
		}
	}

	private void HandlePathAnimation()
	{
		// Loading progress is shaped by the curve to give the path length.
		var pathInterpolation = LoadScreen.Instance.bezierAppearInterpolation.Get(operation.SceneProgress / 1f);
		var complete = 0;
		var pathCompletetion = 0.8f;

		for (var i = 0; i < transitionList.Count; i++)
		{
			if (!pathCompleteCallbackInvoked)
			{
				// A transition counts as complete when it has no path or its path is past 0.8.
				complete = (transitionList[i].path == null || (transitionList[i].path.T >= pathCompletetion)) ? complete + 1 : complete;
				if (complete >= transitionList.Count)
				{
					State = MapState.InActive;
					InvokeCallback();
					// The scene is allowed to activate only when every path is drawn far enough,
					// so the map shows first.
					operation.AllowSceneActivation = true;
					pathCompleteCallbackInvoked = true;
				}
			}

            // A transition with no path is counted as complete but still written to here.
            transitionList[i].path.T = pathInterpolation;
		}
	}

	private bool pathCompleteCallbackInvoked = false;
	
	private void HandleWaitingFrames()
	{
		// The counter is not reset, so a map waits only once.
		waitFrames--;
		if (waitFrames <= 0)
		{
			State = MapState.InActive;
			InvokeCallback();
		}
	}

	private void HandleMovingPlayer()
	{
		for (var i = 0; i < transitionList.Count; i++)
		{
			transitionList[i].AdvanceT();
		}
	}

	private void InvokeCallback()
	{
		// Clears the callback before calling it, so a callback may safely set a new one.
		var swap = callback;
		callback = null;
		swap?.Invoke();
	}
}
