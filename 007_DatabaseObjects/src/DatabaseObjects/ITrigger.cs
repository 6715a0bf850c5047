/*
 * Describes a trigger on a named relation: timing, event list, row or statement level, function
 * and schema, condition text, transition table names and an enabled flag.
 */
namespace DatabaseObjects {
    public interface ITrigger : INameable {
        TriggerWhen When { get; set; }
        /// <summary>
        /// The events are held as name records, not as TriggerEvent enum values.
        /// </summary>
        List<ITriggerEvent> Events { get; set; }
        TriggerForEach ForEach { get; set; }
        public string FunctionName { get; set; }
        public string RelationName { get; set; }
        public string FunctionSchema { get; set; }
        public string ActionCondition { get; set; }
        string ReferencingNewTable { get; set; }
        string ReferencingOldTable { get; set; }
        public bool Enabled { get; set; }
    }
}
