/*
 * Keeps itself alive across scene loads and runs the game's scene cycle. After the splash screen
 * it plays Movie, then alternates Stage and Movie forever. Each scene waits until GoNextPhase
 * clears the shared static flag.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public sealed class GameManager : MonoBehaviour
{
    static bool condition_wait_ = false;

    void Awake () {
        DontDestroyOnLoad (this.transform.gameObject);
	}
	
    IEnumerator playSceneAndBlock (string scene_name) {
        UnityEngine.SceneManagement.SceneManager.LoadScene (scene_name);
        // The flag is set after the load is requested. A GoNextPhase call made before this point
        // is overwritten, and the coroutine still waits.
        condition_wait_ = true;
        while (condition_wait_) yield return null;
    }

	IEnumerator Start () {
        while (Application.isShowingSplashScreen) {
            yield return null;
        }
        
        yield return StartCoroutine (playSceneAndBlock ("Movie"));
        while (true) {
            yield return StartCoroutine (playSceneAndBlock ("Stage"));
            yield return StartCoroutine (playSceneAndBlock ("Movie"));
        }
	}

    public static void GoNextPhase () {
            condition_wait_ = false;
    }
}
