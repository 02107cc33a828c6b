// Stand-in for Android (Mono.Android): Java.Lang, Java.IO and Java.Util.Regex as the app uses them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
    public class Object : Android.Runtime.IJavaObject, IDisposable
    {
        static long _nextHandle;
        IntPtr _handle;

        /// <summary>
        /// Handle is a number this stub counts up, not a JNI reference as in Mono.Android.
        /// </summary>
        public Object() { _handle = new IntPtr(Interlocked.Increment(ref _nextHandle)); }

        public IntPtr Handle => _handle;

        // Boxed value for the int/string conversions Mono.Android offers on Java.Lang.Object.
        internal object BoxedValue;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { _handle = IntPtr.Zero; }

        public override string ToString() => BoxedValue != null ? BoxedValue.ToString() : GetType().FullName + "@" + _handle.ToString("x");

        public static implicit operator Object(int value) => new Object { BoxedValue = value };
        public static implicit operator Object(long value) => new Object { BoxedValue = value };
        public static implicit operator Object(bool value) => new Object { BoxedValue = value };
        public static implicit operator Object(double value) => new Object { BoxedValue = value };
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator int(Object value) => Convert.ToInt32(value.BoxedValue);
        public static explicit operator long(Object value) => Convert.ToInt64(value.BoxedValue);
        public static explicit operator bool(Object value) => Convert.ToBoolean(value.BoxedValue);
        public static explicit operator double(Object value) => Convert.ToDouble(value.BoxedValue);
        public static explicit operator string(Object value) => value?.ToString();
    }

    public interface ICharSequence : IEnumerable<char>, Android.Runtime.IJavaObject, IDisposable
    {
        int Length();
        char CharAt(int index);
    }

    public interface IIterable : IEnumerable, Android.Runtime.IJavaObject, IDisposable
    {
    }

    public interface IRunnable : Android.Runtime.IJavaObject, IDisposable
    {
        void Run();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _s;
        public String(string s) { _s = s ?? ""; BoxedValue = _s; }
        public int Length() => _s.Length;
        public char CharAt(int index) => _s[index];
        public override string ToString() => _s;
        public IEnumerator<char> GetEnumerator() => _s.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _s.GetEnumerator();
    }

    public class Thread : Object
    {
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
    }

    public class Exception : System.Exception
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        readonly string _path;

        public File(string pathname) { _path = pathname ?? ""; }
        public File(string parent, string child) { _path = string.IsNullOrEmpty(parent) ? child : System.IO.Path.Combine(parent, child); }
        public File(File parent, string child) : this(parent?.Path, child) { }

        public string Path => _path;
        public string AbsolutePath => System.IO.Path.GetFullPath(_path);
        public string Name => System.IO.Path.GetFileName(_path.TrimEnd('/'));
        /// <summary>
        /// Java's getParent works on the path as given and returns null when it names no parent;
        /// this stub resolves the absolute path first, so "a.txt" gives the current directory.
        /// </summary>
        public string Parent => System.IO.Path.GetDirectoryName(AbsolutePath);
        public bool Exists() => System.IO.File.Exists(_path) || System.IO.Directory.Exists(_path);
        public bool IsDirectory => System.IO.Directory.Exists(_path);
        public bool IsFile => System.IO.File.Exists(_path);
        public long Length() => System.IO.File.Exists(_path) ? new System.IO.FileInfo(_path).Length : 0;

        /// <summary>
        /// Java's mkdirs returns false when it cannot create the directory; here
        /// Directory.CreateDirectory throws instead.
        /// </summary>
        public bool Mkdirs()
        {
            if (System.IO.Directory.Exists(_path)) return false;
            System.IO.Directory.CreateDirectory(_path);
            return true;
        }


        public bool Delete()
        {
            if (System.IO.File.Exists(_path)) { System.IO.File.Delete(_path); return true; }
            if (System.IO.Directory.Exists(_path)) { try { System.IO.Directory.Delete(_path); return true; } catch (System.IO.IOException) { return false; } }
            return false;
        }


        public override string ToString() => _path;
    }
}

namespace Java.Util.Regex
{
    public sealed class Pattern : Java.Lang.Object
    {
        internal readonly System.Text.RegularExpressions.Regex Regex;
        /// <summary>
        /// The pattern is compiled as a .NET regular expression, whose syntax differs from
        /// java.util.regex in places.
        /// </summary>
        Pattern(string pattern) { Regex = new System.Text.RegularExpressions.Regex(pattern); }
        public static Pattern Compile(string regex) => new Pattern(regex);
        public Matcher Matcher(string input) => new Matcher(this, input);
    }

    public sealed class Matcher : Java.Lang.Object
    {
        readonly Pattern _p;
        readonly string _input;
        internal Matcher(Pattern p, string input) { _p = p; _input = input ?? ""; }

        // Java's matches() requires the whole input to match.
        public bool Matches()
        {
            var m = _p.Regex.Match(_input);
            while (m.Success)
            {
                if (m.Index == 0 && m.Length == _input.Length) return true;
                m = m.NextMatch();
            }
            var whole = new System.Text.RegularExpressions.Regex("^(?:" + _p.Regex + ")$");
            return whole.IsMatch(_input);
        }
    }
}

namespace Java.Lang
{
    public class IllegalStateException : System.InvalidOperationException
    {
        public IllegalStateException(string message) : base(message) { }
    }

    public class IllegalArgumentException : System.ArgumentException
    {
        public IllegalArgumentException(string message) : base(message) { }
    }
}
