// Stand-in for the host's units of measure (DRAVEVIO.Robotics.RobotStudio.Quantity): each quantity
// has its units by key ("Unit.millimeter"), an active unit and its display and edit decimals.
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public class MeasuringUnit
	{
		internal MeasuringUnit(string key, string symbol, double factor) { Key = key; Symbol = symbol; Factor = factor; }

		/// <summary>The key the options store, e.g. "Unit.millimeter".</summary>
		public string Key { get; private set; }
		public string Symbol { get; private set; }

		/// <summary>How many of the quantity's base units (SI) one of this unit is.</summary>
		public double Factor { get; private set; }
		public int DisplayDecimals { get; set; }
		public int EditDecimals { get; set; }
		public override string ToString() { return Symbol; }
	}

	public class Quantity
	{
		public static readonly Quantity None = new Quantity("None", U("none", "", 1));
		public static readonly Quantity Length = new Quantity("Length", U("millimeter", "mm", 0.001), U("meter", "m", 1), U("inch", "in", 0.0254));
		public static readonly Quantity Angle = new Quantity("Angle", U("degrees", "deg", System.Math.PI / 180), U("radians", "rad", 1));
		public static readonly Quantity Time = new Quantity("Time", U("second", "s", 1), U("millisecond", "ms", 0.001));
		public static readonly Quantity Area = new Quantity("Area", U("millimeter2", "mm²", 1e-6), U("meter2", "m²", 1));
		public static readonly Quantity Volume = new Quantity("Volume", U("millimeter3", "mm³", 1e-9), U("meter3", "m³", 1));
		public static readonly Quantity Velocity = new Quantity("Velocity", U("millimeterPerSecond", "mm/s", 0.001), U("meterPerSecond", "m/s", 1));
		public static readonly Quantity AngularVelocity = new Quantity("AngularVelocity", U("degreePerSecond", "deg/s", System.Math.PI / 180), U("radianPerSecond", "rad/s", 1));
		public static readonly Quantity Acceleration = new Quantity("Acceleration", U("millimeterPerSecond2", "mm/s²", 0.001), U("meterPerSecond2", "m/s²", 1));
		public static readonly Quantity AngularAcceleration = new Quantity("AngularAcceleration", U("degreePerSecond2", "deg/s²", System.Math.PI / 180), U("radianPerSecond2", "rad/s²", 1));
		public static readonly Quantity Inertia = new Quantity("Inertia", U("kgmeter2", "kg·m²", 1));
		public static readonly Quantity Power = new Quantity("Power", U("watt", "W", 1), U("kilowatt", "kW", 1000));
		public static readonly Quantity Quaternion = new Quantity("Quaternion", U("QuarternionRotation", "", 1));

		static MeasuringUnit U(string name, string symbol, double factor) { return new MeasuringUnit("Unit." + name, symbol, factor); }

		Quantity(string name, params MeasuringUnit[] units)
		{
			Name = "Quantity." + name;
			MeasuringUnits = units.ToDictionary(u => u.Key);
			ActiveMeasuringUnit = units[0];
		}

		/// <summary>"Quantity.&lt;name&gt;", the prefix of its option keys.</summary>
		public string Name { get; private set; }
		public IDictionary<string, MeasuringUnit> MeasuringUnits { get; private set; }
		public MeasuringUnit ActiveMeasuringUnit { get; set; }
	}
}
