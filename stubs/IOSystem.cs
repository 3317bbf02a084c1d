// Stand-in for the robot controller's I/O system (a device that is not here): the signals are read
// once, from the file named by TPS_IO_SIGNALS or else signals.txt beside the dll, into a table that
// all instances share. A line holds a name, a type and an optional start value.
namespace DRAVEVIO.Robotics.Dcl.IOSystem
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;

    public enum SignalType
    {
        DI,
        DO,
        AI,
        AO,
        GI,
        GO
    }

    public class Signal
    {
        internal Signal(string name, SignalType type, double value)
        {
            this.Name = name;
            this.Type = type;
            this._value = value;
        }

        public event EventHandler Changed;

        public string Name { get; private set; }

        public SignalType Type { get; private set; }

        /// <summary>Reads and writes the controller's value; a write raises Changed.</summary>
        public double Value
        {
            get { return this._value; }
            set
            {
                this._value = value;
                this.Changed?.Invoke(this, EventArgs.Empty);
            }
        }

        private double _value;
    }

    public class IOSystem : IDisposable
    {
        public Signal[] GetSignals()
        {
            return (Signal[])_table.Value.Clone();
        }

        /// <summary>Device side: the controller changes a signal, an input for example.</summary>
        public static void SetSignal(string name, double value)
        {
            Signal signal = _table.Value.FirstOrDefault(s => s.Name == name);
            if (signal == null)
            {
                throw new ArgumentException("No signal " + name);
            }
            signal.Value = value;
        }

        /// <summary>The values live in the shared table; an instance holds nothing to release.</summary>
        public void Dispose()
        {
        }

        private static Signal[] _load()
        {
            string path = Environment.GetEnvironmentVariable("TPS_IO_SIGNALS");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(IOSystem).Assembly.Location), "signals.txt");
            }
            return File.ReadAllLines(path)
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(f => f.Length >= 2 && !f[0].StartsWith("#"))
                .Select(f => new Signal(f[0], (SignalType)Enum.Parse(typeof(SignalType), f[1]), f.Length > 2 ? double.Parse(f[2], CultureInfo.InvariantCulture) : 0))
                .ToArray();
        }

        private static readonly Lazy<Signal[]> _table = new Lazy<Signal[]>(_load);
    }
}
