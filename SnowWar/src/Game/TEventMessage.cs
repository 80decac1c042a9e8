/*
 * Data holder pairing a message type with a float life and an int value.
 */
namespace SnowWar.Game
{
    class TEventMessage
    {
        public TEventMessageType MessageType;
        public float Life;
        public int Value;
    }
}
