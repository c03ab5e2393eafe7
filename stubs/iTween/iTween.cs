// Stand-in for the iTween tweening plugin, written from how the game calls it: a tween applies its
// end value at once (MoveTo sets the position, local when "islocal"; ScaleTo the local scale;
// ValueTo calls the "onupdate" method of the target with "to"); MoveFrom leaves the object where it
// is, its end; Init and Stop do nothing.
using System.Collections;
using System.Reflection;
using UnityEngine;

public static class iTween
{
    public enum EaseType { easeOutExpo }

    public enum LoopType { none, loop }

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    public static void Init(GameObject target) { }

    public static void Stop(GameObject target) { }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Vector3 position = (Vector3)args["position"];
        if (args.ContainsKey("islocal") && (bool)args["islocal"])
        {
            target.transform.localPosition = position;
        }
        else
        {
            target.transform.position = position;
        }
    }

    public static void MoveFrom(GameObject target, Hashtable args) { }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        target.transform.localScale = (Vector3)args["scale"];
    }

    public static void ValueTo(GameObject target, Hashtable args)
    {
        GameObject receiver = args.ContainsKey("onupdatetarget") ? (GameObject)args["onupdatetarget"] : target;
        string method = (string)args["onupdate"];
        object value = args["to"];
        foreach (MonoBehaviour behaviour in receiver.GetComponents<MonoBehaviour>())
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { value.GetType() }, null);
            if (info != null)
            {
                info.Invoke(behaviour, new[] { value });
            }
        }
    }
}
