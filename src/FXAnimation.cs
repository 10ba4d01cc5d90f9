/*
 * Plays a one-shot sprite sequence on this object's Image, showing each frame for its own duration
 * and hiding the Image when done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FXAnimation : MonoBehaviour
{
    private Image _image;
    public Sprite[] frames = new Sprite[12];
    /// <summary>
    /// Seconds per frame, indexed by frame number, so frames must not hold more than 12 sprites.
    /// </summary>
    private float[] _stepTimes = {0.07f, 0.07f, 0.07f, 0.07f, 0.03f, 0.03f, 0.03f, 0.07f, 0.03f, 0.03f, 0.1f, 0.06f};

    // Use this for initialization
	void Awake () {
        _image = GetComponent<Image>();
	}

    public void Play()
    {
        // Restarts from the first frame if already playing.
        StopAllCoroutines();
        StartCoroutine(Animation());
    }

    IEnumerator Animation()
    {
        _image.enabled = true;
        _image.sprite = frames[0];
        for (int i = 0; i < frames.Length; i++)
        {            
            _image.sprite = frames[i];
            float timer = 0;
            // Time accumulates before the check, so each frame shows for at least one render; 0.07
            // s at 60 fps lasts about five.
            while (( timer += Time.deltaTime)< _stepTimes[i])
            {
                yield return null;
            }
            
        }
        _image.enabled = false;
    }
}
