// Stand-in for the robot controller (a device that is not here): one simulated controller that all
// instances share. The static device-side calls change it and raise the events, on the caller's
// thread, on every instance not yet disposed.
namespace DRAVEVIO.Robotics.Dcl
{
    using System;
    using System.Collections.Generic;

    public class Controller : IDisposable
    {
        public Controller()
        {
            lock (_live)
            {
                _live.Add(this);
            }
        }

        public delegate void StateChangeHandler(object sender, StateTypeArgs state);

        public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs mode);

        public event StateChangeHandler StateChange;

        public event OperatingModeChangeHandler OperatingModeChange;

        public enum OperatingModeType
        {
            Manual,
            Auto
        }

        public enum StateType
        {
            Normal,
            SysFail
        }

        public OperatingModeType OperatingMode
        {
            get { return _deviceMode; }
        }

        public StateType State
        {
            get { return _deviceState; }
        }

        /// <summary>Device side: the controller changes its operating mode.</summary>
        public static void SetOperatingMode(OperatingModeType mode)
        {
            _deviceMode = mode;
            foreach (Controller controller in _liveInstances())
            {
                controller.OperatingModeChange?.Invoke(controller, new OperatingModeTypeArgs(mode));
            }
        }

        /// <summary>Device side: the controller changes its state.</summary>
        public static void SetState(StateType state)
        {
            _deviceState = state;
            foreach (Controller controller in _liveInstances())
            {
                controller.StateChange?.Invoke(controller, new StateTypeArgs(state));
            }
        }

        public void Dispose()
        {
            lock (_live)
            {
                _live.Remove(this);
            }
        }

        private static Controller[] _liveInstances()
        {
            lock (_live)
            {
                return _live.ToArray();
            }
        }

        private static readonly List<Controller> _live = new List<Controller>();
        private static OperatingModeType _deviceMode;
        private static StateType _deviceState;

        public class StateTypeArgs : EventArgs
        {
            public StateTypeArgs(StateType state)
            {
                this.State = state;
            }

            public StateType State { get; private set; }
        }

        public class OperatingModeTypeArgs : EventArgs
        {
            public OperatingModeTypeArgs(OperatingModeType mode)
            {
                this.OperatingMode = mode;
            }

            public OperatingModeType OperatingMode { get; private set; }
        }
    }

    public static class DclConsole
    {
        public static void WriteLine(string text)
        {
            Console.WriteLine(text);
        }
    }
}
