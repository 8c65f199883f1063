namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// Represents a teacher's class.
    /// </summary>
    public class TeacherClass
    {
        /// <summary>
        /// Gets or sets the teacher's code.
        /// </summary>
        public string TeacherCode { get; set; } = null!;

        /// <summary>
        /// Gets or sets the period's code.
        /// </summary>
        public string PeriodCode { get; set; } = null!;

        /// <summary>
        /// Gets or sets the day number.
        /// </summary>
        public int DayNo { get; set; }

        /// <summary>
        /// Gets or sets the roll class.
        /// </summary>
        public string RollClass { get; set; } = null!;

        /// <summary>
        /// Gets or sets the block.
        /// </summary>
        public string Block { get; set; } = null!;

        /// <summary>
        /// Gets or sets the row.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        public int Order { get; set; }
    }
}
