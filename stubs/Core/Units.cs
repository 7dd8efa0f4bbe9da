// Stand-in for the host's units of measure (DRAVEVIO.Robotics.RobotStudio.Quantity): each quantity
// has its units by key ("Unit.millimeter"), an active unit and its display and edit decimals.
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.RobotStudio
{
	public class MeasuringUnit
	{
		internal MeasuringUnit(string key, string symbol) { Key = key; Symbol = symbol; }

		/// <summary>The key the options store, e.g. "Unit.millimeter".</summary>
		public string Key { get; private set; }
		public string Symbol { get; private set; }

		public int DisplayDecimals { get; set; }
		public int EditDecimals { get; set; }
		public override string ToString() { return Symbol; }
	}

	public class Quantity
	{
		public static readonly Quantity None = new Quantity("None", U("none", ""));
		public static readonly Quantity Length = new Quantity("Length", U("millimeter", "mm"), U("meter", "m"), U("inch", "in"));
		public static readonly Quantity Angle = new Quantity("Angle", U("degrees", "deg"), U("radians", "rad"));
		public static readonly Quantity Time = new Quantity("Time", U("second", "s"), U("millisecond", "ms"));
		public static readonly Quantity Area = new Quantity("Area", U("millimeter2", "mm²"), U("meter2", "m²"));
		public static readonly Quantity Volume = new Quantity("Volume", U("millimeter3", "mm³"), U("meter3", "m³"));
		public static readonly Quantity Velocity = new Quantity("Velocity", U("millimeterPerSecond", "mm/s"), U("meterPerSecond", "m/s"));
		public static readonly Quantity AngularVelocity = new Quantity("AngularVelocity", U("degreePerSecond", "deg/s"), U("radianPerSecond", "rad/s"));
		public static readonly Quantity Acceleration = new Quantity("Acceleration", U("millimeterPerSecond2", "mm/s²"), U("meterPerSecond2", "m/s²"));
		public static readonly Quantity AngularAcceleration = new Quantity("AngularAcceleration", U("degreePerSecond2", "deg/s²"), U("radianPerSecond2", "rad/s²"));
		public static readonly Quantity Inertia = new Quantity("Inertia", U("kgmeter2", "kg·m²"));
		public static readonly Quantity Power = new Quantity("Power", U("watt", "W"), U("kilowatt", "kW"));
		public static readonly Quantity Quaternion = new Quantity("Quaternion", U("QuarternionRotation", ""));

		static MeasuringUnit U(string name, string symbol) { return new MeasuringUnit("Unit." + name, symbol); }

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
