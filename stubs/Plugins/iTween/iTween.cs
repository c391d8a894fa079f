// Stand-in for the iTween animation plug-in: a small working replacement, not the real iTween.
// Each call adds an iTween component to the target GameObject that moves the value frame by frame in
// Update over "time" with its ease, calls "onupdate" with the current value and "oncomplete" at the end,
// by method name on the callback object (SendMessage, so private methods too).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Eight of iTween's ease types are kept here, while the real plug-in has many more, such as
    /// easeInOutSine and spring.
    /// </summary>
    public enum EaseType { easeInQuad, easeOutQuad, easeInQuart, easeOutExpo, easeInBack, easeOutBack, easeOutElastic, linear }
    public enum LoopType { none, loop, pingPong }

    enum Kind { MoveTo, MoveBy, ScaleTo, RotateTo, RotateBy, ShakeRotation, ValueTo }

    Kind kind;
    Hashtable args;
    float duration, delay, elapsed;
    EaseType ease;
    LoopType loop;
    bool ignoreTimeScale, isLocal, started, running, reverse, stopped;
    Vector3 fromV, toV;
    Color fromC, toC;
    float fromF, toF;
    int valueKind; // ValueTo: 0 float, 1 Color, 2 Vector3

    public static Hashtable Hash(params object[] args)
    {
        // A trailing key with no value is dropped silently here, unlike iTween, whose Hash logs an
        // error and returns null when given an odd number of arguments.
        Hashtable table = new Hashtable(args.Length / 2);
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveTo); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, args, Kind.MoveBy); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ScaleTo); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateTo); }
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, Kind.RotateBy); }
    public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, args, Kind.ShakeRotation); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, Kind.ValueTo); }

    /// <summary>Puts the object at the given place now and tweens it back to where it was.</summary>
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        bool local = args.Contains("islocal") && (bool)args["islocal"];
        Vector3 back = local ? target.transform.localPosition : target.transform.position;
        Vector3 from = args.Contains("position") ? (Vector3)args["position"] : Axes(args, back);
        if (local) target.transform.localPosition = from; else target.transform.position = from;
        Hashtable to = (Hashtable)args.Clone();
        to["position"] = back;
        to.Remove("x"); to.Remove("y"); to.Remove("z");
        Launch(target, to, Kind.MoveTo);
    }

    /// <summary>Stops every tween on the object.</summary>
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
            tween.Dispose();
    }

    /// <summary>
    /// Only time, delay, easetype, looptype, ignoretimescale and islocal are read at launch, plus
    /// the callback keys when they fire; keys such as speed or onstart are ignored here, though the
    /// real iTween honours them.
    /// </summary>
    static void Launch(GameObject target, Hashtable args, Kind kind)
    {
        iTween tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.duration = args.Contains("time") ? Number(args["time"]) : 1f;
        tween.delay = args.Contains("delay") ? Number(args["delay"]) : 0f;
        tween.ease = ParseEase(args["easetype"]);
        tween.loop = ParseLoop(args["looptype"]);
        tween.ignoreTimeScale = args.Contains("ignoretimescale") && (bool)args["ignoretimescale"];
        tween.isLocal = args.Contains("islocal") && (bool)args["islocal"];
    }

    void Update()
    {
        if (stopped) return;
        float dt = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!started)
        {
            delay -= dt;
            if (delay > 0f) return;
            started = true;
            if (ConflictCheck()) return;
            Begin();
            running = true;
            Apply(reverse ? 1f : 0f);
            return;
        }
        elapsed += dt;
        if (elapsed < duration)
        {
            float t = elapsed / duration;
            Apply(reverse ? 1f - t : t);
            return;
        }
        Apply(reverse ? 0f : 1f);
        switch (loop)
        {
            case LoopType.none: Dispose(); break;
            case LoopType.loop: elapsed = 0f; break;
            case LoopType.pingPong: elapsed = 0f; reverse = !reverse; break;
        }
        CallBack("oncomplete", "oncompletetarget", args["oncompleteparams"]);
    }

    // A tween starting on an object ends a running one of the same kind there; if that one was
    // started with the very same arguments, the new one is dropped instead.
    bool ConflictCheck()
    {
        if (kind == Kind.ValueTo) return false;
        foreach (iTween other in GetComponents<iTween>())
        {
            if (other == this || !other.running || other.stopped || other.kind != kind) continue;
            if (SameArgs(other.args, args)) { Dispose(); return true; }
            other.Dispose();
        }
        return false;
    }

    static bool SameArgs(Hashtable a, Hashtable b)
    {
        if (a.Count != b.Count) return false;
        foreach (DictionaryEntry entry in b)
            if (!a.Contains(entry.Key) || !Equals(a[entry.Key], entry.Value)) return false;
        return true;
    }

    // Start values are taken when the tween begins (after its delay).
    void Begin()
    {
        Transform tr = transform;
        switch (kind)
        {
            case Kind.MoveTo:
                fromV = isLocal ? tr.localPosition : tr.position;
                toV = args.Contains("position") ? (Vector3)args["position"] : Axes(args, fromV);
                break;
            case Kind.MoveBy:
                fromV = tr.position;
                toV = tr.rotation * Axes(args, Vector3.zero); // the amount, along the object's own axes
                break;
            case Kind.ScaleTo:
                fromV = tr.localScale;
                toV = args.Contains("scale") ? (Vector3)args["scale"] : Axes(args, fromV);
                break;
            case Kind.RotateTo:
                fromV = isLocal ? tr.localEulerAngles : tr.eulerAngles;
                toV = Axes(args, fromV);
                toV = new Vector3(Nearest(fromV.x, toV.x), Nearest(fromV.y, toV.y), Nearest(fromV.z, toV.z));
                break;
            case Kind.RotateBy:
                fromV = tr.localEulerAngles;
                toV = Axes(args, Vector3.zero) * 360f; // iTween's RotateBy amounts are whole turns
                break;
            case Kind.ShakeRotation:
                fromV = tr.eulerAngles;
                toV = Axes(args, Vector3.zero);
                break;
            case Kind.ValueTo:
                object from = args["from"], to = args["to"];
                if (from is Color) { valueKind = 1; fromC = (Color)from; toC = (Color)to; }
                else if (from is Vector3) { valueKind = 2; fromV = (Vector3)from; toV = (Vector3)to; }
                else { valueKind = 0; fromF = Number(from); toF = Number(to); }
                break;
        }
    }

    void Apply(float t)
    {
        float e = Ease(ease, t);
        Transform tr = transform;
        switch (kind)
        {
            case Kind.MoveTo:
                if (isLocal) tr.localPosition = fromV + (toV - fromV) * e; else tr.position = fromV + (toV - fromV) * e;
                break;
            case Kind.MoveBy:
                tr.position = fromV + toV * e;
                break;
            case Kind.ScaleTo:
                tr.localScale = fromV + (toV - fromV) * e;
                break;
            case Kind.RotateTo:
                if (isLocal) tr.localEulerAngles = fromV + (toV - fromV) * e; else tr.eulerAngles = fromV + (toV - fromV) * e;
                break;
            case Kind.RotateBy:
                tr.localEulerAngles = fromV + toV * e;
                break;
            case Kind.ShakeRotation:
                float left = 1f - t; // the shake dies down to nothing and ends where it began
                tr.eulerAngles = fromV + new Vector3(toV.x * UnityEngine.Random.Range(-left, left),
                    toV.y * UnityEngine.Random.Range(-left, left), toV.z * UnityEngine.Random.Range(-left, left));
                break;
            case Kind.ValueTo:
                object value;
                if (valueKind == 1) value = fromC + (toC - fromC) * e;
                else if (valueKind == 2) value = fromV + (toV - fromV) * e;
                else value = fromF + (toF - fromF) * e;
                CallBack("onupdate", "onupdatetarget", value);
                break;
        }
    }

    void CallBack(string methodKey, string targetKey, object value)
    {
        string method = args[methodKey] as string;
        if (string.IsNullOrEmpty(method)) return;
        GameObject target = args.Contains(targetKey) ? (GameObject)args[targetKey] : gameObject;
        if (target == null) return;
        target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }

    void Dispose()
    {
        stopped = true;
        running = false;
        Destroy(this);
    }

    static Vector3 Axes(Hashtable args, Vector3 v)
    {
        if (args.Contains("x")) v.x = Number(args["x"]);
        if (args.Contains("y")) v.y = Number(args["y"]);
        if (args.Contains("z")) v.z = Number(args["z"]);
        return v;
    }

    // The target angle nearest the start, so RotateTo turns the short way round.
    static float Nearest(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return from + d;
    }

    static float Number(object o) { return Convert.ToSingle(o); }

    static EaseType ParseEase(object o)
    {
        if (o == null) return EaseType.easeOutExpo; // iTween's default ease
        if (o is EaseType) return (EaseType)o;
        EaseType e;
        // An ease name that iTween knows but this enum lacks, such as easeInOutSine, falls back to
        // linear here rather than giving that curve.
        return Enum.TryParse((string)o, true, out e) ? e : EaseType.linear;
    }

    static LoopType ParseLoop(object o)
    {
        if (o == null) return LoopType.none;
        if (o is LoopType) return (LoopType)o;
        LoopType l;
        return Enum.TryParse((string)o, true, out l) ? l : LoopType.none;
    }

    static float Ease(EaseType ease, float t)
    {
        if (t <= 0f) return 0f;
        if (t >= 1f) return 1f;
        const float s = 1.70158f;
        switch (ease)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return -t * (t - 2f);
            case EaseType.easeInQuart: return t * t * t * t;
            case EaseType.easeOutExpo: return 1f - (float)Math.Pow(2, -10 * t);
            case EaseType.easeInBack: return t * t * ((s + 1f) * t - s);
            case EaseType.easeOutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
            case EaseType.easeOutElastic:
                return (float)(Math.Pow(2, -10 * t) * Math.Sin((t - 0.075f) * (2 * Math.PI) / 0.3f)) + 1f;
            default: return t;
        }
    }
}
