namespace SnowWar.Game
{
    /// <summary>
    /// Kind of on-screen event message.
    /// </summary>
    enum TEventMessageType
    {
        Combo,
        Add
    }

    /// <summary>
    /// An on-screen event message that stays shown while Life lasts.
    /// </summary>
    class TEventMessage
    {
        public TEventMessageType MessageType;
        public float Life;
        public int Value;
    }
}
