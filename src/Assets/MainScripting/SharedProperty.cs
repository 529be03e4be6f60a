/*
 * Stores a named string value on a game object, with a cached float form and a list of registered
 * uses. Setters write Value and call Notify, most of them only when the value actually changes;
 * while recording, Set writes to the InteractionSystem cache instead, and Get(true) reads from it.
 * Notify calls PropertyUpdated on reader entries whose objects are active or flagged
 * EvenWhenDisabled, and drops entries that can no longer be checked. Connect, Link, Depend and
 * DependAlways add writer, condition and reader entries, and Unsubscribe removes them.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// One registration on a property: the object, an optional user to call back, and its role.
/// </summary>
public class SharedPropertyUse
{
    /// <summary>
    /// Notify calls back only reader entries; writer and condition entries are just recorded.
    /// </summary>
    public enum UseType
    {
        writer,
        reader,
        condition
    }

    public GameObject Obj;
    public ISharedPropertyUser User;
    public UseType Use;
    /// <summary>
    /// Lets a reader be notified while its game object is inactive.
    /// </summary>
    public bool EvenWhenDisabled;

    public SharedPropertyUse(GameObject G, ISharedPropertyUser R, UseType T)
    {
        User = R;
        Use = T;
        Obj = G;
    }

    /// <summary>
    /// Used for writer and condition entries, which have no user to call back.
    /// </summary>
    public SharedPropertyUse(GameObject R, UseType T)
    {
        Obj = R;
        Use = T;
    }
}

public class SharedProperty : MonoBehaviour
{
    public string Name;
    public string Value;

    public bool Animatable = true;
    /// <summary>
    /// NaN means not parsed yet or not numeric.
    /// </summary>
    float FloatValue = float.NaN;

    /// <summary>
    /// Marks FloatValue as possibly behind Value, forcing AsFloat to re-parse.
    /// </summary>
    [HideInInspector]
    bool Changed = false;

    public List <SharedPropertyUse> Users = new List<SharedPropertyUse>();

    /// <summary>
    /// Re-parses when flagged or still NaN, then clears the flag; text that isn't numeric stays NaN
    /// and is re-parsed on every read.
    /// </summary>
    public float AsFloat
    {
        get
        {
            if (Changed || float.IsNaN(FloatValue))
            {
                try
                {
                    FloatValue = float.Parse(Value);
                }
                catch
                {
                    FloatValue = float.NaN;
                }
            }

            Changed = false;

            return FloatValue;
        }
    }

    /// <summary>
    /// With LiveData while recording, reads the InteractionSystem cache instead of Value.
    /// </summary>
    public string Get(bool LiveData = false)
    {
        if (LiveData)
        {
            if (InteractionSystem.ISys.Recording)
            {
                return InteractionSystem.ISys.CacheGet(this);
            }
            return Value;
        }
        else
        {
            return Value;
        }
    }

    /// <summary>
    /// Unlike AsFloat, a parse failure returns 0 and the cached float is left untouched.
    /// </summary>
    public float GetNumeric(bool LiveData = false)
    {
        if (LiveData)
        {
            InteractionSystem InS = DataCore.GetCore().GetComponent<InteractionSystem>();

            if (InS.Recording)
            {
                try
                {
                    return float.Parse(InteractionSystem.ISys.CacheGet(this));
                }
                catch
                {
                    return 0.0f;
                }
            }
            else
            {
                if (Changed || float.IsNaN(FloatValue))
                {
                    try
                    {
                        return float.Parse(Value);
                    }
                    catch
                    {
                        return 0.0f;
                    }
                }
                else
                {
                    return FloatValue;
                }
            }
        }
        else
        {
            if (Changed || float.IsNaN(FloatValue))
            {
                try
                {
                    return float.Parse(Value);
                }
                catch
                {
                    return 0.0f;
                }
            }
            else
            {
                return FloatValue;
            }
        }
    }

    public void SetValue(object o)
    {
        // Dispatches on the runtime type name of the boxed value.
        switch (o.GetType().Name)
        {
            case "Single":
                // Changes under 0.01 are ignored, e.g. 1.000 to 1.005. When the current text isn't
                // numeric, AsFloat is NaN, the test fails and the write goes ahead.
                if (Mathf.Abs(((float)o) - AsFloat) < 0.01)
                {
                    return;
                }
                Changed = false;
                FloatValue = (float)o;
                Value = FloatValue.ToString();
                Notify();
                break;

            // Integer values are stored and notified without comparing to the current value.
            case "Int32":
                Changed = false;
                FloatValue = (int)o;
                Value = o.ToString();
                Notify();
                break;
            case "Int64":
                Changed = false;
                FloatValue = (long)o;
                Value = FloatValue.ToString();
                Notify();
                break;
            default:
                // Other types are compared as text and flag the float for re-parsing.
                string v = o.ToString();
                if (v != Value)
                {
                    Changed = true;
                    Value = v;
                    Notify();
                }
                break;
        }
    }

    /// <summary>
    /// Compares against the cached float when it is valid, otherwise against Value's text; unlike
    /// Set it writes Value directly without consulting the recording cache.
    /// </summary>
    public void SetNumeric(float f, bool NewData)
    {
        InteractionSystem InS = InteractionSystem.ISys;

        if (!Changed && !float.IsNaN(FloatValue))
        {
            if (f != FloatValue)
            {
                Changed = true;

                Value = f.ToString();
                FloatValue = f;
                Notify();
            }
        }
        else
        {
            if (f.ToString() != Value)
            {
                Changed = true;

                Value = f.ToString();
                FloatValue = f;
                Notify();
            }
        }
    }

    /// <summary>
    /// While recording, Value itself is left unchanged: a new value goes to the cache through
    /// CacheSet and readers are notified, so they must read it with Get(true).
    /// </summary>
    public void Set(string V, bool NewData = true)
    {
        InteractionSystem InS = InteractionSystem.ISys;

        if (InS.Recording)
        {
            if (V != Value)
            {
                Changed = true;
                if (V != Get(true))
                {
                    InS.CacheSet(this, V, NewData);

                    Notify();
                }
            }
        }
        else
        {
            // Outside recording, a positive Preload also stores the value in the cache.
            if (InS.Preload > 0 && !InS.Recording)
            {
                InS.CacheSet(this, V, NewData);
            }

            if (V != Value)
            {
                Changed = true;
                Value = V;

                Notify();
            }
        }
    }

    /// <summary>
    /// Writes straight into Value without touching the cache, notifying only on a change.
    /// </summary>
    public void SetFromCache(string V)
    {
        if (V != Value)
        {
            Changed = true;
            Value = V;
            Notify();
        }
    }

    void Notify()
    {
        // A Value of "^" suppresses notification; the response scripts also return early on it.
        if (Value == "^")
        {
            return;
        }

        for (int u = 0; u < Users.Count; u++)
        {
            SharedPropertyUse User = Users[u];
            if (User.Use == SharedPropertyUse.UseType.reader)
            {
                MonoBehaviour mb = (MonoBehaviour)User.User;
                // If reading the user's game object throws, for example for a destroyed component
                // or a user that isn't a MonoBehaviour, the entry is dropped and u steps back so
                // the next entry isn't skipped.
                try
                {
                    if (!User.EvenWhenDisabled && !mb.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                }
                catch
                {
                    Users.RemoveAt(u);
                    u--;
                    continue;
                }

                // A failing handler is logged so the remaining users are still notified.
                try
                {
                    User.User.PropertyUpdated();
                }
                catch (Exception E)
                {
                    Debug.LogError("Exception When Notifying Object - " + E.Message + " / " + E.StackTrace);
                }
            }
        }
    }

    /// <summary>
    /// Notifies readers without changing the value.
    /// </summary>
    public void ForceNotify()
    {
        Notify();
    }

    public void Connect(GameObject P)
    {
        SharedPropertyUse User = new SharedPropertyUse(P, SharedPropertyUse.UseType.writer);
        Users.Add(User);
    }

    public void Link(GameObject P)
    {
        SharedPropertyUse User = new SharedPropertyUse(P, SharedPropertyUse.UseType.condition);
        Users.Add(User);
    }

    public void Depend(GameObject G, ISharedPropertyUser P)
    {
        SharedPropertyUse User = new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader);
        Users.Add(User);
    }

    public void DependAlways(GameObject G, ISharedPropertyUser P)
    {
        SharedPropertyUse User = new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader);
        User.EvenWhenDisabled = true;
        Users.Add(User);
    }

    /// <summary>
    /// Removes only the first matching entry.
    /// </summary>
    public void Unsubscribe(ISharedPropertyUser P)
    {
        for (int I = 0; I < Users.Count; I++)
        {
            if (Users[I].User == P)
            {
                Users.RemoveAt(I);
                return;
            }
        }
    }

    public void Unsubscribe(GameObject P)
    {
        for (int I = 0; I < Users.Count; I++)
        {
            if (Users[I].Obj == P)
            {
                Users.RemoveAt(I);
                return;
            }
        }
    }
}
