// Stand-in for iTween (the Hashtable-driven tweening script): MoveTo with the keys the game
// passes ("position", "time", "islocal", "delay", "easetype", "looptype", "oncomplete"), Hash and
// Stop. Each MoveTo adds an iTween component to the moved object; it starts on its Start (after
// its delay), moves in its Update on Time.deltaTime, waits the delay again before each loop, and
// sends "oncomplete" to its object by SendMessage at the end of each pass.
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInQuad,
        easeOutQuad,
        easeInOutQuad,
        easeOutExpo,
        linear
    }

    public enum LoopType
    {
        none,
        loop,
        pingPong
    }

    public LoopType loopType;

    /// <summary>True while a pass is moving; false before the first pass and during each delay.</summary>
    public bool isRunning;

    private Hashtable _args;
    private Vector3 _from;
    private Vector3 _to;
    private float _time;
    private float _delay;
    private float _wait;
    private float _runningTime;
    private bool _isLocal;
    private EaseType _easeType;
    private bool _reverse;
    private bool _started;
    private bool _disposed;

    /// <summary>The arguments taken in pairs: key, value.</summary>
    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2) table.Add(args[i], args[i + 1]);
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween._args = args;
        tween._to = (Vector3)args["position"];
        tween._time = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        tween._delay = tween._wait = args.Contains("delay") ? Convert.ToSingle(args["delay"]) : 0f;
        tween._isLocal = args.Contains("islocal") && (bool)args["islocal"];
        tween._easeType = args.Contains("easetype") ? (EaseType)args["easetype"] : EaseType.easeOutExpo;
        tween.loopType = args.Contains("looptype") ? (LoopType)args["looptype"] : LoopType.none;
    }

    /// <summary>Stops and removes every iTween on the object (not on its children).</summary>
    public static void Stop(GameObject target)
    {
        foreach (var tween in target.GetComponents<iTween>()) tween.Dispose();
    }

    private void Start()
    {
        if (_wait <= 0f) TweenStart();
    }

    private void Update()
    {
        if (_disposed) return;
        if (!isRunning)
        {
            _wait -= Time.deltaTime;
            if (_wait <= 0f) TweenStart();
            return;
        }
        _runningTime += Time.deltaTime;
        float p = _time > 0f ? Mathf.Clamp01(_runningTime / _time) : 1f;
        Apply(_reverse ? 1f - p : p);
        if (p >= 1f) TweenComplete();
    }

    private void TweenStart()
    {
        if (!_started)
        {
            // The first start settles conflicts and takes the start position; loops reuse it.
            _started = true;
            ConflictCheck();
            if (_disposed) return;
            _from = _isLocal ? transform.localPosition : transform.position;
        }
        _runningTime = 0f;
        isRunning = true;
    }

    /// <summary>
    /// A running move on the same object gives way to this one; if it was started with the very
    /// same arguments, this one gives way instead.
    /// </summary>
    private void ConflictCheck()
    {
        var other = GetComponents<iTween>().FirstOrDefault(t => t != this && t.isRunning);
        if (other == null) return;
        bool same = other._args.Count == _args.Count
            && _args.Keys.Cast<object>().All(k => other._args.Contains(k) && Equals(other._args[k], _args[k]));
        if (same) Dispose();
        else other.Dispose();
    }

    private void TweenComplete()
    {
        isRunning = false;
        switch (loopType)
        {
            case LoopType.none:
                Dispose();
                break;
            case LoopType.loop:
                Apply(0f);
                Restart();
                break;
            case LoopType.pingPong:
                _reverse = !_reverse;
                Restart();
                break;
        }
        if (_args["oncomplete"] is string method)
            gameObject.SendMessage(method, null, SendMessageOptions.DontRequireReceiver);
    }

    private void Restart()
    {
        _wait = _delay;
        if (_wait <= 0f) TweenStart();
    }

    private void Apply(float p)
    {
        var position = p >= 1f ? _to : _from + (_to - _from) * Ease(p);
        if (_isLocal) transform.localPosition = position;
        else transform.position = position;
    }

    private float Ease(float p)
    {
        switch (_easeType)
        {
            case EaseType.easeInQuad: return p * p;
            case EaseType.easeOutQuad: return -p * (p - 2f);
            case EaseType.easeInOutQuad: return p < 0.5f ? 2f * p * p : -1f + (4f - 2f * p) * p;
            case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * p);
            default: return p;
        }
    }

    private void Dispose()
    {
        _disposed = true;
        isRunning = false;
        Destroy(this);
    }
}
