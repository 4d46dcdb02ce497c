/*
 * Timer subclass that carries one relay activation's identifiers, board, relay, length and port as
 * public fields; the constructor stores them without setting an interval or starting the timer.
 */
using System.Timers;

namespace PelviRio {
    class ActivateRelaysTimer : Timer {
        public long id;
        public int relayBoard;
        public int relay;
        public float relayLength;
        public int port;

        public ActivateRelaysTimer(
            long _id, int _relayBoard, int _relay, int _relayLength, int _port
        ) {
            this.id = _id;
            this.relayBoard = _relayBoard;
            this.relay = _relay;
            // The integer length argument widens implicitly to the float field.
            this.relayLength = _relayLength;
            this.port = _port;
        }
    }
}
