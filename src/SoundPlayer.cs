/*
 * Holds three AudioSources per sequencer row, each on its own new GameObject, in a static array so
 * GridController can call PlayRow and SetClipOnRow without a reference. The array is built in
 * Awake, which has to run before any caller sets clips. Volume from the slider is applied to every
 * source.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SoundPlayer : MonoBehaviour
{
    private float _volume = 0.5f;

    public Slider VolumeSlider;
    private Text _volumeText;

    /// <summary>
    /// Indexed [row, slot]; all slots of a row share one clip.
    /// </summary>
    private static AudioSource[,] _sources;
    private static readonly int SOURCES_COUNT_ON_ROW = 3;

    /// <summary>
    /// Метод изменения громкости для всех источников.
    /// </summary>
    /// <value>The volume.</value>
    public float volume
    {
        get { return _volume; }
        set
        {
            _volume = value;
            foreach (AudioSource source in _sources)
                source.volume = value;
        }
    }

    void Awake()
    {
        _sources = new AudioSource[GridController.ROWS, SOURCES_COUNT_ON_ROW];

        for (int row = 0; row < GridController.ROWS; row++)
        {
            for (int j = 0; j < SOURCES_COUNT_ON_ROW; j++)
            {
                _sources[row, j] = CreateGameObjectWithAudioSource();
                _sources[row, j].name = "Row_" + row + "Source_#" + j;
            }
        }
    }

    void Start()
    {
        _volumeText = VolumeSlider.transform.parent.FindChild("HeaderText").GetComponent<Text>();
        VolumeSlider.onValueChanged.AddListener((value) =>
        {
            volume = value;
            // For example 0.75 shows "Volume: 75%".
            _volumeText.text = "Volume: " + (int)(value * 100) + '%';
        });
    }

    private AudioSource CreateGameObjectWithAudioSource()
    {
        GameObject go = new GameObject("AudioSource", new Type[] { typeof(AudioSource) });
        return go.GetComponent<AudioSource>();
    }

    public static void PlayRow(int row)
    {
        bool allBusy = true;
        // Plays on the first idle source, so up to three hits of one row can overlap; when all
        // three are busy, source 0 restarts from the beginning.
        for (int i = 0; i < SOURCES_COUNT_ON_ROW; i++)
        {
            if (_sources[row, i].isPlaying != true)
            {
                allBusy = false;
                _sources[row, i].Play();
                break;
            }
        }
        if (allBusy)
            _sources[row, 0].Play();
    }

    public static void SetClipOnRow(AudioClip clip, int row)
    {
        for (int i = 0; i < SOURCES_COUNT_ON_ROW; i++)
        {
            _sources[row, i].clip = clip;
        }
    }

}
