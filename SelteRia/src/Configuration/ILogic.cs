namespace SelteRia.Configuration
{
    /// <summary>
    /// Evaluate takes an untyped source object, so each implementation has to cast it to the
    /// parameter type it expects.
    /// </summary>
    public interface ILogic
    {
        /// <summary>
        /// Evaluates the logic. Has a method for receiving an instance
        /// of the dependent parameter object.
        /// </summary>
        /// <param name="fieldSource">The instance containing the dependent parameters.</param>
        /// <returns>Logic evaluation result.</returns>
        bool Evaluate(object fieldSource);

        /// <summary>
        /// Determines if the current instance is ready to be evaluated.
        /// </summary>
        bool Initialised { get; set; }
    }
}
