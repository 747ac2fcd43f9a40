/*
 * Keeps an unused item upright on screen while its parent rotates. Each frame it counter-rotates
 * by the parent's z angle, with 180 degrees added when the player is north. Setting Used stops the
 * correction.
 */
using UnityEngine;

public class Item:Peldaro.MonoBehaviour
{
    public int Index;
    public GameItemTypes Type;
    public int OrbitIndex;

    private bool _used = false;
    private Transform _parentTransform;
    private Transform _thisTransform;
    private bool _myPositionSouth;

    public bool Used
    {
        get { return _used; }
        set { _used = value; }
    }

    void Start()
    {
        _thisTransform = transform;
        _parentTransform = _thisTransform.parent.transform;
        _myPositionSouth = GameManager.MyPositionSouth;
    }


    void Update()
    {
        if (!_used)
        {
            // Example: with the parent at 30 degrees and a north player, the item is set to -210
            // degrees.
            var angle = _parentTransform.localRotation.eulerAngles.z; 
            if (!_myPositionSouth)
            {
                angle += 180;
            }

            _thisTransform.localRotation = Quaternion.Euler(new Vector3(0, 0, -angle));
        }
    }


}
