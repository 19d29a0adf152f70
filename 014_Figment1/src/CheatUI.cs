/*
 * Builds an in-game menu of buttons for developer cheats and scene entry points. Start hides the
 * menu at once, then fills it only if a DeveloperCheats object exists. Each cheat button invokes a
 * method by name from developerCheatMethods, and each level button loads a scene behind a load
 * screen.
 */
using System.Collections.Generic;
using ZaldeLix.Reflection;
using ZaldeLix.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// InGame menu for both cheats and level selecting

public sealed class CheatUI : MonoBehaviour {

	public List<string> developerCheatMethods = new List<string>();

	public Transform buttonParent;
	public Button buttonPrefab;

	DeveloperCheats cheats;

	SceneEntryPoint[] scenes;

	void Start() {
		HandleCheatsChanged(false);

		cheats = FindObjectOfType<DeveloperCheats>();

		if(cheats != null){
			SetButtons();
		}
	}

	void SetButtons(){
		SetCheatButtons();
		SetLevelButtons();
	}

	void SetCheatButtons(){
		foreach (var cheatMethod in developerCheatMethods) {
			CreateButton(cheatMethod, delegate {
				cheats.InvokeVoid(cheatMethod);
			});
		}
	}
	void SetLevelButtons(){
		scenes = System.Enum.GetValues(typeof(SceneEntryPoint)) as SceneEntryPoint[];

		Debug.Log(string.Format("There are {0} scenes.", scenes.Length));

		// Starts at the third enum value, so the first two entry points get no button.
		for (int i = 2; i < scenes.Length; i++) {
			// This per-iteration copy matters because the closure would otherwise capture the
			// shared loop variable i, and every button would see its final value.
			int index = i;
			CreateButton(scenes[i].ToString(), delegate {
				SceneManager.LoadScene(scenes[index], SceneManager.LoadMode.UseLoadscreen, true);
			});
		}
	}

	Button CreateButton(string name, System.Action action) {
		GameObject buttonObj = Instantiate(buttonPrefab.gameObject, buttonParent);
		Button button = buttonObj.GetComponent<Button>();
		buttonObj.GetComponentInChildren<Text>().text = name;
		button.onClick.AddListener(new UnityAction(action));
		return button;
	}

	void HandleCheatsChanged(bool state) {
		gameObject.SetActive(state);
	}
}
