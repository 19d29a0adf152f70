/*
 * On the first post-load event after Start, copies the W02_TrainManPositionID variable into
 * W02_TrainManPositionIDPrevious; later loads leave it alone.
 */
using ZaldeLix;
using UnityEngine;

public sealed class TrainManSetStartVariable : MonoBehaviour
{
	private bool firstLoadDone;

	private void Start()
	{
		SaveManager.OnPostLoad += HandlePostLoad;
	}

	private void HandlePostLoad()
	{
		if (firstLoadDone)
			return;

		var previousID = VariableManager.Get(Variable.W02_TrainManPositionID);
		VariableManager.Set(Variable.W02_TrainManPositionIDPrevious, previousID);

		firstLoadDone = true;
	}
}
