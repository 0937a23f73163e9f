// Stand-in for the NGUI widget library (not available here): the widgets' state that the scripts
// read and write, with change events. Nothing is drawn; the host prints what the widgets show.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();
    readonly Callback callback;
    public EventDelegate(Callback call) { callback = call; }
    public static EventDelegate Add(List<EventDelegate> list, Callback call)
    {
        EventDelegate d = new EventDelegate(call);
        list.Add(d);
        return d;
    }
    public static void Execute(List<EventDelegate> list)
    {
        foreach (EventDelegate d in list.ToArray()) d.callback();
    }
}

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public float alpha { get { return color.a; } set { color.a = value; } }
}

public class UILabel : UIWidget
{
    public string text = string.Empty;
    public UIFont bitmapFont;
}

public class UISprite : UIWidget
{
    public string spriteName = string.Empty;
    public UIAtlas atlas;
}

public class UIPanel : MonoBehaviour
{
    public float alpha = 1f;
}

public class UIRoot : MonoBehaviour { }

public class UIFont : MonoBehaviour { }

public class UIAtlas : MonoBehaviour
{
    public List<string> spriteNames = new List<string>();
    // A sprite picked at random among those whose names start with the prefix.
    public string GetRandomSprite(string startsWith)
    {
        List<string> found = spriteNames.FindAll(s => s.StartsWith(startsWith));
        return found.Count == 0 ? string.Empty : found[Random.Range(0, found.Count)];
    }
}

public class UIButton : MonoBehaviour
{
    public Color defaultColor = Color.white, disabledColor = Color.gray, hover = Color.white, pressed = Color.white;
}

public class UIButtonMessage : MonoBehaviour
{
    public GameObject target;
    public string functionName;
}

// A value widget: a change of value fires onChange, as a drag or tap does.
public abstract class UIValueWidget<T> : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    T m_value;
    public virtual T value
    {
        get { return m_value; }
        set
        {
            if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
            m_value = value;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UISlider : UIValueWidget<float>
{
    public override float value { get { return base.value; } set { base.value = Mathf.Clamp01(value); } }
}

public class UIScrollBar : UISlider
{
    public float barSize = 1f;
}

public class UIInput : UIValueWidget<string>
{
    public UILabel label;
    public int characterLimit;
}

// Toggles that share a group (not 0) act as radio buttons: turning one on turns the others off.
public class UIToggle : UIValueWidget<bool>
{
    static readonly List<UIToggle> all = new List<UIToggle>();
    public int group;
    void Awake() { all.Add(this); }
    void OnDestroy() { all.Remove(this); }
    public override bool value
    {
        get { return base.value; }
        set
        {
            if (value && group != 0)
                foreach (UIToggle t in all.ToArray())
                    if (t != this && t.group == group) t.value = false;
            base.value = value;
        }
    }
}

public class UIPopupList : UIValueWidget<string>
{
    public List<string> items = new List<string>();
    public void AddItem(string text) { items.Add(text); }
}

public class UITextList : MonoBehaviour
{
    public List<string> lines = new List<string>();
    public void Add(string text) { lines.Add(text); }
    public void Clear() { lines.Clear(); }
}
