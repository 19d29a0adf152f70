/*
 * Plays a random clip from the array on this object's AudioSource when E is pressed; integer
 * Random.Range excludes its upper bound, so every index drawn is valid.
 */
using UnityEngine;

public sealed class SpeakTester : MonoBehaviour
{
    public AudioClip[] dummySpeakArray;
    private AudioSource myAudio;

    void Awake()
    {
        myAudio = transform.GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            int randomIndex = Random.Range(0, dummySpeakArray.Length);
            myAudio.clip = dummySpeakArray[randomIndex];
            myAudio.Play();
        }
    }
}
