// Stand-in for OsmSharp 4 OsmSharp.Units.Angle.Degree.
namespace OsmSharp.Units.Angle
{
    /// <summary>An angle in degrees.</summary>
    public class Degree
    {
        public Degree(double value)
        {
            Value = value;
        }

        public double Value { get; private set; }

        public static implicit operator Degree(double value)
        {
            return new Degree(value);
        }

        public static bool operator ==(Degree a, Degree b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Value == b.Value;
        }

        public static bool operator !=(Degree a, Degree b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Degree d && d.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString(System.Globalization.CultureInfo.InvariantCulture) + "°";
        }
    }
}
