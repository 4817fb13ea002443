// Stand-in for HOTween (Holoville.HOTween), the tween engine: HOTween.To with TweenParms.Prop and
// .Ease, which the game's scripts call. It really eases the named property of its target over the
// frames the player loop runs, from an object of its own in the scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
    public enum EaseType
    {
        EaseOutQuart,
    }

    public class TweenParms
    {
        internal readonly Dictionary<string, Vector3> props = new Dictionary<string, Vector3>();

        public TweenParms Prop(string propName, object endVal)
        {
            this.props[propName] = (Vector3)endVal;
            return this;
        }

        // EaseOutQuart is the only ease the scripts use, and the one every tween runs.
        public TweenParms Ease(EaseType easeType) => this;
    }

    public static class HOTween
    {
        public static void To(object target, float duration, TweenParms parms)
        {
            var tween = new GameObject("HOTween").AddComponent<Tween>();
            tween.target = target;
            tween.duration = duration;
            foreach (var prop in parms.props)
            {
                var property = target.GetType().GetProperty(prop.Key);
                tween.props.Add((property, (Vector3)property.GetValue(target), prop.Value));
            }
        }
    }

    internal class Tween : MonoBehaviour
    {
        internal object target;
        internal float duration, elapsed;
        internal readonly List<(PropertyInfo property, Vector3 from, Vector3 to)> props = new List<(PropertyInfo, Vector3, Vector3)>();

        public void Update()
        {
            this.elapsed += Time.deltaTime;
            float t = Math.Min(1, this.elapsed / this.duration);
            float eased = 1 - (float)Math.Pow(1 - t, 4);
            foreach (var (property, from, to) in this.props)
                property.SetValue(this.target, from + (to - from) * eased);
            if (t >= 1)
                this.gameObject.SetActive(false);
        }
    }
}
