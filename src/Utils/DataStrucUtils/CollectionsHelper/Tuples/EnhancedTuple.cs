namespace syreren.Utils.DataStrucUtils.CollectionsHelper.Tuples
{
    /// <summary>
    /// Chart data: labels and the values that pair with them by index (series).
    /// </summary>
    public class EnhancedTuple<T1, T2>
    {
        public T1 labels { get; }
        public T2 series { get; }

        public EnhancedTuple(T1 labels, T2 series)
        {
            this.labels = labels;
            this.series = series;
        }
    }

    /// <summary>
    /// The messages of one conversation.
    /// </summary>
    public class ConversationThread<TKey, TValue>
    {
        public TKey ConversationId { get; }
        public TValue Messages { get; }

        public ConversationThread(TKey conversationId, TValue messages)
        {
            ConversationId = conversationId;
            Messages = messages;
        }
    }
}
