// Stand-in for Android (Mono.Android): Android.Runtime, the binding glue the app touches.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        /// <summary>
        /// This is a plain cast that throws InvalidCastException when the object does not implement
        /// TResult, where Xamarin's JavaCast checks the Java-side type.
        /// </summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
            => instance == null ? null : (TResult)(object)instance;

        public static IEnumerable<T> ToEnumerable<T>(this Java.Lang.IIterable source)
        {
            foreach (var o in source) yield return (T)o;
        }

        public static IEnumerable<Android.Locations.GpsSatellite> ToEnumerable(this Android.Locations.GpsStatus.SatelliteIterable source)
        {
            foreach (Android.Locations.GpsSatellite s in source) yield return s;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
