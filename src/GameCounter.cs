/*
 * Runs the per-turn countdown shown on this object's UILabel. Update works out the seconds left
 * from the start time, the timeout and a speed multiplier, and when the count passes zero it
 * reports a timeout to Game through ShootResult, using a satellite from GameManager.
 * StartCountDown must run before Update does anything, because it sets _running and, through
 * SetTimeout, _countDownStartedAt. AddTime, SpeedUpTime and ReleaseSpeedUpTime rebase _turnTimeout
 * and _countDownStartedAt so the time left carries over. The colours and blinking of both labels
 * follow _emergency and _countDownType through UpdateColorAndBlink.
 */
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class GameCounter : MonoBehaviour
{
    /// <summary>
    /// Latches once a timeout has been handled, so ShootResult fires once per countdown; SetTimeout
    /// clears it.
    /// </summary>
    private bool _countDownTimeout = false;
    /// <summary>
    /// Seconds left at the moment _countDownStartedAt was taken, counted at the current multiplier.
    /// </summary>
    private float _turnTimeout = 20f; //Turn timeout time.
    /// <summary>
    /// Scales elapsed real time; at 2 the count drops two seconds for every real second.
    /// </summary>
    private float _timerMultiplier = 1.0f;
    private float _countDownStartedAt;

    /// <summary>
    /// True while the last-seconds sound plays, so Emergency runs once per entry into the final
    /// band and not every frame.
    /// </summary>
    private bool _playingCountDown = false;

    private UILabel _countDownCountLabel;
    private AudioSource CountDownSoundSource;


    private UILabel _gameStatusLabel;

    private bool _running = false;

    private Game _game;

    private GameCountDownType _countDownType;

    /// <summary>
    /// Set by Emergency and cleared by SetTimeout, Initialize and AddTime; while true it overrides
    /// the type colour in UpdateColorAndBlink.
    /// </summary>
    private bool _emergency = false;

    /// <summary>
    /// Guards the one-time item button disable in the last second.
    /// </summary>
    private bool _disableButtons = false;

    /// <summary>
    /// Chooses the counter's rotation and the sign of the status offset in ApplyEffect.
    /// </summary>
    private bool _south = true;

    void Awake()
    {
        _game = GameObject.Find("Game").GetComponent<Game>();
        _countDownCountLabel = gameObject.GetComponent<UILabel>();
        _gameStatusLabel = GameObject.Find("GameStatusLabel").GetComponent<UILabel>();
        CountDownSoundSource = GameObject.Find("CountDownSound").GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!_running) return;

        // Example: timeout 20, started 6 s ago at multiplier 1.5 gives 20 - 6 * 1.5 = 11 seconds
        // left.
        float counter = _turnTimeout - (Time.time - _countDownStartedAt) * _timerMultiplier;

        //Time Out
        if (!_countDownTimeout && counter < 0)
        {
            _countDownTimeout = true;

            //timeout label
            _countDownCountLabel.text = "0";

            // The branches pick whose satellite is lost, and the timeout is settled locally only
            // on my turn or in AI games.
            if (GameManager.gameState == GameState.MyTurn)
            {
                //Take one of my satellites on timeout

                var satellite = GameManager.GetFirstMySateOnSlot();
                // Differs from the AI branch only in the third argument and in the satellite being
                // one of mine.
                _game.ShootResult(false, true, true, satellite.transform.localPosition, GameDistanceParticleType.Oops);
            }
            else if (GameManager.gameType == GameType.AI)
            {
                //Ai Timeout
                var satellite = GameManager.GetFirstOppSateOnSlot();
                _game.ShootResult(false, true, false, satellite.transform.localPosition, GameDistanceParticleType.Oops);
            }
            else
            {
                //opp timeout
                Debug.Log("Opp Timeout");
            }
        }
        else if (!_countDownTimeout)
        {
            // The bands are checked from the lowest up. At 1 s or less the item buttons are turned
            // off once. Between 1 and 5 s the emergency starts once. Above 5 s a playing countdown
            // sound stops, which happens when AddTime lifts the count back up.
            if (counter <= 1)
            {
                if (!_disableButtons)
                {
                    _game.DisableItemButtons();
                    _disableButtons = true;
                }
               
            }
            else if (counter <= 5)
            {
                if (!_playingCountDown)
                {
                    Emergency();
                    _playingCountDown = true;
                }
            }
            else
            {
                if (_playingCountDown)
                {
                    CountDownSoundSource.Stop();
                    _playingCountDown = false;
                }
            }

            // The shown number rounds up, so 4.3 shows 5 and 0.2 shows 1; "0" appears only through
            // the timeout branch.
            var current = (int)(counter + 1);
            // Writes the label only when the whole number changes.
            if (_countDownCountLabel.text != current.ToString())
            {
                _countDownCountLabel.text = current.ToString();
            }
        }
    }

    /// <summary>
    /// North turns the counter 180 degrees about z, so it reads the right way up for that player.
    /// </summary>
    public void SetDirection(bool south)
    {
        _south = south;
        if (_south)
        {
            gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
        }
        else
        {
            gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 180));
        }
    }

    /// <summary>
    /// Resets the look for a new turn: back to the origin, both labels shown, status text cleared,
    /// sound stopped, multiplier 1 and Normal type. It does not start counting.
    /// </summary>
    public void Initialize()
    {
        PeldaroTweenManager.tweenPosition(gameObject, 0.2f, UITweener.Method.Linear, new Vector3(0, 0, 0));
        PeldaroTweenManager.tweenAlpha(gameObject, 0.1f, 0, UITweener.Style.Once, UITweener.Method.Linear, 1, null);
        PeldaroTweenManager.tweenAlpha(_gameStatusLabel.gameObject, 0.5f, 0, UITweener.Style.Once, UITweener.Method.EaseInOut, 1f, null);
        _gameStatusLabel.text = string.Empty;

        CountDownSoundSource.Stop();
        _emergency = false;
        _disableButtons = false;

        _timerMultiplier = 1f;

        SetCountDownType(GameCountDownType.Normal);
    }

    /// <summary>
    /// Apart from IncreaseCounter, this is the only place that sets _running to true.
    /// </summary>
    public void StartCountDown(float timeout)
    {
        _running = true;
        SetTimeout(timeout);
    }

    /// <summary>
    /// Restarts the clock from now. It keeps _running and the multiplier, and the label shows the
    /// raw timeout, such as "20".
    /// </summary>
    public void SetTimeout(float timeout)
    {
        //reset
        _turnTimeout = timeout;
        _countDownTimeout = false;
        _countDownStartedAt = Time.time;

        _turnTimeout = timeout;

        _emergency = false;

        _countDownCountLabel.text = _turnTimeout.ToString();
        PeldaroTweenManager.tweenAlpha(gameObject, 0.1f, 0, UITweener.Style.Once, UITweener.Method.Linear, 1.0f, null); //fadein
    }

    /// <summary>
    /// Freezes the count, since Update returns early from now on, and silences the sound.
    /// </summary>
    public void Stop()
    {
        _running = false;
        CountDownSoundSource.Stop();
        if (_turnTimeout < 2f)
        {
            _countDownCountLabel.text = "0";
        }
           
    }

    //hit time only
    IEnumerator IncreaseCounter(float time)
    {
        float duration = 1.0f;

        // One second spread over the added seconds is the step of the waits below.
        float waitUnit = duration/time;
        // A negative time gives a negative unit, which is clamped so every wait is zero.
        if (waitUnit < 0f)
        {
            waitUnit = 0f;
        }

        // uIndex starts at -time/2 and rises by 1 each step, so the waits shrink to 0 at the
        // middle and then grow again. For time 4, waitUnit is 0.25 and the waits are 0.5, 0.25, 0,
        // 0.25, 0.5.
        float uIndex = time/2*-1;

        // Uses the same count as Update, truncated, so the label ticks from the current value up
        // to value + time, covering time + 1 steps.
        int from = (int)(_turnTimeout - (Time.time - _countDownStartedAt) * _timerMultiplier);
        int to = (int)(from + time);

        float startAt = Time.time;

        for(int i=from; i <= to; )
        {
            var wait = uIndex<0 ? Mathf.Abs(uIndex)*waitUnit : uIndex == 0 ? 0 : uIndex*waitUnit;
            Debug.Log("IncreaseCounter uIndex:" + uIndex + ",waitUnit: "+ waitUnit +",i:" + i + ",wait:" + wait);
            // Ends the ticking early once the counter is running again.
            if (_running)
                break;

            yield return new WaitForSeconds(wait);
            _countDownCountLabel.text = i.ToString("#,##0");
            i++;
            uIndex += 1;
        }


        //time stopped while waiting
        if (!_running)
        {
            // Moving the start forward by the time spent ticking keeps those seconds out of the
            // count, and _turnTimeout gains the added seconds.
            _countDownStartedAt += (Time.time - startAt);
            _turnTimeout += time;
            _running = true;
        }


    }

    /// <summary>
    /// Update is paused while the coroutine ticks the label up; the coroutine then resumes
    /// counting. The emergency colour is cleared at once.
    /// </summary>
    public void AddTime(float time)
    {
        //Stop temporarily
        _running = false;
        StartCoroutine(IncreaseCounter(time));

        _emergency = false;
        UpdateColorAndBlink();
    }


    public void SpeedUpTime(float multiplier)
    {
        // Folds the time already spent at the old rate into _turnTimeout and restarts the clock,
        // so the new rate applies only from now. With 20 s, 5 s spent at 1.0 and then multiplier
        // 2, 15 s are left and they fall 2 per second.
        _turnTimeout = _turnTimeout - (Time.time - _countDownStartedAt) * _timerMultiplier;
        _countDownStartedAt = Time.time;
        _timerMultiplier = multiplier;
    }

    public void ReleaseSpeedUpTime()
    {
        // Same rebase as SpeedUpTime, but back to rate 1.
        _turnTimeout = _turnTimeout - (Time.time - _countDownStartedAt) * _timerMultiplier;
        _countDownStartedAt = Time.time;
        _timerMultiplier = 1f;
    }

    public void SetCountDownType(GameCountDownType type)
    {
        _countDownType = type;
        UpdateColorAndBlink();
    }

    /// <summary>
    /// Emergency wins: emergency colour, and the counter blinks, which stops the status blink.
    /// Otherwise the type colour is used and the counter stops blinking; only the Attacked type
    /// makes the status label blink.
    /// </summary>
    private void UpdateColorAndBlink()
    {
        Debug.Log("UpdateColorAndBlink :"+_emergency + ", _countDownType: " +_countDownType);
        //When emergency
        if (_emergency)
        {
            _countDownCountLabel.color = GameUtils.GetCountDownEmergencyColor();
            _gameStatusLabel.color = GameUtils.GetCountDownEmergencyColor();

            StartBlink();
        }
        else
        {
            _countDownCountLabel.color = GameUtils.GetCountDownColor(_countDownType);
            _gameStatusLabel.color = GameUtils.GetCountDownColor(_countDownType);

            if (_countDownType == GameCountDownType.Attacked)
            {
                StopBlink();
                StartBlinkMsg();
            }
            else
            {
                StopBlink();
            }
        }

    }

    /// <summary>
    /// A non-empty message is shown and shifts the counter 40 up when south or 40 down when north.
    /// An empty message clears the text and moves the counter back.
    /// </summary>
    public void ApplyEffect(GameCountDownType type, string msg)
    {
        if (msg != string.Empty)
        {
            _gameStatusLabel.text = msg;

            //Move count down
            PeldaroTweenManager.tweenPosition(gameObject, 0.2f, UITweener.Method.Linear, new Vector3(0, _south ? 40 : -40, 0));
        }
        else
        {
            _gameStatusLabel.text = string.Empty;

            //back to original position
            PeldaroTweenManager.tweenPosition(gameObject, 0.2f, UITweener.Method.Linear, new Vector3(0, 0, 0));

            StartBlinkMsg();
        }




        // Runs last, so its blink choice for the status label decides the final state.
        SetCountDownType(type);

    }

    /// <summary>
    /// Called by Update once the count enters the last five seconds; it switches to the emergency
    /// look and plays the sound.
    /// </summary>
    private void Emergency()
    {
        _emergency = true;
        UpdateColorAndBlink();
        CountDownSoundSource.Play();
    }


    /// <summary>
    /// Loops the counter's alpha tween and ends the status blink, so only one of the two labels
    /// blinks.
    /// </summary>
    private void StartBlink()
    {
        PeldaroTweenManager.tweenAlpha(
            gameObject, 
            1f, 
            0,
            UITweener.Style.Loop,
            UITweener.Method.Linear,
            0,
            null
            );

        StopBlinkMsg();
    }

    /// <summary>
    /// Replaces the looping counter tween with a one-shot one and also ends the status blink.
    /// </summary>
    private void StopBlink()
    {
        PeldaroTweenManager.tweenAlpha(
            gameObject,
            0,
            0,
            UITweener.Style.Once,
            UITweener.Method.Linear,
            1,
            null
            );

        StopBlinkMsg();
    }

    /// <summary>
    /// Loops the status label's alpha with ease-in-out.
    /// </summary>
    private void StartBlinkMsg()
    {
        PeldaroTweenManager.tweenAlpha(
            _gameStatusLabel.gameObject,
            1f,
            0,
            UITweener.Style.Loop,
            UITweener.Method.EaseInOut,
            0.1f,
            null
            );
    }

    /// <summary>
    /// Ends the status loop with a one-shot tween on the same label.
    /// </summary>
    private void StopBlinkMsg()
    {
        PeldaroTweenManager.tweenAlpha(
            _gameStatusLabel.gameObject,
            0,
            0,
            UITweener.Style.Once,
            UITweener.Method.EaseInOut,
            1,
            null
            );
    }

}
