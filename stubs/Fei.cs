// Stand-in for the microscope vendor's unit libraries (Fei.Types, Fei.Common.Quantities, the
// stage position types) and for the host's conversions between them (Maps.Common.Extensions).
// Written from the plug-in's calls; lengths are held in meters and angles in radians.
using Fei.Applications.Perseus.Base.Types;
using Fei.Applications.SAL;
using Fei.Types;

namespace Fei.Types
{
    /// <summary>
    /// A unit of length, known by its abbreviation and its size in meters.
    /// </summary>
    public sealed class LinearUnit
    {
        public static readonly LinearUnit Meters = new LinearUnit("m", 1);
        public static readonly LinearUnit Nanometers = new LinearUnit("nm", 1e-9);

        private LinearUnit(string abbreviation, double sizeInMeters)
        {
            Abbreviation = abbreviation;
            SizeInMeters = sizeInMeters;
        }

        public string Abbreviation { get; }

        public double SizeInMeters { get; }
    }

    /// <summary>
    /// Base of the quantities; <see cref="Empty"/> is a quantity that holds no value.
    /// </summary>
    public abstract class UnitBase<TUnit, TQuantity> where TQuantity : UnitBase<TUnit, TQuantity>, new()
    {
        public static TQuantity Empty => new TQuantity();

        /// <summary>
        /// The value in the base unit, or null for an empty quantity.
        /// </summary>
        protected double? baseValue;

        public bool IsEmpty => baseValue == null;
    }

    public sealed class Length : UnitBase<LinearUnit, Length>
    {
        public Length()
        {
        }

        public Length(double value, LinearUnit unit)
        {
            baseValue = value * unit.SizeInMeters;
        }

        /// <summary>
        /// Throws InvalidOperationException for an empty length.
        /// </summary>
        public double GetValue(LinearUnit unit)
        {
            return baseValue.Value / unit.SizeInMeters;
        }
    }

    public sealed class Angle
    {
        public Angle(double radians)
        {
            Radians = radians;
        }

        public double Radians { get; }
    }

    public sealed class PointLength
    {
        public PointLength(Length x, Length y)
        {
            X = x;
            Y = y;
        }

        public Length X { get; }

        public Length Y { get; }
    }
}

namespace Fei.Common.Quantities
{
    /// <summary>
    /// A length in meters.
    /// </summary>
    public sealed class Length
    {
        public Length(double meters)
        {
            Value = meters;
        }

        public double Value { get; }
    }

    /// <summary>
    /// An angle in radians.
    /// </summary>
    public sealed class Angle
    {
        public Angle(double radians)
        {
            Value = radians;
        }

        public double Value { get; }
    }
}

namespace Fei.Applications.SAL
{
    /// <summary>
    /// Stage position as the stage layer takes it: meters and radians.
    /// </summary>
    public sealed class PositionBase
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double R { get; set; }
    }
}

namespace Fei.Applications.Perseus.Base.Types
{
    /// <summary>
    /// Stage position made of quantities.
    /// </summary>
    public sealed class Position
    {
        public Fei.Common.Quantities.Length X { get; set; }

        public Fei.Common.Quantities.Length Y { get; set; }

        public Fei.Common.Quantities.Angle R { get; set; }
    }
}

namespace Maps.Common.Extensions
{
    /// <summary>
    /// Conversions between the quantity, type and stage position kinds.
    /// </summary>
    public static class QuantityExtensions
    {
        public static Length ToFeiType(this Fei.Common.Quantities.Length length)
        {
            return new Length(length.Value, LinearUnit.Meters);
        }

        public static Fei.Common.Quantities.Length ToQuantity(this Length length)
        {
            return new Fei.Common.Quantities.Length(length.GetValue(LinearUnit.Meters));
        }

        public static Fei.Common.Quantities.Angle ToQuantity(this Angle angle)
        {
            return new Fei.Common.Quantities.Angle(angle.Radians);
        }

        public static PositionBase ToBaseType(this Position position)
        {
            return new PositionBase { X = position.X.Value, Y = position.Y.Value, R = position.R.Value };
        }
    }
}
