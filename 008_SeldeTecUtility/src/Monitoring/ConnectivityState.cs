/*
 * Tracks whether a network is available. The static constructor takes the initial value from
 * NetworkInterface and subscribes to NetworkChange. From then on, each availability event stores
 * the new value and raises ConnectionStateChanged with it.
 */
using System;
using System.Net.NetworkInformation;

namespace SeldeTec.Utility.Monitoring
{
    /// <summary>
    /// Whether the machine has a network connection, and when that changes.
    /// </summary>
    public static class ConnectivityState
    {
        public class ConnectionStateChangedEventArgs : EventArgs
        {
            public readonly bool IsConnected;
            public ConnectionStateChangedEventArgs(bool isConnected) { IsConnected = isConnected; }
        }
        public delegate void ConnectStateChangedHandler(ConnectionStateChangedEventArgs eventArgs);

        /// <summary>
        /// Raised when the network becomes available or unavailable.
        /// </summary>
        public static event ConnectStateChangedHandler ConnectionStateChanged;

        static bool _isConnected;

        /// <summary>
        /// Runs once, before the first use of IsConnected or the event, so a value and the
        /// subscription are in place from the first read.
        /// </summary>
        static ConnectivityState()
        {
            _isConnected = NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
        }

        public static bool IsConnected
        {
            get { return _isConnected; }
        }

        static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            SetConnected(e.IsAvailable);
        }

        static void SetConnected(bool isConnected)
        {
            // The field is stored before handlers run, so a handler that reads IsConnected sees
            // the new value.
            _isConnected = isConnected;
            // Copying the delegate to a local prevents a NullReferenceException if the last
            // subscriber leaves between the null check and the call.
            ConnectStateChangedHandler handler = ConnectionStateChanged;
            if (handler != null)
                handler(new ConnectionStateChangedEventArgs(isConnected));
        }
    }
}
