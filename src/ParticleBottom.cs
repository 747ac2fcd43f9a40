/*
 * Animates a UISprite by cycling three sprite names every 0.1 s, using the turn set or the attack
 * set according to the status. Stop leaves the current frame showing. Each change of state
 * restarts the cycle at the first frame.
 */
using UnityEngine;
using Random = System.Random;

public class ParticleBottom : MonoBehaviour
{
    public enum ParticleBottomStatus
    {
        MyTurn,
        Attack,
        Stop
    }

    private UISprite _sprite;

    /// <summary>
    /// Both sets share _index, so they must have the same length, which is three here.
    /// </summary>
    private string[] _myTurnSpriteNames = new[] { "effect_bg_turn_01", "effect_bg_turn_02", "effect_bg_turn_03" };
    private string[] _attackSpriteNames = new[] { "effect_bg_attack_01", "effect_bg_attack_02", "effect_bg_attack_03" };

    private int _index = 0;
    private ParticleBottomStatus _status = ParticleBottomStatus.Stop;
    private float _period = 0.1f;
    private float _nextActionTime;

    void Start()
    {
        _sprite = gameObject.GetComponent<UISprite>();
        _nextActionTime = Time.time;
    }

    void Update()
    {
        if (Time.time > _nextActionTime)
        {
            switch (_status)
            {
                case ParticleBottomStatus.MyTurn:
                    _sprite.spriteName = _myTurnSpriteNames[_index];
                    // Wraps after the last name, so the frames run 0, 1, 2, 0.
                    if (++_index > _myTurnSpriteNames.Length - 1)
                    {
                        _index = 0;
                    }
                    break;
                case ParticleBottomStatus.Attack:
                    _sprite.spriteName = _attackSpriteNames[_index];
                    if (++_index > _attackSpriteNames.Length - 1)
                    {
                        _index = 0;
                    }
                    break;
                default:
                    break;
            }
            // Adds the period to the schedule rather than resetting it to now, so after a slow
            // frame the next frames catch up one step each.
            _nextActionTime += _period;
        }
    }

    public void Stop()
    {
        _index = 0;
        _status = ParticleBottomStatus.Stop;
    }

    public void MyTurn()
    {
        _index = 0;
        _status = ParticleBottomStatus.MyTurn;
    }

    public void Attack()
    {
        _index = 0;
        _status = ParticleBottomStatus.Attack;
    }
}
