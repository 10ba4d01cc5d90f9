/*
 * Swaps a button's Image sprite between two states on each click, exposing the state through isOn.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TwoStatesButton : MonoBehaviour
{

    private Image _image;

    public bool _isOn = false;
    public Sprite[] StateSprites = new Sprite[2]; // [0] - first, [1] - second

    public bool isOn
    {
        get { return _isOn; }
        set
        {
            // Every assignment flips the state whatever value is given; StateSprites[0] shows off
            // and [1] shows on.
            _isOn = !_isOn;
            _image.sprite = StateSprites[Convert.ToInt16(_isOn)];
        }
    }

    void Start()
    {
        _image = GetComponent<Image>();
        GetComponent<Button>().onClick.AddListener(() =>
        {
            isOn = !isOn;
        });
    }
}
